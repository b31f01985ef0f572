/*
 * On start, writes fixed tuning values to PlayerPrefs: per-phase total health ranges, the wave
 * delay range and phase durations. It then applies any pending gender change, sets the "Start"
 * flag and loads the scene selection scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PrimaryScene : MonoBehaviour
{
    void Start()
    {
        PlayerPrefs.SetInt("minTotalHealthPhase1", 8);
        PlayerPrefs.SetInt("maxTotalHealthPhase1", 21);
        PlayerPrefs.SetInt("minTotalHealthPhase2", 18);
        PlayerPrefs.SetInt("maxTotalHealthPhase2", 23);
        PlayerPrefs.SetInt("minTotalHealthPhase3", 11);
        PlayerPrefs.SetInt("maxTotalHealthPhase3", 38);

        PlayerPrefs.SetInt("minDelayBetweenWaves", 15);
        PlayerPrefs.SetInt("maxDelayBetweenWaves", 30);

        PlayerPrefs.SetInt("phase1Duration", 90);
        PlayerPrefs.SetInt("phase2Duration", 180);

        // A nonempty "UpdateGender" is copied to "Gender" once and then cleared, so the change
        // applies a single time.
        if (PlayerPrefs.GetString("UpdateGender") != string.Empty)
        {
            PlayerPrefs.SetString("Gender", PlayerPrefs.GetString("UpdateGender"));
            PlayerPrefs.SetString("UpdateGender", string.Empty);
        }

        PlayerPrefs.SetInt("Start", 1);
        SceneManager.LoadScene("SceneSelection");
    }
}
