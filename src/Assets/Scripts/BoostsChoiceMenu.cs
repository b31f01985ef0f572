/*
 * Shows four boosts for the player to pick from and saves the pick in PlayerPrefs. Start fills the
 * four toggles, names and images from Choose4Boosts, which either restores four saved choices or
 * draws four new unused ones and saves them, so the same four come back until a pick is confirmed.
 * Each selection change plays the next sound of a fixed sequence and refreshes the highlight and
 * description. Confirming appends the boost to the numbered Boost list, may credit the
 * downpayment, and loads SceneSelection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;

public class BoostsChoiceMenu : MonoBehaviour {

    private List<Boosts.Boost> Boosts;

    private List<Toggle> Toggles = new List<Toggle>();
    private List<Text> Names = new List<Text>();

    private Text Description;

    private AudioManager audioManager;
    public List<AudioClip> sounds = new List<AudioClip>();
    private int[] soundSequence = new int[] { 6, 3, 6, 2, 4, 1, 2, 6, 3, 6, 2, 4, 5, 3 };
    private int soundIdx;
    private int lastToggleIdx = -1;

    private List<Boosts.Boost> Choose4Boosts() {
        List<Boosts.Boost> chosenBoosts = new List<Boosts.Boost>();
        List<Boosts.Boost> boosts = FindObjectOfType<Boosts>().GetBoosts();

        // A saved set exists while ChosenBoosts is 1, and it is restored in slot order 0 to 3.
        if (PlayerPrefs.GetInt("ChosenBoosts") == 1) {
            for (int idx = 0; idx < 4; idx++) {
                string boostName = PlayerPrefs.GetString("ChosenBoost" + idx);
                foreach(Boosts.Boost boost in boosts) {
                    if(boost.InternalName == boostName) {
                        chosenBoosts.Add(boost);
                    }
                }
            }

            return chosenBoosts;
        }

        List<Boosts.Boost> unusedBoosts = new List<Boosts.Boost>();
        foreach (Boosts.Boost boost in boosts) {
            // A flag of 0 means the boost is not already active; Downpayment is also left out when
            // No Downpayment is 1.
            if (PlayerPrefs.GetInt(boost.InternalName) == 0) {
                if (boost.InternalName == "Downpayment" && PlayerPrefs.GetInt("No Downpayment") == 1) {
                    continue;
                }
                unusedBoosts.Add(boost);
            }
        }

        if (unusedBoosts.Count < 4) {
            throw new Exception("Not enough available boosts remaining");
        }

        System.Random rnd = new System.Random(Globals.GetRndSeed());
        // Removing each pick from unusedBoosts keeps the four choices distinct.
        while (chosenBoosts.Count < 4) {
            int idx = rnd.Next(unusedBoosts.Count);
            chosenBoosts.Add(unusedBoosts[idx]);
            unusedBoosts.RemoveAt(idx);
        }

        // Saving the draw makes a reopened menu show the same four boosts.
        PlayerPrefs.SetInt("ChosenBoosts", 1);
        for (int idx = 0; idx < chosenBoosts.Count; idx++) {
            PlayerPrefs.SetString("ChosenBoost" + idx, chosenBoosts[idx].InternalName);
        }

        return chosenBoosts;
    }

    void Start() {
        Toggles.Add(GameObject.Find("Toggle1").GetComponent<Toggle>());
        Toggles.Add(GameObject.Find("Toggle2").GetComponent<Toggle>());
        Toggles.Add(GameObject.Find("Toggle3").GetComponent<Toggle>());
        Toggles.Add(GameObject.Find("Toggle4").GetComponent<Toggle>());

        Names.Add(GameObject.Find("Name1").GetComponent<Text>());
        Names.Add(GameObject.Find("Name2").GetComponent<Text>());
        Names.Add(GameObject.Find("Name3").GetComponent<Text>());
        Names.Add(GameObject.Find("Name4").GetComponent<Text>());

        Boosts = Choose4Boosts();

        for (int idx = 0; idx < 4; idx++) {
            Names[idx].text = Boosts[idx].DisplayedName;
            Image Background = Toggles[idx].transform.Find("Background").gameObject.GetComponent<Image>();
            Background.sprite = Resources.Load<Sprite>("Images/Boosts/Boosts " + Boosts[idx].InternalName);
        }

        Description = GameObject.Find("Description").GetComponent<Text>();

        UpdateButtons();

        // This reset happens after Choose4Boosts has read the flag, so it affects only the draw
        // made here.
        PlayerPrefs.SetInt("No Downpayment", 0);

        audioManager = FindObjectOfType<AudioManager>();
    }

    void Update() {
           
    }

    private void PlayNextSound() {
        // If several toggles are on, the last one found wins.
        int toggleIdx = -1;
        for(int idx = 0; idx < Toggles.Count; idx++) {
            if(Toggles[idx].isOn) {
                toggleIdx = idx;
            }
        }

        Record.Event("boosts", "selection changed", Boosts[toggleIdx].DisplayedName, string.Empty, string.Empty, string.Empty);

        // The event is logged on every change, but a sound plays only when the selected toggle
        // differs from the previous one.
        if(lastToggleIdx == toggleIdx) {
            return;
        }

        // Sequence values are 1-based indexes into sounds, and soundIdx wraps to 0 after the last
        // entry.
        audioManager.PlayPositionIndependentClip(sounds[soundSequence[soundIdx] - 1]);
        soundIdx++;
        if (soundIdx >= soundSequence.Length) {
            soundIdx = 0;
        }

        lastToggleIdx = toggleIdx;
    }

    public void SelectionChanged(Toggle toggle) {
        PlayNextSound();
        UpdateButtons();
    }

    public void UpdateButtons() {
        // The selected toggle is drawn opaque and its description is shown; the others get fully
        // transparent colors.
        for (int idx = 0; idx < Toggles.Count; idx++) {
            ColorBlock colors = Toggles[idx].colors;
            if (Toggles[idx].isOn) {
                Description.text = Boosts[idx].Description;
                colors.normalColor = new Color(1f, 1f, 1f, 1f);
                colors.highlightedColor = new Color(1, 1, 1, 1);
            }
            else {
                colors.normalColor = new Color(1, 1, 1, 0);
                colors.highlightedColor = new Color(1, 1, 1, 0);
            }
            Toggles[idx].colors = colors;
        }
    }

    public void PressedConfirm() {
        bool selectionMade = false;
        int toggleIdx = 0;
        for (int idx = 0; idx < Toggles.Count; idx++) {
            if (Toggles[idx].isOn) {
                toggleIdx = idx;
                selectionMade = true;
                break;
            }
        }

        // ConfirmedSelection runs only if some toggle is on.
        if (selectionMade) {
            ConfirmedSelection();
        }
    }

    public void ConfirmedSelection() {
        bool selectionMade = false;
        for (int idx = 0; idx < Toggles.Count; idx++) {
            if (Toggles[idx].isOn) {
                Record.Event("boosts", "selection changed", Boosts[idx].DisplayedName, string.Empty, string.Empty, string.Empty);
                PlayerPrefs.SetInt(Boosts[idx].InternalName, 1);

                // Each confirmed boost is appended: with BoostIdx 2, BoostIdx becomes 3 and the
                // name is stored under Boost3.
                int boostIdx = PlayerPrefs.GetInt("BoostIdx") + 1;
                PlayerPrefs.SetInt("BoostIdx", boostIdx);

                PlayerPrefs.SetString("Boost" + boostIdx, Boosts[idx].InternalName);

                selectionMade = true;
            }
        }

        if (selectionMade) {
            // The Downpayment flag is set above, so choosing Downpayment now pays out at once.
            if (PlayerPrefs.GetInt("Downpayment") != 0) {
                PlayerPrefs.SetInt("Resources", PlayerPrefs.GetInt("Resources") + FindObjectOfType<Boosts>().DownpaymentAmount);
            }

            // Clearing ChosenBoosts makes the next visit draw a new set.
            PlayerPrefs.SetInt("ChosenBoosts", 0);
            PlayerPrefs.SetInt("Boosts", 1);
            SceneManager.LoadScene("SceneSelection");
        }
    }
}
