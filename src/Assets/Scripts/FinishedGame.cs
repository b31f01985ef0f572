/*
 * Marks the campaign as finished and resets the saved start-menu music position to zero.
 */
using UnityEngine;

public class FinishedGame : MonoBehaviour
{
    void Start()
    {
        PlayerPrefs.SetInt("FinishedCampaign", 1);
        PlayerPrefs.SetFloat("StartMenuMusicTime", 0);
    }
}
