/*
 * Plays a timed two-panel intro or outro, then loads the SceneSelection scene after storing Intro
 * or Outro as 1 in PlayerPrefs, depending on IsIntro. Display drives the panel swap and the fade,
 * while StartSound starts the audio after SoundDelay. Pressing S or calling Skip stops both
 * coroutines and jumps straight to the same end step.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class IntroOutroScript : MonoBehaviour
{
    public bool IsIntro = true;

    public float Panel1Duration;
    public float Panel2Duration;
    public float Panel2FadeoutDuration;
    public float EndDuration;
    public float SoundDelay;

    GameObject Black;
    GameObject White;
    GameObject Panel1;
    GameObject Panel2;

    public IntroOutroScript () {}

    void Start()
    {
        // WaitForSeconds follows scaled time, so a time scale left at 0 by an earlier scene would
        // stall every wait here.
        Time.timeScale = 1.0f;

        Black = GameObject.Find("Black");
        White = GameObject.Find("White");
        Panel1 = GameObject.Find("Panel1");
        Panel2 = GameObject.Find("Panel2");

        Panel1.GetComponent<CanvasGroup>().alpha = 1.0f;
        Panel2.GetComponent<CanvasGroup>().alpha = 0.0f;
        Black.SetActive(true);
        White.SetActive(false);

        StartCoroutine(Display());

        // No screen timeout during intro.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        StartCoroutine(StartSound());
    }

    IEnumerator StartSound()
    {
        yield return new WaitForSeconds(SoundDelay);
        GetComponent<AudioSource>().Play();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            // Stopping all coroutines keeps Display from loading the scene a second time and keeps
            // StartSound from starting the audio after the skip.
            StopAllCoroutines();
            if (IsIntro)
            {
                PlayerPrefs.SetInt("Intro", 1);
            }
            else
            {
                PlayerPrefs.SetInt("Outro", 1);
            }
            UnityEngine.SceneManagement.SceneManager.LoadScene("SceneSelection");
        }
    }

    IEnumerator Display()
    {
        yield return new WaitForSeconds(Panel1Duration);

        Panel1.GetComponent<CanvasGroup>().alpha = 0.0f;
        Panel2.GetComponent<CanvasGroup>().alpha = 1.0f;
        Black.SetActive(false);
        White.SetActive(true);
        
        yield return new WaitForSeconds(Panel2Duration);

        // The white image steps from full white toward black in 30 equal waits; with a 3 second
        // fadeout each step lasts 0.1 s, and the last colour is 1 - 29/30, about 0.033, not pure
        // black.
        int nrSteps = 30;
        float step = Panel2FadeoutDuration / nrSteps;
        for (int idx = 0; idx < nrSteps; idx++)
        {
            float newCol = 1.0f - ((float)idx / nrSteps);
            White.GetComponent<Image>().color = new Color(newCol, newCol, newCol);
            yield return new WaitForSeconds(step);
        }

        yield return new WaitForSeconds(EndDuration);

        if (IsIntro)
        {
            PlayerPrefs.SetInt("Intro", 1);
        }
        else
        {
            PlayerPrefs.SetInt("Outro", 1);
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene("SceneSelection");

        yield return null;
    }

    public void Skip()
    {
        StopAllCoroutines();
        if (IsIntro)
        {
            PlayerPrefs.SetInt("Intro", 1);
        }
        else
        {
            PlayerPrefs.SetInt("Outro", 1);
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene("SceneSelection");
    }
}
