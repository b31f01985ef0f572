/*
 * Saves "End" as the Level preference and then loads the scene selection scene.
 */
using UnityEngine;

public class EndSequenceContinue : MonoBehaviour
{
    public void Continue()
    {
        PlayerPrefs.SetString("Level", "End");

        UnityEngine.SceneManagement.SceneManager.LoadScene("SceneSelection");
    }
}
