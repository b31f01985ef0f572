using UnityEngine;
using System.Collections.Generic;

public class Tutorial1 : MonoBehaviour {

	public int teleportsNeeded = 3;

	enum eStep { Teleport, Minimap, Hit, Over };
	eStep Step = eStep.Teleport;
	int teleports = 0;

	private Camera mainCamera;
	private Camera minimap;

	void Start () {
		mainCamera = GameObject.Find ("Main camera").GetComponent<Camera>();
		minimap = GameObject.Find ("Minimap camera").GetComponent<Camera>();
	}

	public bool Over () {
		return Step == eStep.Over;
	}

	// Lets through only the taps the current step asks for: teleports in the main view,
	// then a tap on the minimap, then a tap on a mob (the minimap stays open to find one).
	public bool AllowTap (UserInput input) {
		if (input == null) return false;

		Vector3 mmcp = minimap.ScreenToViewportPoint (new Vector3 (input.x, input.y, 0));
		bool onMinimap = new Rect (0, 0, 1, 1).Contains (mmcp);

		if (Step == eStep.Teleport) return !onMinimap && !TapOnMob (input);
		if (Step == eStep.Minimap) return onMinimap;
		if (Step == eStep.Hit) return onMinimap || TapOnMob (input);
		return true;
	}

	bool TapOnMob (UserInput input) {
		Vector3 scenemp = mainCamera.ScreenToWorldPoint (new Vector3 (input.x, input.y, 0));
		List<GameObject> mobs = GetAllMobs.Get ();
		foreach (GameObject mob in mobs) {
			if (mob.transform.Find ("ClickArea").GetComponent<Collider2D>().OverlapPoint (scenemp)) {
				return true;
			}
		}
		return false;
	}

	public void RegisterTeleport () {
		if (Step != eStep.Teleport) return;
		teleports++;
		if (teleports >= teleportsNeeded) Step = eStep.Minimap;
	}

	public void RegisterMinimapChange () {
		if (Step == eStep.Minimap) Step = eStep.Hit;
	}

	public void RegisterHit () {
		if (Step == eStep.Hit) Step = eStep.Over;
	}
}
