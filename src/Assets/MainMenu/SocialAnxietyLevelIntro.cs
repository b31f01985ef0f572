/*
 * Intro screen menu handlers: a skip press only shows the hidden Confirmation child, and
 * confirming or resuming hands control to the scene's MainScript.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SocialAnxietyLevelIntro : MonoBehaviour {

    private GameObject confirmation;

	// Use this for initialization
	void Start () {
        confirmation = transform.Find("Confirmation").gameObject;
        confirmation.SetActive(false);
    }
    public void SkipPressed() {
        confirmation.SetActive(true);
    }

    public void SkipConfirmed() {
        FindObjectOfType<MainScript>().SkipTutorial();
    }

    public void Resume() {
        FindObjectOfType<MainScript>().ResumeFromIntro();
    }
}
