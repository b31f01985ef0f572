/*
 * Runs a shop screen in which each toggle child, named after a shop item, picks one item to
 * inspect and buy. FindActualItems reduces the item catalogue to one entry per name, and Start
 * pairs each entry with its toggle, so Items and Toggles share the same index order. Progress
 * lives in PlayerPrefs: resources, "Bought " flags, the equipped consumable and level progress.
 * After each selection or purchase, UpdateButtons redraws the prices, icons, checks and counters
 * from those values. Buy chooses a warning popup or calls BuyItem, which spends resources, plays
 * effects and refreshes Items.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ShopMenu : MonoBehaviour
{
    public AudioClip buy;
    Text Description;
    Text ResourcesTexts;
    GameObject CannotBuy;
    GameObject AlreadyHaveConsumable;
    GameObject AlreadyHaveThisConsumable;
    GameObject AlreadyHaveUpgrade;
    GameObject CannotBuyPhaseRing;
    Boosts boostsObj;
    Image consumableImg;
    AudioManager audioManager;
    /// <summary>
    /// Position in soundSequence; it wraps to 0 after the last entry.
    /// </summary>
    int soundIdx = 0;
    public List<AudioClip> sounds = new List<AudioClip>();
    List<Toggle> Toggles = new List<Toggle>();
    /// <summary>
    /// Entries are 1-based indices into sounds, since PlayNextSound subtracts 1 before indexing.
    /// </summary>
    int[] soundSequence = new int[] { 6, 3, 6, 2, 4, 1, 2, 6, 3, 6, 2, 4, 5, 3 };
    /// <summary>
    /// Index of the last toggle that played a sound, so selecting the same item again stays silent;
    /// -1 means no selection yet.
    /// </summary>
    int lastToggleIdx = -1;

    struct EnhancedShopItem
    {
        public ShopItems.ShopItem Item;
        public string Desc;
        public bool Bought;
    }

    List<EnhancedShopItem> Items = new List<EnhancedShopItem>();

    /// <summary>
    /// Items sharing a Name form one tiered group, and only one tier is shown per group.
    /// </summary>
    List<EnhancedShopItem> FindActualItems()
    {
        List<ShopItems.ShopItem> allItems = FindObjectOfType<ShopItems>().GetItems();
        List<EnhancedShopItem> items = new List<EnhancedShopItem>();

        for (var idx = 0; idx < allItems.Count; ++idx)
        {
            // Skips a name whose group was already built by an earlier index.
            if (items.FindIndex(el => el.Item.Name == allItems[idx].Name) >= 0)
            {
                continue;
            }

            List<ShopItems.ShopItem> group = new List<ShopItems.ShopItem>();

            for (var idx2 = 0; idx2 < allItems.Count; ++idx2)
            {
                if (allItems[idx].Name == allItems[idx2].Name)
                {
                    group.Add(allItems[idx2]);
                }
            }

            int showIdx = 0;

            // Moves past bought tiers but never past the last one, so a fully bought group still
            // shows its last tier.
            for (; showIdx < group.Count - 1 && PlayerPrefs.GetInt("Bought " + group[showIdx].InternalName) == 1; ++showIdx)
            {
            }

            EnhancedShopItem newItem;
            newItem.Item = group[showIdx];

            if (group.Count > 1)
            {
                // With 3 tiers and the first two bought, showIdx is 2, which gives "2/3"; if the
                // third is bought too, this becomes "3/3".
                int descIdx = showIdx;

                if (PlayerPrefs.GetInt("Bought " + group[showIdx].InternalName) == 1)
                {
                    ++descIdx;
                }

                newItem.Desc = descIdx + "/" + group.Count;
            }
            else
            {
                newItem.Desc = string.Empty;
            }

            // Bought reflects only the shown tier, so it is true only when the group's last tier
            // has been bought.
            newItem.Bought = PlayerPrefs.GetInt("Bought " + newItem.Item.InternalName) == 1;
            items.Add(newItem);
        }

        return items;
    }

    void PlayNextSound()
    {
        // The selection event is recorded on every call, but a sound plays only when the selected
        // index changes.
        int selectedIdx = GetSelectedItemIdx();

        Record.Event(
            "shop",
            "selection",
            Items[selectedIdx].Item.Name,
            string.Empty,
            string.Empty,
            string.Empty);

        if (lastToggleIdx == selectedIdx)
        {
            return;
        }

        audioManager.PlayPositionIndependentClip(sounds[soundSequence[soundIdx] - 1]);

        ++soundIdx;

        if (soundIdx >= soundSequence.Length)
        {
            soundIdx = 0;
        }

        lastToggleIdx = selectedIdx;
    }

    void Start()
    {
        // Toggles are added in Items order and found by the item's Name, so each toggle's index
        // matches its item.
        Items = FindActualItems();

        foreach (var item in Items)
        {
            GameObject toggle = gameObject.transform.Find(item.Item.Name).gameObject;
            Toggles.Add(toggle.GetComponent<Toggle>());
        }

        Description = GameObject.Find("Description").GetComponent<Text>();
        ResourcesTexts = GameObject.Find("Resources").GetComponent<Text>();
        // GameObject.Find cannot find inactive objects, so each popup is found while still active,
        // kept in a field and then hidden.
        CannotBuy = GameObject.Find("CannotBuy");
        CannotBuy.SetActive(false);
        AlreadyHaveConsumable = GameObject.Find("AlreadyHaveConsumable");
        AlreadyHaveConsumable.SetActive(false);
        AlreadyHaveThisConsumable = GameObject.Find("AlreadyHaveThisConsumable");
        AlreadyHaveThisConsumable.SetActive(false);
        AlreadyHaveUpgrade = GameObject.Find("AlreadyHaveUpgrade");
        AlreadyHaveUpgrade.SetActive(false);
        CannotBuyPhaseRing = GameObject.Find("CannotBuyPhaseRing");
        CannotBuyPhaseRing.SetActive(false);
        boostsObj = FindObjectOfType<Boosts>();

        consumableImg = GameObject.Find("ConsumableImg").GetComponent<Image>();

        audioManager = FindObjectOfType<AudioManager>();

        UpdateButtons();

        Record.Event(
            "shop",
            "player resources",
            "start",
            PlayerPrefs.GetInt("Resources").ToString(),
            string.Empty,
            string.Empty);
    }

    /// <summary>
    /// With the Discount flag set, a price of 250 and a DiscountPercent of 20 give 250 * 80 / 100 =
    /// 200.
    /// </summary>
    int RealItemPrice(int idx)
    {
        if (PlayerPrefs.GetInt("Discount") != 0)
        {
            EnhancedShopItem newItem = Items[idx];
            return (int)(newItem.Item.Price * (100 - boostsObj.DiscountPercent) / 100);
        }

        return Items[idx].Item.Price;
    }

    void Update()
    {
        // Keys A and S take 100 resources away or add 100; D clears every non-consumable bought
        // flag and rebuilds Items so the first tiers show again.
        if (Input.GetKeyDown(KeyCode.A))
        {
            PlayerPrefs.SetInt("Resources", PlayerPrefs.GetInt("Resources") - 100);
            UpdateButtons();
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            PlayerPrefs.SetInt("Resources", PlayerPrefs.GetInt("Resources") + 100);
            UpdateButtons();
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            List<ShopItems.ShopItem> allItems = FindObjectOfType<ShopItems>().GetItems();

            foreach (var item in allItems)
            {
                if ((item.Consumable == false))
                {
                    PlayerPrefs.SetInt("Bought " + item.InternalName, 0);
                }
            }

            Items = FindActualItems();

            UpdateButtons();
        }
    }

    public void SelectionChanged()
    {
        PlayNextSound();
        UpdateButtons();
    }

    /// <summary>
    /// The first loop walks Toggles and the second walks Items; both rely on the shared index order
    /// set up in Start.
    /// </summary>
    public void UpdateButtons()
    {
        for (var idx = 0; idx < Toggles.Count; ++idx)
        {
            if (Toggles[idx].isOn)
            {
                // When several toggles are on, the last one wins the description.
                Description.text = Items[idx].Item.Description;
            }

            ColorBlock colors = Toggles[idx].colors;

            if (Toggles[idx].isOn)
            {
                // Alpha 1 shows the toggle graphic only for the selected item; the others are
                // drawn fully transparent.
                colors.normalColor = new Color(1, 1, 1, 1);
                colors.highlightedColor = new Color(1, 1, 1, 1);
            }
            else
            {
                colors.normalColor = new Color(1, 1, 1, 0);
                colors.highlightedColor = new Color(1, 1, 1, 0);
            }

            Toggles[idx].colors = colors;
        }

        int resources = PlayerPrefs.GetInt("Resources");

        for (var idx = 0; idx < Items.Count; ++idx)
        {
            GameObject toggle = gameObject.transform.Find(Items[idx].Item.Name).gameObject;

            Transform check = toggle.transform.Find("Check");

            if (check != null)
            {
                // Check children are optional, so items without one skip this.
                check.gameObject.SetActive(Items[idx].Bought);
            }

            GameObject icon = toggle.transform.Find("Icon").gameObject;
            GameObject iconGrey = toggle.transform.Find("IconGrey").gameObject;

            // The coloured icon means the item can be bought now: it is affordable and not yet
            // bought. Otherwise the grey icon shows.
            if (RealItemPrice(idx) <= resources && (Items[idx].Bought == false))
            {
                icon.SetActive(true);
                iconGrey.SetActive(false);
            }
            else
            {
                icon.SetActive(false);
                iconGrey.SetActive(true);
            }

            GameObject Price = toggle.transform.Find("Price").gameObject;
            Price.GetComponent<Text>().text = RealItemPrice(idx).ToString();

            // Only toggles that have a Count child show the tier text, such as "1/3", or nothing
            // for a single item.
            if (toggle.transform.Find("Count") != null)
            {
                GameObject count = toggle.transform.Find("Count").gameObject;
                count.GetComponent<Text>().text = Items[idx].Desc;
            }
        }

        // default phase

        if (PlayerPrefs.GetInt("Bought Phase ring 1") == 0)
        {
            // Runs after the loop, so it overrides the coloured icon set there with grey while the
            // level requirement is unmet.
            GameObject toggle = gameObject.transform.Find("Phase ring").gameObject;

            if (PlayerPrefs.GetInt("MaxLevelWon") < 5)
            {
                toggle.transform.Find("Icon").gameObject.SetActive(false);
                toggle.transform.Find("IconGrey").gameObject.SetActive(true);
            }
        }

        // second phase
        if (PlayerPrefs.GetInt("Bought Phase ring 1") == 1 && PlayerPrefs.GetInt("Bought Phase ring 0") == 0)
        {
            GameObject toggle = gameObject.transform.Find("Phase ring").gameObject;

            // avoid showing phase ring 2
            if (PlayerPrefs.GetInt("MaxLevelWon") < 15)
            {
                toggle.transform.Find("Icon").gameObject.SetActive(false);
                toggle.transform.Find("IconGrey").gameObject.SetActive(true);
            }
        }

        // Read again from PlayerPrefs rather than reusing resources, though nothing between
        // changes it.
        ResourcesTexts.text = PlayerPrefs.GetInt("Resources").ToString();

        string consumable = PlayerPrefs.GetString("Equipped consumable");

        if (consumable == string.Empty)
        {
            // An empty key means no consumable is equipped, so the slot image is hidden.
            consumableImg.enabled = false;
        }
        else
        {
            consumableImg.enabled = true;
            // The sprite path is built from the consumable's Name, the same value BuyItem stores.
            consumableImg.sprite = Resources.Load<Sprite>("Images/Shop/Shop " + consumable);
        }
    }

    public void Exit()
    {
        // Sets the "Shop" flag before leaving for SceneSelection.
        PlayerPrefs.SetInt("Shop", 1);
        SceneManager.LoadScene("SceneSelection");
    }

    int GetSelectedItemIdx()
    {
        for (var i = 0; i < Toggles.Count; ++i)
        {
            if (Toggles[i].isOn)
            {
                return i;
            }
        }

        // -1 means no toggle is on.
        return -1;
    }

    public void Buy()
    {
        int selectedIdx = GetSelectedItemIdx();

        if (selectedIdx < 0)
        {
            return;
        }

        Record.Event(
            "shop",
            "buy",
            "attempt",
            Items[selectedIdx].Item.Name,
            string.Empty,
            string.Empty);

        // The checks run in this order, and only the first match acts: owned upgrade, then price,
        // then phase ring level, then consumable slot.
        if ((Items[selectedIdx].Item.Consumable == false) && Items[selectedIdx].Bought)
        {
            AlreadyHaveUpgrade.SetActive(true);
        }
        else if (RealItemPrice(selectedIdx) > PlayerPrefs.GetInt("Resources"))
        {
            CannotBuy.SetActive(true);
        }
        else if (Items[selectedIdx].Item.InternalName == "Phase ring 1" && PlayerPrefs.GetInt("MaxLevelWon") < 5)
        {
            // Sets the value 6 on the popup's component before showing it.
            CannotBuyPhaseRing.GetComponent<CannotBuyPhaseRing>().SetLevel(6);
            CannotBuyPhaseRing.SetActive(true);
        }
        else if (Items[selectedIdx].Item.InternalName == "Phase ring 2" && PlayerPrefs.GetInt("MaxLevelWon") < 15)
        {
            CannotBuyPhaseRing.GetComponent<CannotBuyPhaseRing>().SetLevel(16);
            CannotBuyPhaseRing.SetActive(true);
        }
        else if (Items[selectedIdx].Item.Consumable)
        {
            // Only one consumable can be equipped. If one is, the popup names the current one, and
            // also the new one when they differ, and no purchase happens here.
            if (PlayerPrefs.GetString("Equipped consumable") != string.Empty)
            {
                if (Items[selectedIdx].Item.Name == PlayerPrefs.GetString("Equipped consumable"))
                {
                    AlreadyHaveThisConsumable.GetComponent<AlreadyHaveThisConsumable>().SetText(PlayerPrefs.GetString("Equipped consumable"));
                    AlreadyHaveThisConsumable.SetActive(true);
                }
                else
                {
                    AlreadyHaveConsumable.GetComponent<AlreadyHaveConsumable>().SetText(
                        PlayerPrefs.GetString("Equipped consumable"),
                        Items[selectedIdx].Item.Name);
                    AlreadyHaveConsumable.SetActive(true);
                }
            }
            else
            {
                BuyItem();
            }
        }
        else
        {
            BuyItem();
        }
    }

    public void BuyItem()
    {
        int selectedIdx = GetSelectedItemIdx();

        // The price comes from the current Items entry, before the refresh at the end moves the
        // group to its next tier.
        PlayerPrefs.SetInt("Resources", PlayerPrefs.GetInt("Resources") - RealItemPrice(selectedIdx));

        Record.Event(
            "shop",
            "player resources",
            "after buy",
            PlayerPrefs.GetInt("Resources").ToString(),
            string.Empty,
            string.Empty);

        // The splash is parented under the consumable image's parent, so it sits in the same UI
        // container as the slot.
        Instantiate(
            Resources.Load("Prefabs/Miscellaneous/BlueSplash"),
            Toggles[selectedIdx].transform.position,
            Quaternion.identity,
            consumableImg.transform.parent);

        StartCoroutine(SpawnGlassFX("Prefabs/Miscellaneous/GlassFXSmall", Toggles[selectedIdx].transform.position));

        audioManager.PlayPositionIndependentClip(buy);

        Record.Event(
            "shop",
            "buy",
            "success",
            Items[selectedIdx].Item.Name,
            string.Empty,
            string.Empty);

        if (Items[selectedIdx].Item.Consumable)
        {
            // A consumable is not marked as bought; it fills the equipped slot, which is why Buy
            // blocks a second one.
            PlayerPrefs.SetString("Equipped consumable", Items[selectedIdx].Item.Name);

            Instantiate(
                Resources.Load("Prefabs/Miscellaneous/BlueSplash"),
                consumableImg.transform.position,
                Quaternion.identity,
                consumableImg.transform.parent);

            StartCoroutine(SpawnGlassFX("Prefabs/Miscellaneous/GlassFXBig", consumableImg.transform.position));
        }
        else
        {
            PlayerPrefs.SetInt("Bought " + Items[selectedIdx].Item.InternalName, 1);

            // A shield tier also sets its own "Shield N" key, but only when PlayerHealth is at
            // least 6, 4 or 2 for tiers 1, 2 and 3.
            if (Items[selectedIdx].Item.InternalName.Contains("Shield"))
            {
                int health = PlayerPrefs.GetInt("PlayerHealth");

                if (Items[selectedIdx].Item.InternalName == "Shield 1"
                    && health >= 6)
                {
                    PlayerPrefs.SetInt("Shield 1", 1);
                }

                if (Items[selectedIdx].Item.InternalName == "Shield 2"
                    && health >= 4)
                {
                    PlayerPrefs.SetInt("Shield 2", 1);
                }

                if (Items[selectedIdx].Item.InternalName == "Shield 3"
                    && health >= 2)
                {
                    PlayerPrefs.SetInt("Shield 3", 1);
                }
            }
        }

        // Rebuilding Items shows the next tier of the group just bought, and UpdateButtons then
        // redraws prices and icons.
        Items = FindActualItems();
        UpdateButtons();
    }

    /// <summary>
    /// The glass effect appears two frames after the call, after the splash created in the same
    /// step, and under the same parent.
    /// </summary>
    IEnumerator SpawnGlassFX(string prefab, Vector3 position)
    {
        // just wait a few frames
        yield return null;
        yield return null;

        Instantiate(
            Resources.Load(prefab),
            position,
            Quaternion.identity,
            consumableImg.transform.parent);
    }
}
