using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class LoadingLevel : MonoBehaviour {

	private AsyncOperation async;

	private List<Image> healed = new List<Image>();

	private List<RectTransform> points = new List<RectTransform>();
	private GameObject lamp;

	public float lampMoveTime;
	public float lampWaitTime;

    public LoadingLevel() {}

	// Use this for initialization
	void Start () {
		int currentLevel = PlayerPrefs.GetInt("CurrentLevel");
		async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(
					PlayerPrefs.GetString("Loading screen scene"));
		// The next scene loads in the background but is held back until the lamp finishes or S is
		// pressed.
		async.allowSceneActivation = false;

		// Light up according to the progress.
		healed.AddRange(transform.Find("Healed").GetComponentsInChildren<Image>());
		// Needs at least 30 Image children. Images before the current level are lit, e.g.
		// CurrentLevel 4 lights the first 3.
		for (int i=1; i<=30; i++)
		{
			if (i < currentLevel)
			{
				healed[i-1].enabled = true;
			}
			else
			{
				healed[i-1].enabled = false;
			}
		}
			
		// Find the points where the lamp should be.
		points.AddRange(transform.Find("Points").GetComponentsInChildren<RectTransform>());
		// GetComponentsInChildren also returns the parent's own RectTransform first.
		points.RemoveAt(0); // Remove the Points GameObject itself.

		// Find the game object that contains the lamp.
		lamp = transform.Find("Lamp").gameObject;
		StartCoroutine(MoveLamp(currentLevel));
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.S))
		{
			StopAllCoroutines();
			async.allowSceneActivation = true;
		}
	}

	IEnumerator MoveLamp(int toLevel)
	{
		// Moves from point toLevel-1 to point toLevel, so CurrentLevel must be at least 1 and
		// below the point count.
		int fromLevel = toLevel - 1;

		Vector3 startPos = points[fromLevel].position;
		Vector3 dir = points[toLevel].position - startPos;
		float totalDist = dir.magnitude;
		dir.Normalize();

		float dist = 0.0f;
		// Constant speed that covers the distance in lampMoveTime: 300 units in 2 s gives 150 per
		// second.
		float speed = totalDist / lampMoveTime;
		while(dist < totalDist)
		{
			dist = Mathf.Min(dist + speed * Time.deltaTime, totalDist);
			Vector3 currentPos = startPos + dist * dir;
			lamp.GetComponent<RectTransform>().position = currentPos;
			yield return null;
		}

		// Time to show the player the accomplished level.
		yield return new WaitForSeconds(lampWaitTime);

		async.allowSceneActivation = true;
	}
}
