/*
 * Mirrors the saved player health and three shield flags from PlayerPrefs onto a three-slot heart
 * display. Start collects the children of four named child containers into lists and takes a
 * snapshot of the shield values. Update re-reads the prefs each frame and recomputes which full,
 * half, empty and shield icons are active, but only when health or a shield differs from the last
 * snapshot. Health is counted in half-heart units, two per heart.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerHealthMainMenu : MonoBehaviour
{
    /// <summary>
    /// Each list holds the children of one container in hierarchy order, and index i in the heart
    /// lists is the i-th heart slot, so each container needs at least three children.
    /// </summary>
    List<GameObject> fullHearts = new List<GameObject>();
    List<GameObject> halfHearts = new List<GameObject>();
    List<GameObject> emptyHearts = new List<GameObject>();
    List<GameObject> shieldedHealth = new List<GameObject>();

    /// <summary>
    /// The value -1 does not match a health value read in normal play, so the first Update always
    /// redraws.
    /// </summary>
    int previousHealth = -1;
    List<int> previousShields = new List<int>();

    void Start ()
    {
        Transform fullHeartsParent = gameObject.transform.Find("FullHearts").transform;
        foreach (Transform child in fullHeartsParent)
        {
            fullHearts.Add(child.gameObject);
        }

        Transform halfHeartsParent = gameObject.transform.Find("HalfHearts").transform;
        foreach (Transform child in halfHeartsParent)
        {
            halfHearts.Add(child.gameObject);
        }

        Transform emptyHeartsParent = gameObject.transform.Find("EmptyHearts").transform;
        foreach (Transform child in emptyHeartsParent)
        {
            emptyHearts.Add(child.gameObject);
        }

        Transform shieldedHeartsParent = gameObject.transform.Find("ShieldedHearts").transform;
        foreach (Transform child in shieldedHeartsParent)
        {
            shieldedHealth.Add(child.gameObject);
        }

        // Order matters: index 0 is "Shield 1", matching the comparison order in Update.
        previousShields.Add(PlayerPrefs.GetInt("Shield 1", 0));
        previousShields.Add(PlayerPrefs.GetInt("Shield 2", 0));
        previousShields.Add(PlayerPrefs.GetInt("Shield 3", 0));
    }

    private void Update()
    {
        // No default is passed, so a missing key reads as 0 and draws three empty hearts.
        int playerHealth = PlayerPrefs.GetInt("PlayerHealth");

        List<int> currentShields = new List<int>();
        currentShields.Add(PlayerPrefs.GetInt("Shield 1", 0));
        currentShields.Add(PlayerPrefs.GetInt("Shield 2", 0));
        currentShields.Add(PlayerPrefs.GetInt("Shield 3", 0));

        bool sourceHasChanged = false;
        for (int i = 0; i <= 2; i++)
        {
            if (previousShields[i] != currentShields[i])
            {
                sourceHasChanged = true;
            }
        }

        // Skips the redraw when neither health nor any shield changed since the last snapshot.
        if ((previousHealth == playerHealth) && (sourceHasChanged == false))
        {
            return;
        }

        previousHealth = playerHealth;
        // The freshly built list becomes the new snapshot for the next frame's comparison.
        previousShields = currentShields;

        int totalHearts = 3;
        // Example: health 5 gives fulls 2, halfs 1, empties 0, and health 2 gives 1 full, 0 half
        // and 2 empty.
        int fulls = playerHealth / 2;
        int halfs = playerHealth % 2;
        int empties = totalHearts - fulls - halfs;

        for (int i = 0; i < totalHearts; ++i)
        {
            if (i < fulls)
            {
                fullHearts[i].SetActive(true);
            }
            else
            {
                fullHearts[i].SetActive(false);
            }
        }

        // The half heart, if any, sits in the slot right after the last full heart, and empties
        // fill the slots after that.
        for (int i = 0; i < totalHearts; ++i)
        {
            if (i >= fulls && i < fulls + halfs)
            {
                halfHearts[i].SetActive(true);
            }
            else
            {
                halfHearts[i].SetActive(false);
            }
        }

        for (int i = 0; i < totalHearts; ++i)
        {
            if (i >= fulls + halfs && i < fulls + halfs + empties)
            {
                emptyHearts[i].SetActive(true);
            }
            else
            {
                emptyHearts[i].SetActive(false);
            }
        }

        // Shield slots run in reverse, so "Shield 3" drives slot 0 and "Shield 1" drives slot 2,
        // and only a value of exactly 1 shows a shield.
        if (PlayerPrefs.GetInt("Shield 3", 0) == 1)
        {
            shieldedHealth[0].SetActive(true);
        }
        else
        {
            shieldedHealth[0].SetActive(false);
        }

        if (PlayerPrefs.GetInt("Shield 2", 0) == 1)
        {
            shieldedHealth[1].SetActive(true);
        }
        else
        {
            shieldedHealth[1].SetActive(false);
        }

        if (PlayerPrefs.GetInt("Shield 1", 0) == 1)
        {
            shieldedHealth[2].SetActive(true);
        }
        else
        {
            shieldedHealth[2].SetActive(false);
        }
    }
}
