/*
 * Once SetBoostName starts the timer, it waits expirationTime real seconds, then clears the named
 * boost's PlayerPrefs flag and removes the boost from the saved list Boost1 to Boost6.
 */
using System.Collections;
using UnityEngine;

public class BoostDropExpiration : MonoBehaviour {

    public float expirationTime = 30.0f;
    private string boostName;

    public void SetBoostName(string name) {
        boostName = name;
        StartCoroutine(Expire());
    }

    IEnumerator Expire() {
        // Realtime waiting is not slowed by Time.timeScale.
        yield return new WaitForSecondsRealtime(expirationTime);

        PlayerPrefs.SetInt(boostName, 0);
        int nrBoosts = PlayerPrefs.GetInt("BoostIdx");
        for (int idx = 1; idx <= nrBoosts; idx++) {
            if (PlayerPrefs.GetString("Boost" + idx) == boostName) {
                RemoveBoostIdx(idx);
                break;
            }
        }
    }

    private void RemoveBoostIdx(int boostIdx) {
        // Later entries move down one slot: removing slot 2 from A, B, C copies C into slot 2 and
        // slot 4's value into slot 3.
        for (int idx = boostIdx; idx < 6; idx++) {
            PlayerPrefs.SetString("Boost" + idx, PlayerPrefs.GetString("Boost" + (idx + 1)));
        }

        PlayerPrefs.SetString("Boost6", string.Empty);
        PlayerPrefs.SetInt("BoostIdx", (PlayerPrefs.GetInt("BoostIdx") -1 ));

        // Only this component is destroyed, and only when the name was found.
        Destroy(this);
    }
}
