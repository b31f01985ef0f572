/*
 * Shows either the left-handed or the right-handed variant of the main camera cylinder, the play
 * menu canvas and the minimap image, based on the Handedness preference. Start applies that choice
 * once and then hides the revival scroll message. Orient is public, so it can be called again to
 * reapply the choice.
 */
using UnityEngine;

public class GUIOrienter : MonoBehaviour {

	public GUIOrienter() {}

	void Start() {
		Orient();

		// Need to start hidden since it is vital for picking up weapons.
		GameObject revivalMessage = GameObject.Find("Revival scroll message");
		// GameObject.Find returns only active objects, so the message must be active in the scene
		// when Start runs.
		revivalMessage.SetActive(false);
	}

	public void Orient()
	{
		// Only the exact string Left selects the left-handed layout; a missing key or any other
		// value takes the right-handed branch.
		if (PlayerPrefs.GetString("Handedness") == "Left")
		{
			transform.Find("Main camera/Canvas/CylinderRight").gameObject.SetActive(false);
			transform.Find("Play menu camera/CanvasRight").gameObject.SetActive(false);
			transform.Find("Minimap camera/Minimap cylinder canvas/ImageRight").gameObject.SetActive(false);

			transform.Find("Main camera/Canvas/CylinderLeft").gameObject.SetActive(true);
			transform.Find("Play menu camera/CanvasLeft").gameObject.SetActive(true);
			transform.Find("Minimap camera/Minimap cylinder canvas/ImageLeft").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("Main camera/Canvas/CylinderRight").gameObject.SetActive(true);
			transform.Find("Play menu camera/CanvasRight").gameObject.SetActive(true);
			transform.Find("Minimap camera/Minimap cylinder canvas/ImageRight").gameObject.SetActive(true);

			transform.Find("Main camera/Canvas/CylinderLeft").gameObject.SetActive(false);
			transform.Find("Play menu camera/CanvasLeft").gameObject.SetActive(false);
			transform.Find("Minimap camera/Minimap cylinder canvas/ImageLeft").gameObject.SetActive(false);
		}
	}
}
