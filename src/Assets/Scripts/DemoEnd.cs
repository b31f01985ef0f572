/*
 * Marks the demo as ended in PlayerPrefs and returns to the SceneSelection scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DemoEnd : MonoBehaviour
{
	public void End()
    {
		PlayerPrefs.SetString("Demo", "End");
		SceneManager.LoadScene("SceneSelection");
	}
}
