/*
 * Pauses the game and its music through MainScript, records a menu event, then instantiates the
 * menu prefab and marks its StartMenu as opened during a game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuButton : MonoBehaviour {

    // Use this for initialization
    void Awake () {
        
    }
    
    public void ShowMenu() {
        Object.FindObjectOfType<MainScript>().Pause();
        Object.FindObjectOfType<MainScript>().PauseMusic();
        Record.Event("show menu", "", "", "", "", "");
        GameObject menu = (GameObject)Instantiate(Resources.Load("Prefabs/Miscellaneous/Menu"));
        menu.transform.Find("Canvas").GetComponent<StartMenu>().currentlyInGame = true;
    }
}
