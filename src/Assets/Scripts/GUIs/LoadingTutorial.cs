using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LoadingTutorial : MonoBehaviour {

	private AsyncOperation async;
	public float minimumLoadTime = 1.0f;

    public LoadingTutorial() {}

	// Use this for initialization
	void Start () {		
		// The coroutine waits before reading async, which is set just below, so starting it first
		// is fine.
		StartCoroutine(LoadNextScene());

		// Preload scene from player prefs (eg. endless mode).
		// Dont let it be activated until force or minimum load time has been reached.
		async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(
					PlayerPrefs.GetString("Loading screen scene"));
		async.allowSceneActivation = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.S))
		{
			// Stop the timed coroutine so the S key simply skips the minimum wait.
			StopAllCoroutines();
			async.allowSceneActivation = true;
		}
	}

	IEnumerator LoadNextScene()
	{
		yield return new WaitForSecondsRealtime(minimumLoadTime);
		async.allowSceneActivation = true;

		while(!async.isDone)
		{
			yield return null;
		}
	}
}
