/*
 * Leaves endless mode: CloseEndless resumes the game and music, shows a blank overlay, records
 * Level as Quit and loads SceneSelection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndlessScorePanel : MonoBehaviour {

	private GameObject blankCanvas;

	void Start()
	{
		// Found while active, since GameObject.Find skips inactive objects, then hidden until
		// CloseEndless shows it.
		blankCanvas = GameObject.Find ("Blank screen");
		blankCanvas.SetActive (false);
	}

	public void CloseEndless()
	{
		FindObjectOfType<MainScript>().Unpause();
		FindObjectOfType<MainScript>().UnpauseMusic();

		blankCanvas.SetActive (true);
		PlayerPrefs.SetString("Level", "Quit");
		SceneManager.LoadScene("SceneSelection");
	}

}
