/*
 * On start, records a start-game event and then loads the MainMenu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChooseStartScene : MonoBehaviour
{
	void Start()
	{
		Record.Event("start game", "", "", "", "", "");
		 
		SceneManager.LoadScene("MainMenu");
	}
}
