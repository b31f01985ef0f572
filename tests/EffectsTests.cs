/*
 * Tests each visual or movement effect on bare objects that hold only the parts the effect needs,
 * then steps time and checks what changed. The builders place a new object and add the component
 * last, or leave the object inactive until its fields are set, or give it a square 2D collider and
 * a tag. Time moves in single frames or over spans in seconds, and checks that fall between frame
 * steps allow a tolerance.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The effects, each on the fewest objects it works on.
public class EffectsTests : EngineTest
{
    /// <summary>
    /// The parts are created with the object and its position is set before T is added, so T goes
    /// last onto a placed object that already has them.
    /// </summary>
    static T Make<T>(string name, Vector3 at, params System.Type[] parts) where T : Component
    {
        GameObject go = new GameObject(name, parts);
        go.transform.position = at;
        return go.AddComponent<T>();
    }

    // An object whose components get their Inspector values before they wake: built inactive, then activated.
    static GameObject Asleep(string name, params System.Type[] parts)
    {
        GameObject go = new GameObject(name, parts);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// size is the side of the square; with trigger true the collider only reports overlaps, and
    /// with false it is solid.
    /// </summary>
    static BoxCollider2D Box(GameObject go, float size, bool trigger, string tag = "Untagged")
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = trigger;
        go.tag = tag;
        return box;
    }

    /// <summary>
    /// Inclusive at both ends: Near(3, 3.08f, 0.1f) passes and Near(3, 3.2f, 0.1f) fails.
    /// </summary>
    static void Near(float expected, float actual, float tolerance = 0.02f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

    [Fact]
    public void ShakersMoveTheViewAndTheCameraSettlesBack()
    {
        Vector3 start = new Vector3(100, 200, -10);
        CameraShaker camera = Make<CameraShaker>("Camera", start, typeof(Camera));
        camera.totalDuration = 0.3f;
        camera.nrShakes = 3;
        camera.distance = 10;
        Engine.Frame();
        camera.StartShake();
        var offsets = new List<float>();
        // Forty steps of 0.01 s cover 0.4 s, which is past the 0.3 s shake, so the biggest offset
        // must reach 7 to 10.01 and the camera must end exactly at start.
        for (int i = 0; i < 40; i++) { Engine.Frame(0.01f); offsets.Add((camera.transform.position - start).magnitude); }
        Assert.InRange(offsets.Max(), 7, 10.01f);
        Assert.Equal(start, camera.transform.position);
        camera.StartShake();
        Engine.Frame(0.02f);
        Assert.NotEqual(start, camera.transform.position);
        // StopShake puts the camera back at once, with no frame in between.
        camera.StopShake();
        Assert.Equal(start, camera.transform.position);

        // The screen swings left and back; its shake size grows from 40 to 80 over 10 s.
        ScreenShaker screen = Make<ScreenShaker>("Screen", Vector3.zero, typeof(RectTransform));
        screen.ShakeDurationStart = screen.ShakeDurationEnd = 1;
        screen.ShakeSizeStart = 40;
        screen.ShakeSizeEnd = 80;
        screen.IncreaseDuration = 10;
        RectTransform rect = (RectTransform)screen.transform;
        System.Func<float> swing = () =>
        {
            var xs = new List<float>();
            for (int i = 0; i < 30; i++) { Engine.Frame(); xs.Add(rect.anchoredPosition.x); }
            return xs.Max() - xs.Min();
        };
        float first = swing();
        Engine.Run(10);
        // A late swing 1.7 to 2.1 times the first matches a size that grows from 40 to 80, a
        // factor of 2. The first swing must exceed 5 so that the ratio rests on real movement.
        Assert.True(first > 5);
        Assert.InRange(swing() / first, 1.7f, 2.1f);
    }

    [Fact]
    public void PulseSwellsAndShrinksUntilItsTimeIsUp()
    {
        GameObject icon = new GameObject("Icon");
        icon.transform.localScale = new Vector3(2, 2, 1);
        Pulse pulse = icon.AddComponent<Pulse>();
        pulse.transitionTime = 0.5f;
        pulse.percentGrowth = 50;
        pulse.totalPulseTime = 1.6f;
        pulse.StartPulsing();
        // From scale 2, 50% growth gives 3 at the top of the 0.5 s swell. At 1.1 s the scale is
        // back near 2, and at 1.5 s it is swelling again past 2.5.
        Engine.Run(0.5f);
        Near(3, pulse.transform.localScale.x, 0.1f);
        Engine.Run(0.6f);
        Near(2, pulse.transform.localScale.x, 0.1f);
        Engine.Run(0.4f);
        Assert.True(pulse.transform.localScale.x > 2.5f);
        Engine.Run(0.3f); // stopped at 1.6 s, mid-swell
        // At 1.8 s the scale equals the starting (2, 2, 1) exactly, not just nearly.
        Assert.Equal(new Vector3(2, 2, 1), pulse.transform.localScale);
    }

    [Fact]
    public void ColourPulsesCycleBetweenTheirColoursAndRestoreTheOriginal()
    {
        GameObject sprite = Asleep("Sprite", typeof(SpriteRenderer));
        PulseColor pulse = sprite.AddComponent<PulseColor>();
        pulse.startColor = Color.black;
        pulse.endColor = Color.red;
        pulse.fadeDuration = 1;
        sprite.SetActive(true);
        Image image = new GameObject("Button", typeof(RectTransform)).AddComponent<Image>();
        PulseColorButton button = image.gameObject.AddComponent<PulseColorButton>();
        button.startColor = Color.black;
        button.endColor = Color.green;
        button.transitionTime = 1;
        button.totalPulseTime = 1.6f;
        button.StartPulsing();
        Engine.Run(0.5f);
        // Half of the 1 s fade from black to red, or to green, puts that channel near 0.5. At 1 s
        // red is full, and at 1.5 s it is on the way back down to 0.5.
        Near(0.5f, sprite.GetComponent<SpriteRenderer>().color.r, 0.05f);
        Near(0.5f, image.color.g, 0.05f);
        Engine.Run(0.5f);
        Near(1, sprite.GetComponent<SpriteRenderer>().color.r, 0.05f);
        Engine.Run(0.5f);
        Near(0.5f, sprite.GetComponent<SpriteRenderer>().color.r, 0.05f);
        Near(0.5f, image.color.g, 0.05f);
        Engine.Run(0.2f);
        // Past its 1.6 s, the button's image returns to white, the colour it had before pulsing.
        // The sprite is white again once its object is deactivated.
        Assert.Equal(Color.white, image.color);
        sprite.SetActive(false);
        Assert.Equal(Color.white, sprite.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void TextsFadeInAfterTheirDelayPlusTheDelayersAndStay()
    {
        GameObject texts = Asleep("Texts");
        Text[] lines = new Text[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject line = new GameObject("Line" + i, typeof(RectTransform));
            line.transform.SetParent(texts.transform, false);
            lines[i] = line.AddComponent<Text>();
            TextAppear appear = line.AddComponent<TextAppear>();
            appear.TimeUntilFadeIn = 0.5f + i;
            appear.FadeInDuration = 0.5f;
        }
        texts.AddComponent<TextAppearDelayer>().GlobalApparitionDelay = 1;
        texts.SetActive(true);
        // Each fade-in starts at the line's own delay plus the delayer's 1 s, which is 1.5 s for
        // the first line and 2.5 s for the second, and lasts 0.5 s. So at about 1.4 s both lines
        // are at alpha 0, and at 1.75 s the first is half in. At 2.75 s the first is nearly full
        // and the second is half in.
        Engine.Frame();
        Engine.Run(1.4f);
        Assert.Equal(new[] { 0f, 0f }, lines.Select(l => l.color.a));
        Engine.Run(0.35f);
        Near(0.5f, lines[0].color.a, 0.1f);
        Engine.Run(1);
        Assert.True(lines[0].color.a > 0.9f);
        Near(0.5f, lines[1].color.a, 0.1f);
        // Five seconds later both are still above 0.9, so the texts stay once shown.
        Engine.Run(5);
        Assert.True(lines.All(l => l.color.a > 0.9f));
    }

    [Fact]
    public void TextFadesOutOverItsOwnFadeOutDuration()
    {
        GameObject title = new GameObject("Title", typeof(RectTransform));
        Text text = title.AddComponent<Text>();
        text.color = Color.white;
        TextAppear appear = title.AddComponent<TextAppear>();
        appear.FadeInDuration = 0.5f;
        appear.TimeUntilFadeOut = 0.5f;
        appear.FadeOutDuration = 2;
        // Shown from 0.5 s, fading out from 1 s: half way at 2 s, gone at 3 s.
        Engine.Run(2);
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        Engine.Run(1.2f);
        // At 3.2 s the fade-out is over and alpha is exactly 0.
        Assert.Equal(0, text.color.a);
    }

    [Fact]
    public void MoversHeadStraightForTheirTargetAndStopThere()
    {
        GridGraph grid = new GridGraph(20, 20, 40, new Vector3(400, 0, 0)); // node centres at 20 + 40k
        grid.SetWalkable(new Bounds(new Vector3(580, 180, 0), new Vector3(10, 10, 1)), false);
        new GameObject("A*").AddComponent<AstarPath>().graphs = new NavGraph[] { grid };
        MoveStraightTo free = Make<MoveStraightTo>("Free", Vector3.zero, typeof(Rigidbody2D));
        MoveStraightTo blocked = Make<MoveStraightTo>("Blocked", new Vector3(460, 180, 0), typeof(Rigidbody2D));
        Seeking seeker = Make<Seeking>("Seeker", new Vector3(0, -300, 0), typeof(Rigidbody2D));
        GameObject goal = new GameObject("Goal", typeof(Rigidbody2D));
        goal.transform.position = new Vector3(60, -300, 0);
        Engine.Frame();
        free.SetTarget(new Vector2(300, 0), 150);
        blocked.SetTarget(new Vector2(780, 180), 1200); // 40 a frame: the third step lands on the wall's node
        seeker.speed = 90;
        seeker.SetTarget(goal, true);
        Assert.False(free.AtTarget());
        Engine.Run(1);
        // free starts 300 from its target and moves at 150 per second, so it is near 150 after 1
        // s. After 4 s it has arrived, somewhere from 280 to 300.
        Near(150, free.transform.position.x, 6);
        // With true as the second argument, reaching the goal destroys it. The goal is 60 away at
        // 90 per second, which takes under 1 s, and goal == null holds for a destroyed object
        // under the engine's equality.
        Assert.True(goal == null);
        Near(60, seeker.transform.position.x, 0.1f);
        Engine.Run(3);
        Assert.True(free.AtTarget());
        Assert.InRange(free.transform.position.x, 280, 300);
        // blocked steps to 500, then 540, and its next step would land on the unwalkable node at
        // 580. So it stops at 540 and still counts as arrived.
        Near(540, blocked.transform.position.x, 0.1f);
        Assert.True(blocked.AtTarget());
    }

    [Fact]
    public void MovePreviewSplitsItsLineWhereTheEnergyRunsOut()
    {
        SpriteRenderer target = Make<SpriteRenderer>("Target", Vector3.zero, typeof(CircleCollider2D));
        target.tag = "MoveTarget";
        target.GetComponent<CircleCollider2D>().radius = 2;
        SpriteRenderer valid = Make<SpriteRenderer>("Valid", Vector3.zero);
        valid.tag = "ValidMoveLine";
        valid.color = Color.green;
        SpriteRenderer invalid = Make<SpriteRenderer>("Invalid", Vector3.zero);
        invalid.tag = "InvalidMoveLine";
        invalid.color = Color.red;
        MoveBehavior move = Make<MoveBehavior>("Player", Vector3.zero, typeof(Energy));
        Engine.Frame();
        move.SetPosition(new Vector3(30, 0, 0)); // 10 energy: valid to 10, invalid beyond
        Engine.Frame();
        Assert.False(move.CanMove());
        Assert.Equal(new[] { true, true, true }, new[] { target, valid, invalid }.Select(r => r.enabled));
        // Both lines stop 2 in from their ends: the valid part spans x 2 to 10 (centre 6, length
        // 8) and the invalid part spans 10 to 28 (centre 19, length 18). The move is not possible,
        // and the target is red.
        Assert.Equal((new Vector3(6, 0, 0), 8f), (valid.transform.position, valid.transform.localScale.x));
        Assert.Equal((new Vector3(19, 0, 0), 18f), (invalid.transform.position, invalid.transform.localScale.x));
        Assert.Equal(Color.red, target.color);

        move.SetPosition(new Vector3(0, 5, 0));
        Engine.Frame();
        // A point 5 away is within the 10 energy, so the move is allowed, the invalid line hides
        // and the target is green.
        Assert.True(move.CanMove() && move.AtPosition(new Vector3(0, 5, 0)));
        Assert.False(invalid.enabled);
        Assert.Equal(Color.green, target.color);
        move.MoveAtPosition();
        Engine.Frame();
        // Moving spends the distance, so 10 − 5 leaves 5, compared to one decimal place.
        // Afterwards the target and the valid line are hidden.
        Assert.Equal(5, move.GetComponent<Energy>().GetEnergy(), 1);
        Assert.False(target.enabled || valid.enabled);
    }

    [Fact]
    public void MeleeHitsMobsInItsSectorOnlyAndVanishes()
    {
        MobHealth Mob(string tag, float x, float y)
        {
            MobHealth mob = Make<MobHealth>(tag, new Vector3(x, y, 0));
            mob.maxHealth = 3;
            Box(mob.gameObject, 20, true, tag);
            return mob;
        }
        MobHealth[] mobs = { Mob("Depression", 50, 10), Mob("SocialAnxiety", 0, -60), Mob("Depression", -50, 0), Mob("Anger", 50, 0), Mob("Depression", 150, 0) };
        Melee melee = Make<Melee>("Melee", Vector3.zero, typeof(LineRenderer));
        melee.radius = 100;
        melee.angle = 90;
        melee.damage = 1;
        melee.duration = 0.5f;
        Engine.Frame();
        melee.Initialize(Vector2.zero, new Vector2(100, 0));
        // Only the first mob loses health. The second lies 90° off the swing's direction and the
        // third is behind it. The fourth is in range but tagged Anger, and the fifth, at 150, has
        // its box edge at 140, beyond the 100 radius.
        Assert.Equal(new[] { 2, 3, 3, 3, 3 }, mobs.Select(m => m.GetHealth()));
        Assert.Equal(22, melee.GetComponent<LineRenderer>().positionCount);
        Engine.Run(0.6f);
        // Past its 0.5 s duration the melee object is destroyed, so it compares equal to null.
        Assert.True(melee == null);
    }

    [Fact]
    public void SortingFollowsTheFootAndKeepsBehindTheFrontSprite()
    {
        SpriteRenderer Sprite(string name, float y)
        {
            SpriteRenderer r = Make<SpriteRenderer>(name, new Vector3(0, y, 0));
            r.sprite = UnityEngine.Sprite.Create(new Texture2D(20, 40), new Rect(0, 0, 20, 40), new Vector2(0.5f, 0.5f), 1);
            return r;
        }
        SortingOrderUpdater foot = Sprite("Foot", 100).gameObject.AddComponent<SortingOrderUpdater>();
        SortingOrderUpdater offset = Sprite("Offset", 100).gameObject.AddComponent<SortingOrderUpdater>();
        offset.offsetY = 10;
        SortingOrderUpdater behind = Sprite("Behind", 100).gameObject.AddComponent<SortingOrderUpdater>();
        behind.alwaysInFront = Sprite("Front", 0);
        behind.alwaysInFront.sortingOrder = -200;
        GameObject mesh = Asleep("Label", typeof(MeshRenderer));
        SortingLayerExposer exposer = mesh.AddComponent<SortingLayerExposer>();
        exposer.SortingLayerName = "UI";
        exposer.SortingOrder = 5;
        mesh.SetActive(true);
        Engine.Frame();
        // Sprites are 40 high with a centre pivot, so one centred at y 100 has its bottom at 80
        // and gets -80. With offsetY 10 a sprite gets -110. One held behind a front sprite at -200
        // gets -201.
        Assert.Equal(new[] { -80, -110, -201 }, new[] { foot, offset, behind }.Select(s => s.GetComponent<SpriteRenderer>().sortingOrder));
        foot.transform.position = new Vector3(0, 300, 0);
        Engine.Frame();
        // Moved to y 300, the sprite's bottom is at 280, which gives -280.
        Assert.Equal(-280, foot.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Equal("UI 5", mesh.GetComponent<MeshRenderer>().sortingLayerName + " " + mesh.GetComponent<MeshRenderer>().sortingOrder);
    }

    [Fact]
    public void TriggersReportTouchesAndTargetHitsByTheRightColliders()
    {
        TouchingPlayer touch = Make<TouchingPlayer>("Touch", Vector3.zero);
        Box(touch.gameObject, 100, true);
        Box(new GameObject("ClickArea"), 50, true, "Player");
        GameObject player = new GameObject("Player");
        player.transform.position = new Vector3(500, 0, 0);
        Box(player, 50, false, "Player");
        Target target = Make<Target>("Target", new Vector3(1000, 0, 0));
        Box(target.gameObject, 100, true);
        GameObject mob = new GameObject("Mob");
        mob.transform.position = new Vector3(1000, 500, 0);
        Box(mob, 50, false, "Depression");
        Engine.Frame();
        Assert.False(touch.IsTouching()); // the click area of a player does not count
        // At x 40 the 50-wide player box spans 15 to 65, so it overlaps the 100-wide touch box,
        // which spans -50 to 50.
        player.transform.position = new Vector3(40, 0, 0);
        Engine.Frame();
        Assert.True(touch.IsTouching());
        player.transform.position = new Vector3(1000, 0, 0); // a player does not destroy the target
        Engine.Frame();
        Assert.False(touch.IsTouching() || target.destroyed);
        // At x 1040 the mob's box spans 1015 to 1065 and overlaps the target's 950 to 1050, and
        // this Depression-tagged solid collider sets destroyed.
        mob.transform.position = new Vector3(1040, 0, 0);
        Engine.Frame();
        Assert.True(target.destroyed);
    }

    [Fact]
    public void HitFeedbackShowsAndSoundsForItsTimeAndFreshMobsAreNotYetTargetable()
    {
        SpriteRenderer overlay = Make<SpriteRenderer>("Warning", Vector3.zero);
        Warning warning = overlay.gameObject.AddComponent<Warning>();
        warning.flashDuration = 0.5f;
        Engine.Frame();
        Assert.False(overlay.enabled);
        warning.RegisterHit();
        Engine.Run(0.3f);
        warning.RegisterHit(); // a new hit flashes anew
        // The second hit at 0.3 s restarts the 0.5 s flash. At 0.7 s the overlay is still on,
        // though the first hit alone would have ended it at 0.5 s, and by 0.9 s, past 0.8 s, it is
        // off.
        Engine.Run(0.4f);
        Assert.True(overlay.enabled);
        Engine.Run(0.2f);
        Assert.False(overlay.enabled);

        AudioClip gain = AudioClip.Create("gain", 44100, 1, 44100, false), loss = AudioClip.Create("loss", 44100, 1, 44100, false);
        GameObject floating = new GameObject("ScoreChange", typeof(AudioSource));
        Text text = Make<Text>("Text", Vector3.zero, typeof(RectTransform));
        text.transform.SetParent(floating.transform, false);
        FloatingText change = floating.AddComponent<FloatingText>();
        change.positiveColor = Color.green;
        change.negativeColor = Color.red;
        change.positiveAudio = gain;
        change.negativeAudio = loss;
        AudioSource sound = floating.GetComponent<AudioSource>();
        // A negative change shows its minus sign with the negative colour and sound. A positive
        // change gets a plus sign, and a string is shown as given in the positive colour.
        change.Initialize(-2);
        Assert.Equal(("-2", Color.red, loss, true), (text.text, text.color, sound.clip, sound.isPlaying));
        change.Initialize(3);
        Assert.Equal(("+3", Color.green, gain), (text.text, text.color, sound.clip));
        change.Initialize("Evade");
        Assert.Equal(("Evade", Color.green), (text.text, text.color));
        FreeShot freeShot = Make<FreeShot>("FreeShot", Vector3.zero, typeof(AudioSource));
        freeShot.freeShotAudio = gain;
        freeShot.Initialize();
        Assert.Equal((gain, true), (freeShot.GetComponent<AudioSource>().clip, freeShot.GetComponent<AudioSource>().isPlaying));

        GameObject prefab = Engine.Prefab("Mob");
        prefab.AddComponent<FictionalMobTargetable>();
        PathologicalGames.PoolManager.Pools.Create("Main").AddPrefab("Mob", prefab.transform);
        // Two seconds pass before the spawn, and the mob is still untargetable 0.4 s after it but
        // targetable by 0.6 s, so the wait counts from the spawn.
        Engine.Run(2);
        FictionalMobTargetable mob = PathologicalGames.PoolManager.Pools["Main"].Spawn("Mob").GetComponent<FictionalMobTargetable>();
        Engine.Run(0.4f);
        Assert.False(mob.IsTargetable());
        Engine.Run(0.2f);
        Assert.True(mob.IsTargetable());
    }
}
