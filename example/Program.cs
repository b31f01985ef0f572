/*
 * Drives the level from a text script. Main redirects Console output into a log buffer, sets the
 * PlayerPrefs the level starts from, starts the level and runs one frame, then reads standard
 * input line by line. Run turns each command into taps, key presses, waits or a click on the
 * consumable button and advances frames. After each command, State prints the log lines and engine
 * exceptions gathered since the last print, then a snapshot of the level. All numbers use the
 * invariant culture, so the output doesn't depend on the machine's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// Plays one campaign level: reads commands from standard input, one a line, runs the frames and prints after
// each what the screen would show.
//   tap X Y    a tap at screen point (X, Y) (a button there is clicked)
//   key K      a key press (a KeyCode name, e.g. F)
//   wait S     S seconds of frames
//   consume    the consumable button
// Blank lines and lines starting with # are skipped.
static class Program
{
    /// <summary>
    /// Print writes only here, to the real console, while Console.Out goes to log.
    /// </summary>
    static TextWriter output;
    /// <summary>
    /// Collects what the scripts write to the console; ShowLog empties it each time.
    /// </summary>
    static readonly StringWriter log = new StringWriter();
    /// <summary>
    /// The index of the first Engine.Exceptions entry not yet printed.
    /// </summary>
    static int exceptionsShown;

    public static int Main(string[] args)
    {
        output = Console.Out;
        // From here on, Console.WriteLine from the scripts lands in log instead of on screen.
        Console.SetOut(log);

        // Reset comes before Register, so the scenes are registered on a fresh engine.
        Engine.Reset();
        Level.Register();
        // These must be set before Level.Start: "Male" picks the "Player" object, and health 4 is
        // below its maximum of 6.
        PlayerPrefs.SetString("Gender", "Male");
        PlayerPrefs.SetInt("PlayerHealth", 4);
        PlayerPrefs.SetInt("PlayerAmmo", 5);
        PlayerPrefs.SetString("Equipped consumable", "Small tonic");
        Level.Start();
        // One frame runs before the first State, so the first snapshot shows the level after a
        // frame rather than straight after building.
        Engine.Frame();

        // 1.08 is 1080 units over 1000 pixels, and 180 is 540 pixels over 3 regions.
        Print("Screen {0} x {1}. Main view: x {2}, y {3} (one region; 1 pixel = 1.08 world units). Minimap: x {4}, y {5} (3 x 3 regions of 180 pixels).",
            Screen.width, Screen.height, Span(Level.MainView.xMin, Level.MainView.xMax), Span(Level.MainView.yMin, Level.MainView.yMax),
            Span(Level.MinimapView.xMin, Level.MinimapView.xMax), Span(Level.MinimapView.yMin, Level.MinimapView.yMax));
        Print("Commands: tap X Y | key K | wait S | consume");
        State();

        string line;
        // Input ends the loop, and Main returns 0 whatever happened.
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Print("");
            Print("> " + line);
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops runs of it,
            // so "tap  500   100" gives three words. The trimmed line is never empty here, so
            // words[0] exists.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // State still runs after an unknown command.
            if (!Run(words)) Print("? unknown command; use: tap X Y | key K | wait S | consume");
            State();
        }
        return 0;
    }

    static bool Run(string[] words)
    {
        float x, y, seconds;
        KeyCode key;
        // The command word is case-insensitive. Each case checks its word count and number format
        // and returns false to report misuse.
        switch (words[0].ToLowerInvariant())
        {
            case "tap":
                if (words.Length != 3 || !Number(words[1], out x) || !Number(words[2], out y)) return false;
                Tap(new Vector2(x, y));
                return true;
            case "key":
                // ignoreCase true lets "f" match F.
                if (words.Length != 2 || !Enum.TryParse(words[1], true, out key)) return false;
                Engine.Press(key);
                Engine.Frame();
                return true;
            case "wait":
                if (words.Length != 2 || !Number(words[1], out seconds)) return false;
                Engine.Run(seconds);
                return true;
            case "consume":
                if (words.Length != 1) return false;
                // GameObject.Find finds only active objects.
                GameObject button = GameObject.Find("Consumable button");
                if (button == null) Print("(no consumable button on the screen)");
                else Click(button.GetComponent<Button>());
                // A frame runs even when no button was found.
                Engine.Frame();
                return true;
        }
        return false;
    }

    // As the event system does: a button under the point is clicked, and the pointer is then over the UI.
    static void Tap(Vector2 point)
    {
        EventSystem events = EventSystem.current;
        // Among several active buttons under the point, the last one FindObjectsOfType returns is
        // clicked. ScreenRect only handles elements of a canvas at the screen's origin, such as
        // the main view's.
        Button button = Object.FindObjectsOfType<Button>().LastOrDefault(b => b.isActiveAndEnabled && ScreenRect(b.gameObject).Contains(point));
        if (events != null && button != null)
        {
            // The flag stays set through the frame, so scripts checking it see the tap as on the
            // UI; it is cleared afterwards.
            events.pointerOverGameObject = true;
            Click(button);
        }
        // The engine gets the tap even when a button took it.
        Engine.Tap(point);
        Engine.Frame();
        if (events != null) events.pointerOverGameObject = false;
    }

    static void Click(Button button)
    {
        // OnPointerClick is called directly, without a raycast, so anything over the button
        // doesn't block it.
        button.OnPointerClick(new PointerEventData(EventSystem.current));
    }

    // Where a UI element of the main view lies on the screen.
    static Rect ScreenRect(GameObject ui)
    {
        Vector2 centre = Vector2.zero;
        // Adds the local positions of the element and its ancestors up to, but not including, the
        // one with a Canvas. For Revive, (-150, -80) + (500, 500) = (350, 420); with a size of 200
        // x 80, the result covers x 250..450, y 380..460.
        for (Transform t = ui.transform; t != null && t.GetComponent<Canvas>() == null; t = t.parent) centre += (Vector2)t.localPosition;
        Vector2 size = ((RectTransform)ui.transform).sizeDelta;
        return new Rect(centre - size / 2, size);
    }

    static void State()
    {
        ShowLog();
        string scene = SceneManager.GetActiveScene().name;
        string level = PlayerPrefs.HasKey("Level") ? "   PlayerPrefs Level = " + PlayerPrefs.GetString("Level") : "";
        Print("time {0:0.00} s   scene {1}{2}", Time.time, scene, level);
        // Outside the level scene only the time and scene line is printed.
        if (scene != Level.Scene) return;

        Camera main = GameObject.Find("Main camera").GetComponent<Camera>();
        MinimapBehavior minimap = Object.FindObjectOfType<MinimapBehavior>();
        GameObject player = Globals.GetPlayerObject();
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        Player lamp = player.GetComponent<Player>();
        Print("camera on region {0}   player {1} at {2}{3}   health {4}/{5}   ammo {6}/{7}   resources {8}   consumable \"{9}\"",
            Region(minimap, main.transform.position), player.name, Point(player.transform.position), OnScreen(main, player.transform.position),
            health.GetHealth(), health.maxHealth, lamp.GetAmmo(), lamp.maxAmmo, PlayerPrefs.GetInt("Resources"),
            PlayerPrefs.GetString("Equipped consumable"));

        foreach (GameObject mob in GetAllMobs.Get())
        {
            MobHealth mobHealth = mob.GetComponent<MobHealth>();
            // A live mob shows nothing; a dead one shows "corpse" once expired and "dead" before
            // that.
            string status = !mobHealth.alive ? (mob.GetComponent<MobExpiration>().Expired() ? "   corpse" : "   dead") : "";
            Print("  mob {0} at {1}{2} in region {3}   health {4}/{5}{6}", mob.tag, Point(mob.transform.position), OnScreen(main, mob.transform.position),
                Region(minimap, mob.transform.position), mobHealth.GetHealth(), mobHealth.maxHealth, status);
        }

        // These are the tags Level's Drop gives.
        foreach (string tag in new[] { "Ammo", "Health", "Resource", "Boost", "FirestormConsumable", "StopwatchConsumable" })
            foreach (GameObject item in GameObject.FindGameObjectsWithTag(tag))
                Print("  pick-up {0} at {1}{2} in region {3}", tag, Point(item.transform.position), OnScreen(main, item.transform.position),
                    Region(minimap, item.transform.position));

        foreach (Projectile shot in Object.FindObjectsOfType<Projectile>())
            Print("  projectile at {0}{1}", Point(shot.transform.position), OnScreen(main, shot.transform.position));
        foreach (RejectionWave wave in Object.FindObjectsOfType<RejectionWave>())
            Print("  wave at {0}{1}", Point(wave.transform.position), OnScreen(main, wave.transform.position));

        PlayerPortal portal = Object.FindObjectOfType<PlayerPortal>();
        // The portal starts at (-1000, -1000), so it appears in the list only after it has been
        // moved onto the map.
        if (portal != null && minimap.InMap(portal.transform.position))
            Print("  portal at {0}{1} in region {2}{3}", Point(portal.transform.position), OnScreen(main, portal.transform.position),
                Region(minimap, portal.transform.position), portal.FinishedAppearing() ? "   open: tap it" : "   appearing");

        Transform canvas = main.transform.Find("Canvas");
        // Only direct children of the main view's canvas are looked at, and inactive ones are
        // skipped.
        foreach (Transform child in canvas)
        {
            if (!child.gameObject.activeInHierarchy) continue;
            Text text = child.GetComponentInChildren<Text>();
            if (child.name == "TapMessage(Clone)") Print("  message \"{0}\"", text.text);
            else if (child.GetComponent<FloatingText>() != null) Print("  floating text \"{0}\"", text.text);
            else if (child.GetComponent<Button>() == null && child.name != "Consumable button")
            {
                Print("  panel \"{0}\"", child.name);
                foreach (Button button in child.GetComponentsInChildren<Button>())
                    Print("    button \"{0}\" at screen {1}", button.name, Span(ScreenRect(button.gameObject)));
            }
        }
        Canvas fade = GameObject.Find("DeathFade").GetComponent<Canvas>();
        // DeathFade has no Image of its own, so this is the Black child's alpha shown as a
        // percentage.
        if (fade.enabled) Print("  fading to black: {0:0}%", fade.GetComponentInChildren<Image>().color.a * 100);
    }

    // The log lines (events the scripts record) and the exceptions they threw since the last command.
    static void ShowLog()
    {
        // The text is split on '\n' and each line's trailing '\r' is trimmed, so both line endings
        // work.
        string[] lines = log.ToString().Split('\n');
        log.GetStringBuilder().Clear();
        bool trace = false;
        foreach (string raw in lines)
        {
            string line = raw.TrimEnd('\r');
            if (line.Length == 0) continue;
            // An "Error: ...Exception" line starts a trace, and the following lines that begin
            // with three spaces are dropped. Exceptions are printed in short form from
            // Engine.Exceptions below.
            if (line.StartsWith("Error: ") && line.Contains("Exception")) { trace = true; continue; }
            if (trace && line.StartsWith("   ")) continue;
            trace = false;
            Print("  log: " + line);
        }
        for (; exceptionsShown < Engine.Exceptions.Count; exceptionsShown++)
        {
            Exception e = Engine.Exceptions[exceptionsShown];
            // Only the first line of the stack trace is kept, and nothing when there is no trace.
            string at = e.StackTrace == null ? "" : e.StackTrace.Split('\n')[0].Trim();
            Print("  error: {0}: {1} {2}", e.GetType().Name, e.Message, at);
        }
    }

    static string Region(MinimapBehavior minimap, Vector3 position)
    {
        Vector2 r = minimap.Region(position);
        return string.Format(CultureInfo.InvariantCulture, "({0},{1})", r.x, r.y);
    }

    static string Point(Vector3 p)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0})", p.x, p.y);
    }

    // Where a world point is on the screen, when the main view shows it.
    static string OnScreen(Camera main, Vector3 world)
    {
        // The player at (1800, 1800) with the camera on (1620, 1620) maps to screen (667, 667).
        // Points outside the 1000-pixel view print nothing.
        Vector3 s = main.WorldToScreenPoint(world);
        return main.pixelRect.Contains(s) ? " (screen " + Point(s) + ")" : "";
    }

    static string Span(float from, float to)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:0}..{1:0}", from, to);
    }

    static string Span(Rect r)
    {
        return string.Format(CultureInfo.InvariantCulture, "x {0:0}..{1:0}, y {2:0}..{3:0}", r.xMin, r.xMax, r.yMin, r.yMax);
    }

    static bool Number(string word, out float value)
    {
        // The invariant culture makes "0.5" parse with a decimal point on every machine.
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    static void Print(string format, params object[] args)
    {
        // Without args, the text is written as is, so braces in an echoed command line are not
        // read as format items.
        output.WriteLine(args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
    }
}
