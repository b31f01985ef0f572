/*
 * Lists every boost as a row with a Selected toggle and an Active toggle, and keeps each Active
 * toggle in step with that boost's PlayerPrefs flag. The Selected label holds the boost's internal
 * name, which also serves as the row's PlayerPrefs key whenever the flag is read or written.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BoostsMenu : MonoBehaviour {

    private Boosts boostsObj;
    private List<Boosts.Boost> boosts;
    private List<GameObject> boostRows = new List<GameObject>();

    void Start() {
        boosts = FindObjectOfType<Boosts>().GetBoosts();
        GameObject content = gameObject.transform.Find("Scroll View/Viewport/Content").gameObject;
        for(int idx = 0; idx < boosts.Count; idx++) {
            GameObject boostRow = Instantiate(Resources.Load("Prefabs/Miscellaneous/Boost row"), content.transform) as GameObject;

            // Only the first row starts selected, and all Selected toggles share the ToggleGroup
            // on Content.
            if(idx == 0) {
                boostRow.transform.Find("Selected").gameObject.GetComponent<Toggle>().isOn = true;
            }

            // Rows are spaced 150 units apart: row 2 sits at y = -40 - 300 = -340.
            boostRow.GetComponent<RectTransform>().anchoredPosition = new Vector3(53, -40 - (idx * 150), 0);
            boostRow.transform.Find("Selected/Label").gameObject.GetComponent<Text>().text = boosts[idx].InternalName;
            boostRow.transform.Find("Selected").GetComponent<Toggle>().group = content.GetComponent<ToggleGroup>();

            Toggle activeButton = boostRow.transform.Find("Active").GetComponent<Toggle>();
            activeButton.isOn = PlayerPrefs.GetInt(boosts[idx].InternalName) != 0;
            // The lambda captures this iteration's own boostRow, so each listener writes its own
            // boost's flag.
            activeButton.onValueChanged.AddListener((bool val) => SelectionChanged(boostRow));

            boostRows.Add(boostRow);
        }

        boostsObj = FindObjectOfType<Boosts>();
    }

    void Update() {
        // Reading the flags again every frame shows changes made by other code.
        foreach(GameObject boostRow in boostRows) {
            Toggle activeButton = boostRow.transform.Find("Active").GetComponent<Toggle>();
            string boostInternalName = boostRow.transform.Find("Selected/Label").gameObject.GetComponent<Text>().text;
            activeButton.isOn = PlayerPrefs.GetInt(boostInternalName) != 0;
        }
    }

    public void QuitClicked() {
        Hide();
    }

    /// <summary>
    /// Visibility is switched by enabling the Canvas, not by activating the object.
    /// </summary>
    public void Show() {
        gameObject.GetComponent<Canvas>().enabled = true;
    }

    public void Hide() {
        gameObject.GetComponent<Canvas>().enabled = false;
    }

    public void SelectionChanged(GameObject boostRow) {
        Toggle activeButton = boostRow.transform.Find("Active").GetComponent<Toggle>();
        string boostInternalName = boostRow.transform.Find("Selected/Label").gameObject.GetComponent<Text>().text;
        PlayerPrefs.SetInt(boostInternalName, activeButton.isOn ? 1 : 0);
    }
}
