using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Objects;

// Objects as a scene holds them, shared by the menu, settings and debug tests.
static class Objects
{
    // A child, parented before its components are added (so that a prefab's child gets no messages).
    public static GameObject Child(GameObject parent, string name, bool rect = false)
    {
        // A UI child gets its RectTransform from the constructor, so it is never a plain Transform
        // that later has to be swapped.
        GameObject child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // false keeps the child's local pose as it is instead of preserving its world position
        // under the new parent.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Find returns null for a wrong path, so a misnamed part fails here with a
    /// NullReferenceException rather than at the assertion.
    /// </summary>
    public static string Text(GameObject root, string path) { return root.transform.Find(path).GetComponent<Text>().text; }
    /// <summary>
    /// activeSelf, not activeInHierarchy: a panel counts as shown even while a parent is hidden.
    /// </summary>
    public static bool Shown(GameObject root, string path) { return root.transform.Find(path).gameObject.activeSelf; }
    public static string ActiveScene() { return SceneManager.GetActiveScene().name; }

    // The shop scene: a toggle per item in one group (its change calls SelectionChanged), the texts, the
    // refusal panels, the consumable image and the effects that a purchase spawns.
    public static GameObject Shop()
    {
        // The effects are registered before the shop exists, so a purchase can load them from
        // "Prefabs/Miscellaneous/".
        foreach (string fx in new[] { "BlueSplash", "GlassFXSmall", "GlassFXBig" })
            Engine.AddResource("Prefabs/Miscellaneous/" + fx, Engine.Prefab(fx));
        GameObject canvas = Menu();
        GameObject shopObj = Child(canvas, "Shop");
        shopObj.AddComponent<ShopItems>();
        ToggleGroup group = shopObj.AddComponent<ToggleGroup>();
        ShopMenu shop = shopObj.AddComponent<ShopMenu>();
        shop.sounds.AddRange(Notes());
        // Distinct because tiers of one item share a name: "Reinforced glass" has five tiers (0/5)
        // but only one toggle.
        foreach (string name in shopObj.GetComponent<ShopItems>().GetItems().Select(i => i.Name).Distinct())
        {
            GameObject item = Child(shopObj, name);
            foreach (string part in new[] { "Icon", "IconGrey", "Check" }) Child(item, part);
            Child(item, "Price").AddComponent<Text>();
            Child(item, "Count").AddComponent<Text>();
            Toggle toggle = item.AddComponent<Toggle>();
            toggle.group = group;
            // The value is ignored, so SelectionChanged also runs for the toggle the group
            // switches off.
            toggle.onValueChanged.AddListener(on => shop.SelectionChanged());
        }
        // Description and Resources hang off the canvas, not the shop, and the tests look them up
        // from the canvas.
        foreach (string text in new[] { "Description", "Resources" }) Child(canvas, text).AddComponent<Text>();
        Child(canvas, "ConsumableImg").AddComponent<Image>();
        Child(canvas, "CannotBuy");
        Child(canvas, "AlreadyHaveUpgrade");
        Panel<AlreadyHaveConsumable>(canvas);
        Panel<AlreadyHaveThisConsumable>(canvas);
        Panel<CannotBuyPhaseRing>(canvas);
        return canvas;
    }

    // A menu's canvas with the sound player and the boosts catalogue; the notes its selections play.
    public static GameObject Menu()
    {
        // The AudioSource is on the object before AudioManager is added, so AudioManager's Awake
        // can already find it.
        GameObject canvas = new GameObject("Canvas", typeof(AudioSource));
        canvas.AddComponent<AudioManager>();
        canvas.AddComponent<Boosts>();
        return canvas;
    }

    /// <summary>
    /// Range(1, 6) gives Note1 to Note6.
    /// </summary>
    public static AudioClip[] Notes() { return Enumerable.Range(1, 6).Select(i => Resources.Load<AudioClip>("Audio/Note" + i)).ToArray(); }

    static void Panel<T>(GameObject canvas) where T : Component
    {
        GameObject panel = Child(canvas, typeof(T).Name);
        // The Text child exists before T is added, so it is there when T's Awake runs.
        Child(panel, "Text").AddComponent<Text>();
        panel.AddComponent<T>();
    }

    /// <summary>
    /// Clicks through the toggle itself, so its group and listeners react as they would to a
    /// pointer.
    /// </summary>
    public static void Click(GameObject root, string path) { root.transform.Find(path).GetComponent<Toggle>().OnPointerClick(null); }
}

public class MenuTests : EngineTest
{
    /// <summary>
    /// An empty SceneSelection, so leaving a menu has a scene to load and ActiveScene can name it.
    /// </summary>
    public MenuTests() { Engine.RegisterScene("SceneSelection", () => { }); }

    static ShopMenu ShopOf(GameObject canvas) { return canvas.GetComponentInChildren<ShopMenu>(); }

    [Fact]
    public void ShopShowsTiersAndSellsAnUpgradeAndAConsumable()
    {
        // 1000 covers both purchases below: 1000 - 100 = 900, then 900 - 50 = 850.
        PlayerPrefs.SetInt("Resources", 1000); // what the player earned: the shop keeps it
        GameObject canvas = Shop();
        // One frame lets the menus' Start run and fill the texts before anything is clicked.
        Engine.Frame();
        Click(canvas, "Shop/Reinforced glass");
        Assert.Equal("100", Text(canvas, "Shop/Reinforced glass/Price"));
        Assert.Equal("0/5", Text(canvas, "Shop/Reinforced glass/Count"));
        Assert.Equal("Your lamp holds 6 flames instead of 5.", Text(canvas, "Description"));

        ShopOf(canvas).Buy();
        // The key carries the tier, so the first purchase is stored as "... 1" and the price moves
        // to the next tier, 100 to 200.
        Assert.Equal(1, PlayerPrefs.GetInt("Bought Reinforced glass 1"));
        Assert.Equal("200", Text(canvas, "Shop/Reinforced glass/Price"));
        Assert.Equal("1/5", Text(canvas, "Shop/Reinforced glass/Count"));
        Assert.Equal("900", Text(canvas, "Resources"));

        Click(canvas, "Shop/Small tonic");
        ShopOf(canvas).Buy();
        Assert.Equal("Small tonic", PlayerPrefs.GetString("Equipped consumable"));
        // The tonic cost 50: 900 - 850.
        Assert.Equal(850, PlayerPrefs.GetInt("Resources"));

        ShopOf(canvas).Exit();
        // The scene load only takes effect on the next frame.
        Engine.Frame();
        Assert.Equal(1, PlayerPrefs.GetInt("Shop"));
        Assert.Equal("SceneSelection", ActiveScene());
    }

    [Fact]
    public void ShopRefusesWithItsPanelAndTakesNothing()
    {
        // An owned upgrade and an equipped consumable set up each of the four refusals below.
        PlayerPrefs.SetInt("Bought Portal charm", 1);
        PlayerPrefs.SetString("Equipped consumable", "Stopwatch");
        PlayerPrefs.SetInt("Resources", 1000);
        GameObject canvas = Shop();
        Engine.Frame();
        // The ring is greyed out because the level it needs (6) has not been reached.
        Assert.True(Shown(canvas, "Shop/Phase ring/IconGrey"));

        // Small tonic comes last, so it is still selected when BuyItem answers its replace
        // question below.
        foreach (string[] refusal in new[] { new[] { "Portal charm", "AlreadyHaveUpgrade" }, new[] { "Phase ring", "CannotBuyPhaseRing" },
            new[] { "Stopwatch", "AlreadyHaveThisConsumable" }, new[] { "Small tonic", "AlreadyHaveConsumable" } })
        {
            Click(canvas, "Shop/" + refusal[0]);
            ShopOf(canvas).Buy();
            Assert.True(Shown(canvas, refusal[1]), refusal[1]);
        }
        Assert.Equal("You must reach level 6 before you can buy this ring.", Text(canvas, "CannotBuyPhaseRing/Text"));
        Assert.Equal("You already have <b>Stopwatch</b>. You can carry only one.", Text(canvas, "AlreadyHaveThisConsumable/Text"));
        Assert.Equal("You already have <b>Stopwatch</b>. Do you want to replace it with <b>Small tonic</b>? ",
            Text(canvas, "AlreadyHaveConsumable/Text"));
        // No refusal took any resources.
        Assert.Equal(1000, PlayerPrefs.GetInt("Resources"));
        Assert.Equal("Stopwatch", PlayerPrefs.GetString("Equipped consumable"));

        // The replace answer buys the wanted one.
        ShopOf(canvas).BuyItem();
        Assert.Equal("Small tonic", PlayerPrefs.GetString("Equipped consumable"));

        // 99 is below the price of Piercing light, so the purchase is refused.
        PlayerPrefs.SetInt("Resources", 99);
        Click(canvas, "Shop/Piercing light");
        ShopOf(canvas).Buy();
        Assert.True(Shown(canvas, "CannotBuy"));
        Assert.Equal(99, PlayerPrefs.GetInt("Resources"));
    }

    [Fact]
    public void ShopDiscountLowersPriceAndCost()
    {
        PlayerPrefs.SetInt("Discount", 1);
        PlayerPrefs.SetInt("Resources", 1000);
        GameObject canvas = Shop();
        Engine.Frame();
        Click(canvas, "Shop/Piercing light");
        // The price with Discount set is 640.
        Assert.Equal("640", Text(canvas, "Shop/Piercing light/Price"));
        ShopOf(canvas).Buy();
        // 1000 - 640 = 360 left.
        Assert.Equal(1000 - 640, PlayerPrefs.GetInt("Resources"));
    }

    // The boosts choice scene: four toggles in a group (their change calls SelectionChanged), names, description.
    static BoostsChoiceMenu BoostsChoice()
    {
        GameObject canvas = Menu();
        ToggleGroup group = canvas.AddComponent<ToggleGroup>();
        BoostsChoiceMenu menu = canvas.AddComponent<BoostsChoiceMenu>();
        menu.sounds.AddRange(Notes());
        for (int i = 1; i <= 4; i++)
        {
            GameObject toggleObj = Child(canvas, "Toggle" + i);
            Child(toggleObj, "Background").AddComponent<Image>();
            Toggle toggle = toggleObj.AddComponent<Toggle>();
            toggle.group = group;
            // toggle is declared inside the loop body, so each listener captures its own toggle,
            // not the last one.
            toggle.onValueChanged.AddListener(on => menu.SelectionChanged(toggle));
            Child(canvas, "Name" + i).AddComponent<Text>();
        }
        Child(canvas, "Description").AddComponent<Text>();
        return menu;
    }

    /// <summary>
    /// GameObject.Find searches the whole scene, so only one boosts choice menu may exist at a
    /// time.
    /// </summary>
    static string[] Offered() { return Enumerable.Range(1, 4).Select(i => GameObject.Find("Name" + i).GetComponent<Text>().text).ToArray(); }

    static void UseAllBoostsBut(params string[] unused)
    {
        // Every boost not listed is marked as used (1), leaving only the listed ones to offer.
        foreach (Boosts.Boost boost in Object.FindObjectOfType<Boosts>().GetBoosts())
            if (!unused.Contains(boost.InternalName)) PlayerPrefs.SetInt(boost.InternalName, 1);
    }

    [Fact]
    public void BoostsChoiceOffersFourUnusedAndConfirmsDownpayment()
    {
        PlayerPrefs.SetInt("Resources", 50);
        BoostsChoiceMenu menu = BoostsChoice();
        string[] unused = { "Downpayment", "Calm", "Boom", "Deflect" };
        // After BoostsChoice, which put the Boosts catalogue in the scene, and before the frame,
        // so Start sees the flags.
        UseAllBoostsBut(unused);
        Engine.Frame();
        string[] offered = Offered();
        // Both sides are sorted because the order of the offer is not fixed.
        Assert.Equal(unused.OrderBy(n => n), offered.OrderBy(n => n));

        // IndexOf is 0-based and the toggles are numbered from 1.
        Click(menu.gameObject, "Toggle" + (System.Array.IndexOf(offered, "Downpayment") + 1));
        Assert.Equal("Get a sum of coins right away to spend in the shop.", Text(menu.gameObject, "Description"));
        menu.PressedConfirm();
        Engine.Frame();
        Assert.Equal(1, PlayerPrefs.GetInt("Downpayment"));
        Assert.Equal("Downpayment", PlayerPrefs.GetString("Boost1"));
        // Downpayment added 200: 50 becomes 250.
        Assert.Equal(250, PlayerPrefs.GetInt("Resources"));
        Assert.Equal(0, PlayerPrefs.GetInt("ChosenBoosts"));
        Assert.Equal("SceneSelection", ActiveScene());
    }

    [Fact]
    public void BoostsChoiceKeepsItsOfferAndWaitsForASelection()
    {
        // With ChosenBoosts set, the offer comes from ChosenBoost0 to ChosenBoost3, in that order
        // (0-based, unlike Toggle1 to Toggle4).
        PlayerPrefs.SetInt("ChosenBoosts", 1);
        string[] chosen = { "Calm", "Boom", "Deflect", "Free shot" };
        for (int i = 0; i < 4; i++) PlayerPrefs.SetString("ChosenBoost" + i, chosen[i]);
        // Starts in "Boosts" so that staying there without a selection can be seen.
        Engine.StartScene("Boosts");
        BoostsChoiceMenu menu = BoostsChoice();
        Engine.Frame();
        Assert.Equal(chosen, Offered());
        menu.PressedConfirm();
        Engine.Frame();
        Assert.Equal("Boosts", ActiveScene());
        // Confirming without a selection marks no boost as used.
        Assert.Equal(0, PlayerPrefs.GetInt("Calm"));
    }

    [Fact]
    public void BoostsChoiceLeavesOutRefusedDownpaymentAndFailsWithFewerThanFour()
    {
        // Refusing Downpayment leaves only three of the four unused boosts, one short of an offer.
        PlayerPrefs.SetInt("No Downpayment", 1);
        BoostsChoice();
        UseAllBoostsBut("Downpayment", "Calm", "Boom", "Deflect");
        Engine.Frame();
        // The exception is thrown while the menu starts and is collected by the engine; exactly
        // one is expected.
        Assert.Equal("Not enough available boosts remaining", Assert.Single(Engine.Exceptions).Message);
    }

    [Fact]
    public void BoostsListTogglesFlags()
    {
        // The row prefab holds what the list reads: Selected/Label for the boost's name and an
        // Active toggle.
        GameObject row = Engine.Prefab("Boost row");
        row.AddComponent<RectTransform>();
        GameObject selected = Child(row, "Selected");
        Child(selected, "Label").AddComponent<Text>();
        selected.AddComponent<Toggle>();
        Child(row, "Active").AddComponent<Toggle>();
        Engine.AddResource("Prefabs/Miscellaneous/Boost row", row);
        GameObject menuObj = new GameObject("Boosts menu");
        menuObj.AddComponent<Canvas>();
        menuObj.AddComponent<Boosts>();
        Child(Child(Child(menuObj, "Scroll View"), "Viewport"), "Content").AddComponent<ToggleGroup>();
        BoostsMenu menu = menuObj.AddComponent<BoostsMenu>();
        PlayerPrefs.SetInt("Boom", 1);
        Engine.Frame();

        Transform content = menuObj.transform.Find("Scroll View/Viewport/Content");
        Toggle Active(string boost) => content.Cast<Transform>()
            .Single(r => r.Find("Selected/Label").GetComponent<Text>().text == boost).Find("Active").GetComponent<Toggle>();
        // One row per boost in the catalogue: 18.
        Assert.Equal(18, content.childCount);
        Assert.True(Active("Boom").isOn);
        // Clicking Active flips the stored flag: Boom goes from 1 to 0, Calm from 0 to 1.
        Active("Boom").OnPointerClick(null);
        Active("Calm").OnPointerClick(null);
        Assert.Equal(0, PlayerPrefs.GetInt("Boom"));
        Assert.Equal(1, PlayerPrefs.GetInt("Calm"));
        PlayerPrefs.SetInt("More ammo", 1);
        // The list picks up a flag set elsewhere on the next frame.
        Engine.Frame();
        Assert.True(Active("More ammo").isOn);
        menu.QuitClicked();
        // Quitting disables the Canvas rather than deactivating the object.
        Assert.False(menuObj.GetComponent<Canvas>().enabled);

        MenuBoostClicked boostImage = new GameObject("Boost image").AddComponent<MenuBoostClicked>();
        // Each press flips isSelected.
        boostImage.OnPointerDown(null);
        Assert.True(boostImage.isSelected);
        boostImage.OnPointerDown(null);
        Assert.False(boostImage.isSelected);
    }

    [Fact]
    public void InGameMenuOpensPausedAndTheScrollMessageResumes()
    {
        Level.Register();
        Level.Start();
        GameObject menuPrefab = Engine.Prefab("Menu");
        // StartMenu sits on the prefab's "Canvas" child.
        Child(menuPrefab, "Canvas").AddComponent<StartMenu>();
        Engine.AddResource("Prefabs/Miscellaneous/Menu", menuPrefab);
        MenuButton button = new GameObject("MenuButton").AddComponent<MenuButton>();
        Engine.Frame();
        AudioSource music = GameObject.Find("MusicSocialAnxiety").GetComponent<AudioSource>();

        button.ShowMenu();
        // Paused is checked as near zero, not exactly zero.
        Assert.True(Time.timeScale < 0.01f);
        Assert.False(music.isPlaying);
        Assert.True(Object.FindObjectOfType<StartMenu>().currentlyInGame);

        // The revival scroll message sits under the main camera's canvas.
        GameObject scrollMessage = GameObject.Find("Main camera").transform.Find("Canvas/Revival scroll message").gameObject;
        scrollMessage.SetActive(true);
        scrollMessage.GetComponent<MessageBox>().Ok();
        Assert.False(scrollMessage.activeSelf);
        // Ok undoes the pause: time scale back to 1 and the music playing.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void BoxesCloseOnTheirAnswer()
    {
        // A near-zero scale set beforehand; answering No must leave it untouched.
        Time.timeScale = 0.0001f;
        MessageBox box = new GameObject("Box").AddComponent<MessageBox>();
        box.No();
        Assert.False(box.gameObject.activeSelf);
        Assert.True(Time.timeScale < 0.01f);
        GoalStatement goal = new GameObject("Goal").AddComponent<GoalStatement>();
        goal.GoalClosed();
        Assert.False(goal.gameObject.activeSelf);
        Toggle toggle = new GameObject("Toggle").AddComponent<Toggle>();
        InstantToggle instant = toggle.gameObject.AddComponent<InstantToggle>();
        // Two presses still leave the toggle on.
        instant.OnPointerDown(null);
        instant.OnPointerDown(null);
        Assert.True(toggle.isOn);
    }

    [Fact]
    public void LevelIntroPausesUntilResumedOrSkipped()
    {
        Level.Register();
        Level.Start();
        GameObject introObj = new GameObject("Level intro");
        Child(introObj, "Confirmation");
        SocialAnxietyLevelIntro intro = introObj.AddComponent<SocialAnxietyLevelIntro>();
        Engine.Frame();
        Assert.True(Time.timeScale < 0.01f);
        // The confirmation stays hidden until skip is pressed.
        Assert.False(Shown(introObj, "Confirmation"));

        intro.Resume();
        Assert.Equal(1f, Time.timeScale);
        intro.SkipPressed();
        Assert.True(Shown(introObj, "Confirmation"));
        intro.SkipConfirmed();
        Engine.Frame();
        // Confirming the skip stores "Skip tutorial" as the level and leaves for scene selection.
        Assert.Equal("Skip tutorial", PlayerPrefs.GetString("Level"));
        Assert.Equal("SceneSelection", ActiveScene());
    }
}
