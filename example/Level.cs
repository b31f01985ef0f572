/*
 * Builds the campaign level in code and hands it to the engine. Register gives the engine a
 * builder for the level and an empty one for SceneSelection, and Start sets the screen size and
 * starts the level. Build runs BuildPrefabs first, because its mobs are copied from pool "Main".
 * It then lays out the path grid and obstacles, the two cameras with their canvases, both players,
 * the level's systems, the portal, the panels and the mobs. Small private helpers do the repeated
 * component setup, so most objects take only a line or two.
 */
using Pathfinding;
using PathologicalGames;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The engine's part for one campaign level: the scene "Level1" as the editor would hold it (its objects, the
// project's components with their Inspector values, animation events), the prefabs of pool "Main" and Resources.
// Map: 3 x 3 regions of 1080 world units (0..3240 both ways). Screen 1600 x 1000: the main view is the square
// x 0..1000, y 0..1000 (one region), the minimap the square x 1030..1570, y 230..770 (the whole map).
public static class Level
{
    /// <summary>
    /// Used both to register the builder and to start it; Program compares the active scene's name
    /// with it to decide whether to print the level's state.
    /// </summary>
    public const string Scene = "Level1";
    /// <summary>
    /// 1000 of the 1600 screen pixels is the 0.625 viewport width the main camera gets below. Its
    /// 1080-unit view over 1000 pixels gives 1.08 world units a pixel.
    /// </summary>
    public static readonly Rect MainView = new Rect(0, 0, 1000, 1000);
    /// <summary>
    /// 540 pixels for the 3240-unit map gives 6 units a pixel, so each 1080-unit region is 180
    /// pixels, the size of the minimap's Border.
    /// </summary>
    public static readonly Rect MinimapView = new Rect(1030, 230, 540, 540);

    /// <summary>
    /// MobLayer goes only to each mob's HitArea child, and ObstacleLayer to each obstacle.
    /// </summary>
    const int MobLayer = 25, ObstacleLayer = 26;

    // The scenes of the build: the level, and SceneSelection, where a finished level returns.
    public static void Register()
    {
        // The SceneSelection builder adds nothing, so switching there leaves a scene with no
        // objects.
        Engine.RegisterScene("SceneSelection", () => { });
        // Start only names the scene, so it works only after this registration.
        Engine.RegisterScene(Scene, Build);
    }

    // Starts the level as the engine does (Register first). PlayerPrefs "PlayerHealth" and "PlayerAmmo" are what
    // the player starts with, "Gender" ("Male" or not) picks the player.
    public static void Start()
    {
        // The MainView and MinimapView rects are in these pixels. The main camera's 0.625 viewport
        // width matches MainView only at a 1600-pixel screen width.
        Screen.SetResolution(1600, 1000, false);
        Engine.StartScene(Scene);
    }

    /// <summary>
    /// Runs when the engine starts the scene, through the builder handed over in Register.
    /// </summary>
    static void Build()
    {
        // Must come first: Mob, at the end of Build, reads prefabs from pool "Main", which
        // BuildPrefabs creates.
        BuildPrefabs();

        // The path-finding grid over the map; obstacles make their nodes unwalkable.
        GridGraph grid = new GridGraph(81, 81, 40f, new Vector3(1620f, 1620f, 0f));
        // The grid has 81 x 81 nodes of 40 units, which is 3240 units, centred on (1620, 1620), so
        // it spans exactly the map's 0..3240 both ways. It becomes the only graph of a new
        // AstarPath object.
        new GameObject("A*").AddComponent<AstarPath>().graphs = new NavGraph[] { grid };
        // Each obstacle is a centre and a size. This one spans x 1140..1620, y 1120..1640 in the
        // centre region, clear of the players' start at (1800, 1800).
        Obstacle(grid, 1380, 1380, 480, 520);
        Obstacle(grid, 3000, 1300, 200, 200);
        Obstacle(grid, 2000, 2500, 240, 160);
        Obstacle(grid, 700, 2700, 300, 200);
        Obstacle(grid, 2700, 500, 200, 300);

        // Main camera: one region at a time, with its canvas.
        GameObject main = new GameObject("Main camera");
        main.tag = "MainCamera";
        // The camera sits at the map's centre, so it starts on the middle region, the same one
        // startX and startY name for the minimap. At z -10 it lies in front of everything at z 0.
        main.transform.position = new Vector3(1620, 1620, -10);
        Camera mainCamera = main.AddComponent<Camera>();
        // orthographicSize is half the view height: 540 shows 1080 units, one region. The
        // 0.625-wide rect makes the view 1000 x 1000 pixels, so the view is square.
        mainCamera.orthographicSize = 540;
        mainCamera.rect = new Rect(0, 0, 0.625f, 1);
        CameraShaker shaker = main.AddComponent<CameraShaker>();
        shaker.totalDuration = 0.3f;
        shaker.nrShakes = 3;
        shaker.distance = 10;
        // The canvas is a child of the camera object; Program finds it as
        // main.transform.Find("Canvas") and lists its active children.
        GameObject canvas = Ui(main, "Canvas", 0, 0, 1000, 1000);
        canvas.AddComponent<Canvas>();
        // By Ui's centre convention, this button covers x 350..650, y 50..150 of the main view.
        Button(canvas, "Continue", 500, 100, 300, 100);

        // Minimap camera: the whole map, its region grid and the border of the main view.
        GameObject minimap = new GameObject("Minimap camera");
        minimap.tag = "Minimap";
        minimap.transform.position = new Vector3(1620, 1620, -10);
        Camera minimapCamera = minimap.AddComponent<Camera>();
        // A half-height of 1620 shows 3240 units, the whole map, inside the 540-pixel MinimapView
        // square.
        minimapCamera.orthographicSize = 1620;
        minimapCamera.pixelRect = MinimapView;
        GameObject minimapCanvas = Ui(minimap, "Minimap canvas", 0, 0, 540, 540);
        // 180 pixels is one region on the minimap (540 / 3). The border becomes MinimapBehavior's
        // Image.
        GameObject border = Ui(minimapCanvas, "Border", 0, 0, 180, 180);
        // GridCell is made here rather than in BuildPrefabs. It goes to MinimapBehavior, not to
        // the pool or to Resources.
        GameObject gridCell = Engine.Prefab("GridCell");
        gridCell.AddComponent<RectTransform>();
        gridCell.AddComponent<Image>();
        MinimapBehavior minimapBehavior = minimap.AddComponent<MinimapBehavior>();
        minimapBehavior.mainCamera = mainCamera;
        // Region (1, 1) is the middle one, where the main camera is centred.
        minimapBehavior.startX = 1;
        minimapBehavior.startY = 1;
        minimapBehavior.border = border.AddComponent<Image>();
        minimapBehavior.gridCell = gridCell;
        minimapBehavior.minimapCanvas = minimapCanvas.AddComponent<Canvas>();

        // The two players; Globals keeps the one PlayerPrefs "Gender" names.
        Player("Player", new Vector3(1800, 1800, 0));
        Player("PlayerFem", new Vector3(1800, 1800, 0));

        // The level's systems.
        GameObject level = new GameObject("Main");
        level.AddComponent<AudioSource>();
        level.AddComponent<AudioManager>();
        level.AddComponent<CampaignState>();
        level.AddComponent<MainScript>().deathFadeTime = 1;
        GameObject globals = new GameObject("Globals");
        globals.AddComponent<Globals>();
        globals.AddComponent<Boosts>();
        SpawnDrops drops = globals.AddComponent<SpawnDrops>();
        // Chained assignments give every named field the right-most value. Paranoia and Terror get
        // health and resource rates here but no boost or consumable rate.
        drops.DepressionHealthDropRate = drops.SocialAnxietyHealthDropRate = drops.AngerHealthDropRate = 30;
        drops.ParanoiaHealthDropRate = drops.TerrorHealthDropRate = 30;
        drops.DepressionResourceDropRate = drops.SocialAnxietyResourceDropRate = drops.AngerResourceDropRate = 50;
        drops.ParanoiaResourceDropRate = drops.TerrorResourceDropRate = 50;
        drops.DepressionResourceDropAmount = drops.SocialAnxietyResourceDropAmount = drops.AngerResourceDropAmount = 10;
        // Paranoia and Terror drop 20 resources against 10 for the other three kinds.
        drops.ParanoiaResourceDropAmount = drops.TerrorResourceDropAmount = 20;
        drops.DepressionBoostDropRate = drops.SocialAnxietyBoostDropRate = drops.AngerBoostDropRate = 10;
        drops.DepressionConsumableDropRate = drops.SocialAnxietyConsumableDropRate = drops.AngerConsumableDropRate = 10;
        SpawnItems ammo = new GameObject("SpawnAmmo").AddComponent<SpawnItems>();
        ammo.itemName = "Ammo";
        ammo.spawnRate = 5;
        ammo.maxItems = 2;
        // Program's Tap reads EventSystem.current and sets its pointerOverGameObject, so this
        // object must exist for taps on buttons to count as taps on the UI.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject warning = new GameObject("Warning");
        warning.AddComponent<SpriteRenderer>();
        warning.AddComponent<Warning>().flashDuration = 0.5f;
        AudioSource music = new GameObject("MusicSocialAnxiety").AddComponent<AudioSource>();
        music.clip = Resources.Load<AudioClip>("Audio/Music/SocialAnxiety");
        music.loop = true;
        music.Play();
        // With no parent, this canvas sits at the root. Its centre at (500, 500) and size of 1000
        // match the main view. Program finds it by name and prints its Image's alpha while the
        // Canvas is enabled.
        GameObject fade = Ui(null, "DeathFade", 500, 500, 1000, 1000);
        fade.AddComponent<Canvas>();
        // Starts fully transparent (alpha 0), so nothing is darkened until the alpha is raised.
        Ui(fade, "Black", 0, 0, 1000, 1000).AddComponent<Image>().color = new Color(0, 0, 0, 0);

        // The portal, off the map until the level is won; its clips' events tell when it has (dis)appeared. A tap
        // within its collider takes the player in: 600 square, it covers the centre of the region it appears in.
        GameObject portal = new GameObject("PlayerPortal");
        // At (-1000, -1000) the portal is outside 0..3240. Program lists it only when
        // minimap.InMap accepts its position, so it stays unlisted until moved onto the map.
        portal.transform.position = new Vector3(-1000, -1000, 0);
        Sprite(portal, 300, 300);
        // The trigger box is twice the 300-unit sprite each way.
        Box(portal, 600, 600, true);
        portal.AddComponent<AudioSource>();
        Animator portalAnimator = portal.AddComponent<Animator>();
        // The events fire at time 1 of the Appear and Disappear clips, matching appearTime and
        // disappearTime of 1.
        portalAnimator.AddEvent("Appear", "SetFinishedAppearing", 1);
        portalAnimator.AddEvent("Disappear", "SetFinishedDisappearing", 1);
        PlayerPortal playerPortal = portal.AddComponent<PlayerPortal>();
        playerPortal.appearTime = 1;
        playerPortal.disappearTime = 1;

        // The panels over the main view: the revival scroll confirmation, the scroll's message (hidden at the
        // start once the consumable button has found it, as GUIOrienter does) and the consumable button.
        GameObject confirm = Ui(canvas, "Confirm revival scroll", 500, 500, 600, 300);
        ConfirmRevivalScroll confirmRevival = confirm.AddComponent<ConfirmRevivalScroll>();
        // Button positions are from the panel's centre. Revive lies at (350, 420), covering x
        // 250..450, y 380..460.
        Button revive = Button(confirm, "Revive", -150, -80, 200, 80);
        revive.onClick.AddListener(confirmRevival.UseRevivalScroll);
        // Listeners run in the order added, so the scroll is used before the panel is hidden.
        revive.onClick.AddListener(() => confirm.SetActive(false));
        // Die mirrors Revive at (650, 420): x 550..750, y 380..460.
        Button die = Button(confirm, "Die", 150, -80, 200, 80);
        die.onClick.AddListener(confirmRevival.Die);
        die.onClick.AddListener(() => confirm.SetActive(false));
        GameObject scrollMessage = Ui(canvas, "Revival scroll message", 500, 500, 600, 300);
        MessageBox messageBox = scrollMessage.AddComponent<MessageBox>();
        messageBox.unpause = true;
        Button(scrollMessage, "OK", 0, -80, 200, 80).onClick.AddListener(messageBox.Ok);
        // The button covers x 860..980, y 20..140. Program skips it by name when listing panels,
        // and its consume command clicks it through GameObject.Find.
        GameObject consumable = Ui(canvas, "Consumable button", 920, 80, 120, 120);
        Ui(consumable, "Image", 0, 0, 100, 100).AddComponent<Image>();
        consumable.AddComponent<ShopItems>();
        ConsumableButton consumableButton = consumable.AddComponent<ConsumableButton>();
        consumable.AddComponent<Button>().onClick.AddListener(consumableButton.Consume);
        scrollMessage.SetActive(false);

        // The mobs, each in its own region.
        Mob("SocialAnxiety", 2700, 1620);
        Mob("Depression", 1620, 2800);
        Mob("Anger", 2800, 2800);
    }

    // Pool "Main" with what the scripts spawn, and Resources with what they load.
    static void BuildPrefabs()
    {
        // Mob and Program's pool lookups rely on this exact name.
        SpawnPool pool = PoolManager.Pools.Create("Main");

        // The arguments are sprite width and height, health and Pathing speed: 120 x 160, 2
        // health, speed 6.
        GameObject socialAnxiety = MobPrefab("SocialAnxiety", 120, 160, 2, 6);
        SocialAnxietyAI sa = socialAnxiety.AddComponent<SocialAnxietyAI>();
        sa.stunnedTime = 1;
        sa.roamingRadius = 0;
        sa.minTimeBetweenRoams = 1;
        sa.maxTimeBetweenRoams = 3;
        sa.minPauseBetweenHits = 1;
        sa.maxPauseBetweenHits = 2;
        sa.pauseBeforeFirstHit = 1.5f;
        sa.attackWindupDurationBeforeSound = 0.2f;
        sa.attackWindupDurationAfterSound = 0.2f;
        sa.totalAttackDuration = 0.8f;
        sa.hitTime = 0.5f;
        sa.projectileOffsetX = 50;
        sa.projectileOffsetY = 40;
        sa.appearanceTime = 0.5f;

        GameObject depression = MobPrefab("Depression", 140, 140, 1, 8);
        // The Touch trigger is 20 units wider and taller than Depression's 140-unit sprite.
        Box(Child(depression, "Touch"), 160, 160, true).gameObject.AddComponent<TouchingPlayer>();
        DepressionAI da = depression.AddComponent<DepressionAI>();
        da.speed = 8;
        da.damage = 2;
        da.weakerDamage = 1;
        da.roamingRadius = 0;

        GameObject anger = MobPrefab("Anger", 120, 140, 1, 10);
        Box(Child(anger, "Touch"), 140, 160, true).gameObject.AddComponent<TouchingPlayer>();
        AngerAI aa = anger.AddComponent<AngerAI>();
        aa.speed = 10;
        aa.nrResources = 5;
        aa.minPauseBetweenHits = 3;
        aa.maxPauseBetweenHits = 5;
        aa.roamingRadius = 0;

        // Paranoia and Terror get Pathing speed 0.
        GameObject paranoia = MobPrefab("Paranoia", 140, 180, 3, 0);
        ParanoiaAI pa = paranoia.AddComponent<ParanoiaAI>();
        pa.timeBeforeFirstWhisper = 3;
        pa.whisperDuration = 5;
        pa.timeBetweenWhispers = 8;
        pa.hitTime = 0.5f;
        // The chain sets all three counts to 1.
        pa.nrDepressions = pa.nrSocialAnxieties = pa.nrAngers = 1;

        GameObject terror = MobPrefab("Terror", 140, 140, 2, 0);
        // This second Animator sits on the MainSprite child, besides the one MobPrefab puts on the
        // mob itself.
        terror.transform.Find("MainSprite").gameObject.AddComponent<Animator>();
        Sprite(Child(terror, "Visibility"), 600, 600);
        TerrorAI ta = terror.AddComponent<TerrorAI>();
        ta.timeBeforeFirstTerrorAttack = 3;
        ta.timeBetweenTerrorAttacks = 6;
        ta.activeTimeForTerrorAttack = 3;
        ta.hitTime = 0.5f;

        GameObject pathTarget = Engine.Prefab("PathTarget");
        pathTarget.AddComponent<Rigidbody2D>().gravityScale = 0;
        GameObject splash = Effect("Splash", 60);
        splash.AddComponent<Splash>().lifespan = 0.5f;
        GameObject explosion = Effect("Explosion", 200);
        explosion.AddComponent<Splash>().lifespan = 1;
        GameObject wave = Mover("RejectionWave", 60, 300);
        wave.AddComponent<RejectionWave>().damage = 1;

        // Pool entries are keyed by prefab name. Mob looks them up by kind, so the mob prefabs'
        // names must equal their kinds.
        foreach (GameObject prefab in new[] { socialAnxiety, depression, anger, paranoia, terror, pathTarget, splash, explosion, wave })
            pool.AddPrefab(prefab.name, prefab.transform);

        // PathTarget is both in the pool and in Resources.
        Engine.AddResource("Prefabs/Mobs/PathTarget", pathTarget);
        // The two beams differ only in name and ammoCost.
        Engine.AddResource("Prefabs/Player/EnergyBeam", Beam("EnergyBeam", -1));
        Engine.AddResource("Prefabs/Player/EnergyBeamBlue", Beam("EnergyBeamBlue", 0));
        // Mover makes the sprite the circle's diameter: 40 units for a radius of 20, moving at
        // 400.
        GameObject projectile = Mover("SocialAnxietyProjectile", 20, 400);
        Sprite(Child(projectile, "Icon"), 20, 20);
        projectile.AddComponent<Projectile>().damage = 1;
        Engine.AddResource("Prefabs/Mobs/SocialAnxietyProjectile", projectile);
        GameObject spawner = Effect("MobSpawner", 150);
        spawner.AddComponent<Animator>();
        spawner.AddComponent<MobHealth>().maxHealth = 1;
        spawner.AddComponent<MobSpawner>();
        Engine.AddResource("Prefabs/Mobs/MobSpawner", spawner);
        // Each prefab is named after the part behind the first '/'. For example,
        // "Player/PlayerLeaving" makes "PlayerLeaving", 100 units square, stored as
        // "Prefabs/Player/PlayerLeaving".
        foreach (string effect in new[] { "Player/PlayerLeaving", "Player/PlayerFemLeaving", "Player/HealEffect",
            "Mobs/SocialAnxietyProjectileEnd", "Mobs/SocialAnxietyHitEffect", "Mobs/ParanoiaHitEffect",
            "Miscellaneous/RevivalScrollAnimation", "Miscellaneous/LuckyBreak" })
            Engine.AddResource("Prefabs/" + effect, Effect(effect.Substring(effect.IndexOf('/') + 1), 100));

        // Pick-ups.
        GameObject ammo = Drop("Ammo", "Ammo");
        ammo.AddComponent<Animator>();
        ammo.AddComponent<Ammo>().Quantity = 1;
        Drop("HealthDrop", "Health");
        Drop("ResourceDrop", "Resource").AddComponent<Resource>().amount = 10;
        GameObject boost = Drop("BoostDrop", "Boost");
        Sprite(Child(boost, "Icon"), 60, 60);
        boost.AddComponent<BoostDrop>();
        Drop("FirestormDrop", "FirestormConsumable");
        Drop("StopwatchDrop", "StopwatchConsumable");
        GameObject boom = Engine.Prefab("Boom");
        boom.AddComponent<Boom>().duration = 1;
        Engine.AddResource("Prefabs/Miscellaneous/Boom", boom);

        // What shows over the main view: the tap message, floating texts, the free shot sign.
        GameObject message = UiPrefab("TapMessage", 300, 80);
        Ui(message, "Text", 0, 0, 300, 80).AddComponent<Text>();
        // Program prints any active canvas child with a FloatingText as a floating text.
        foreach (string name in new[] { "ResourceChange", "ScoreChange", "Evade" })
        {
            GameObject text = UiPrefab(name, 200, 60);
            Ui(text, "Text", 0, 0, 200, 60).AddComponent<Text>();
            text.AddComponent<AudioSource>();
            FloatingText floating = text.AddComponent<FloatingText>();
            floating.positiveColor = Color.green;
            floating.negativeColor = Color.red;
        }
        GameObject freeShot = UiPrefab("FreeShot", 200, 60);
        freeShot.AddComponent<AudioSource>();
        freeShot.AddComponent<FreeShot>();
    }

    // A mob: the tag names its kind; ClickArea is what a tap hits, HitArea (layer 25) what a beam hits.
    static GameObject MobPrefab(string kind, float width, float height, int health, float speed)
    {
        GameObject mob = Engine.Prefab(kind);
        // Program prints mob.tag as the mob's kind.
        mob.tag = kind;
        Sprite(Child(mob, "MainSprite"), width, height);
        Sprite(Child(mob, "Icon"), 40, 40);
        // ClickArea is 40 units larger each way than the sprite, so 120 x 160 becomes 160 x 200.
        Box(Child(mob, "ClickArea"), width + 40, height + 40, true);
        // HitArea matches the sprite exactly, on MobLayer.
        Box(Child(mob, "HitArea", MobLayer), width, height, true);
        mob.AddComponent<Rigidbody2D>().gravityScale = 0;
        mob.AddComponent<Animator>();
        mob.AddComponent<Seeker>();
        mob.AddComponent<Pathing>().speed = speed;
        MobHealth mobHealth = mob.AddComponent<MobHealth>();
        mobHealth.maxHealth = health;
        // The start health equals maxHealth here, so the mob still starts full.
        mobHealth.startAtMax = false;
        mobHealth.startHealth = health;
        // Program reports a dead mob as a corpse once MobExpiration.Expired() is true, and as dead
        // before then.
        mob.AddComponent<MobExpiration>().duration = 3;
        mob.AddComponent<Explodable>();
        mob.AddComponent<FictionalMobTargetable>();
        return mob;
    }

    // A mob of the scene, as a prefab instance.
    static void Mob(string kind, float x, float y)
    {
        // This is a plain copy of the pool's prefab, not a spawn through the pool. Setting the
        // name removes the "(Clone)" suffix Instantiate adds.
        GameObject prefab = PoolManager.Pools["Main"].prefabPools[kind].prefab.gameObject;
        Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity).name = kind;
    }

    static void Player(string name, Vector3 position)
    {
        GameObject player = new GameObject(name);
        player.tag = "Player";
        player.transform.position = position;
        Sprite(Child(player, "MainSprite"), 100, 150);
        // The offset puts the 50-high box at y -75..-25, the bottom third of the 150-high sprite.
        Box(Child(player, "PlacementBounds"), 80, 50, true).offset = new Vector2(0, -50);
        GameObject stack = Child(player, "AmmoStack");
        // Makes children named Flame1 to Flame10.
        for (int i = 0; i < 10; i++) Sprite(Child(stack, "Flame" + (i + 1)), 10, 20);
        Sprite(Child(player, "Visibility1"), 800, 800);
        Sprite(Child(player, "Visibility2"), 1200, 1200);
        player.AddComponent<Rigidbody2D>().gravityScale = 0;
        // The player's own box is solid, not a trigger, and matches the sprite.
        Box(player, 100, 150, false);
        player.AddComponent<Animator>();
        player.AddComponent<Energy>();
        // Program starts the player with PlayerPrefs "PlayerHealth" at 4 of this 6.
        player.AddComponent<PlayerHealth>().maxHealth = 6;
        Player script = player.AddComponent<Player>();
        script.timeBetweenFrenzyShots = 0.2f;
        script.invulnerabilityDurationAfterHit = 1;
        script.invulnerabilityDurationAfterRevival = 3;
        script.maxAmmo = 5;
        script.disappearTime = 1;
    }

    static void Obstacle(GridGraph grid, float x, float y, float width, float height)
    {
        GameObject rock = new GameObject("Obstacle");
        rock.tag = "HardObstacle";
        rock.layer = ObstacleLayer;
        rock.transform.position = new Vector3(x, y, 0);
        Sprite(rock, width, height);
        Box(rock, width, height, false);
        // Nodes inside the obstacle's bounds, 1 unit deep around z 0, become unwalkable; the box
        // above blocks physically.
        grid.SetWalkable(new Bounds(new Vector3(x, y, 0), new Vector3(width, height, 1)), false);
    }

    static GameObject Beam(string name, int ammoCost)
    {
        GameObject beam = Engine.Prefab(name);
        Sprite(Child(beam, "Sprite"), 100, 10);
        EnergyBeam energyBeam = beam.AddComponent<EnergyBeam>();
        energyBeam.duration = 0.3f;
        energyBeam.ammoCost = ammoCost;
        return beam;
    }

    // Something moving straight with a trigger circle (a projectile, a wave).
    static GameObject Mover(string name, float radius, float speed)
    {
        // The sprite is the circle's diameter.
        GameObject mover = Effect(name, radius * 2);
        mover.AddComponent<Rigidbody2D>().gravityScale = 0;
        CircleCollider2D circle = mover.AddComponent<CircleCollider2D>();
        circle.radius = radius;
        circle.isTrigger = true;
        mover.AddComponent<MoveStraight>().speed = speed;
        return mover;
    }

    static GameObject Drop(string name, string tag)
    {
        // A drop is a 60-unit sprite with a 60-unit trigger. It goes into Resources under
        // Prefabs/Miscellaneous, not into the pool.
        GameObject drop = Effect(name, 60);
        drop.tag = tag;
        Box(drop, 60, 60, true);
        Engine.AddResource("Prefabs/Miscellaneous/" + name, drop);
        return drop;
    }

    static GameObject Effect(string name, float size)
    {
        GameObject effect = Engine.Prefab(name);
        Sprite(effect, size, size);
        return effect;
    }

    static GameObject UiPrefab(string name, float width, float height)
    {
        GameObject ui = Engine.Prefab(name);
        ((RectTransform)ui.AddComponent<RectTransform>()).sizeDelta = new Vector2(width, height);
        // Stored in the same Resources folder as drops.
        Engine.AddResource("Prefabs/Miscellaneous/" + name, ui);
        return ui;
    }

    // A UI element: its position is its centre, from the lower left corner of its canvas (or its parent's centre).
    static GameObject Ui(GameObject parent, string name, float x, float y, float width, float height)
    {
        GameObject ui = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the local values set below. With a null parent the object
        // stays at the root, as DeathFade does.
        if (parent != null) ui.transform.SetParent(parent.transform, false);
        RectTransform rect = (RectTransform)ui.transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(width, height);
        return ui;
    }

    static Button Button(GameObject parent, string name, float x, float y, float width, float height)
    {
        GameObject button = Ui(parent, name, x, y, width, height);
        button.AddComponent<Image>();
        // The label is the button's name, the same name Program prints for buttons.
        Ui(button, "Text", 0, 0, width, height).AddComponent<Text>().text = name;
        return button.AddComponent<Button>();
    }

    // A child (made before its components, so that a prefab's child gets no messages).
    static GameObject Child(GameObject parent, string name, int layer = 0)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        // Layer 0 unless given; only HitArea passes MobLayer.
        child.layer = layer;
        return child;
    }

    static BoxCollider2D Box(GameObject go, float width, float height, bool trigger)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    // A sprite of the given size in world units.
    static SpriteRenderer Sprite(GameObject go, float width, float height)
    {
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        // The texture and rect are width x height, with a centred pivot, at 1 pixel per unit, so
        // the sprite is width x height world units. The (int) cast drops fractions, but every size
        // used here is whole.
        renderer.sprite = UnityEngine.Sprite.Create(new Texture2D((int)width, (int)height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1);
        return renderer;
    }
}
