using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/*
 * Overwrites the built-in toggles of the Android system by turning the toggle on instantly when it is touched.
 */
public class InstantToggle : MonoBehaviour, IPointerDownHandler {

    public InstantToggle() {}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    // Turn on at press.
    public void OnPointerDown (PointerEventData eventData)
    {
        // Only ever turns the toggle on, so a press never switches it off; needs a Toggle on this
        // object.
        GetComponent<Toggle>().isOn = true;
    }
}
