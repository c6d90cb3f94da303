// The start: does the host's part. It builds the MainMenu and Level1 scenes from the game's scripts,
// as the Unity scenes hold them, and plays them from an input script read on standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using CameraShake;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Maps a button's name to its object and click action. After a scene change the old entries
    /// stay, but their objects were destroyed with the scene and compare equal to null, so Click
    /// reports them as not on screen.
    /// </summary>
    static readonly Dictionary<string, (GameObject button, Action click)> buttons = new();

    /// <summary>
    /// Runs commands until a script quits the game or the input ends, then prints the last screen
    /// once more.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            Step(line.Trim());
        }
        Show();
    }

    public static void Start()
    {
        Engine.Reset();
        Engine.Builders["MainMenu"] = MainMenu;
        Engine.Builders["Level1"] = Level1;
        SceneManager.LoadScene("MainMenu");
        // No scripts exist yet in this frame. LoadScene only records the name, and the menu is
        // built at the frame's end, so its scripts first wake in the first frame a command plays.
        Engine.Frame();
    }

    public static void Step(string line)
    {
        // A blank line does nothing. wait N plays N frames with no keys, type sets the player
        // name, click presses a button and show prints the screen. Anything else is a list of key
        // names with an optional frame count.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Everything after the first space, inner spaces kept, so type a b sets the name a b.
        var rest = line.Contains(' ') ? line[(line.IndexOf(' ') + 1)..] : "";
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "wait":
                // int.Parse throws on a missing or non-numeric count, and nothing here catches it,
                // so the run ends.
                Frames(new KeyCode[0], int.Parse(rest));
                break;
            case "type":
                // The text goes straight into the name field and SetNameChange is called, with no
                // check that the name window is showing.
                PlayfabManager.instance.nameInput.text = rest;
                PlayfabManager.instance.SetNameChange();
                break;
            case "click":
                Click(rest);
                break;
            case "show":
                Show();
                break;
            default:
                // A trailing number is the frame count. D W 30 holds D and W for 30 frames, Space
                // alone presses Space for one frame, and a bare 30 plays 30 empty frames, as wait
                // does. An unknown or lower-case key name makes Enum.Parse throw.
                var counted = int.TryParse(words[^1], out var n);
                Frames(words.SkipLast(counted ? 1 : 0).Select(Enum.Parse<KeyCode>).ToArray(), counted ? n : 1);
                break;
        }
    }

    static void Frames(KeyCode[] keys, int n)
    {
        // Keys count as pressed only in the first frame, so GetKeyDown fires once while GetAxisRaw
        // sees them held for all n frames. A quit ends the loop early.
        for (int i = 0; i < n && !Engine.quit; i++)
        {
            Input.Hold(keys, i == 0);
            Engine.Frame();
        }
        Input.Hold(new KeyCode[0], false);
    }

    static void Click(string name)
    {
        if (buttons.TryGetValue(name, out var b) && b.button != null && b.button.activeInHierarchy)
        {
            Console.WriteLine("Clicked " + name);
            b.click();
        }
        else
        {
            Console.WriteLine(name + " is not on screen");
        }
    }

    static void Show()
    {
        // Only active objects are listed, grouped by name with a count where there are copies.
        // Positions are added only where the first of a name has a circle collider and there are
        // at most five, so three arrows print as Arrow(Clone) x3 at (0.0, 1.2) (0.3, 4.0) (1.1,
        // 2.5).
        var names = Object.FindObjectsOfType<GameObject>().GroupBy(g => g.name).Select(g => g.Key + (g.Count() > 1 ? $" x{g.Count()}" : "")
            + (g.Count() <= 5 && g.First().GetComponent<CircleCollider2D>() != null ? " at " + string.Join(" ", g.Select(Where)) : ""));
        Console.WriteLine($"== Screen at {Time.time:0.00} s: {string.Join(", ", names)}");
        foreach (var t in Object.FindObjectsOfType<TMP_Text>())
        {
            Console.WriteLine($"   {t.gameObject.name}: {t.text}");
        }
    }

    static string Where(GameObject g) => $"({g.transform.position.x:0.0}, {g.transform.position.y:0.0})";

    /// <summary>
    /// The parent is set first, so x and y are offsets from it; a null parent gives a root object.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, string tag = "Untagged", bool active = true, float x = 0, float y = 0)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent?.transform;
        go.transform.localPosition = new Vector3(x, y, 0);
        go.SetActive(active);
        return go;
    }

    static TMP_Text Text(string name, GameObject parent, string text = "", bool active = true)
    {
        var t = Make(name, parent, active: active).AddComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// A row is an object with four text children, named after the row followed by Rank, Name,
    /// Level and Score.
    /// </summary>
    static GameObject Row(string name, GameObject parent, string tag)
    {
        var row = Make(name, parent, tag);
        Array.ForEach(new[] { "Rank", "Name", "Level", "Score" }, c => Text($"{name} {c}", row));
        return row;
    }

    /// <summary>
    /// A button is a plain object plus the action Click runs; a later button of the same name
    /// replaces the entry.
    /// </summary>
    static void Button(string name, GameObject parent, Action click) => buttons[name] = (Make(name, parent), click);

    static GameObject Body(GameObject go, float radius, float mass = 1, float drag = 0)
    {
        go.AddComponent<CircleCollider2D>().radius = radius;
        var body = go.AddComponent<Rigidbody2D>();
        (body.mass, body.drag) = (mass, drag);
        return go;
    }

    static void MainMenu()
    {
        var canvas = Make("Canvas");
        var playfab = Make("PlayfabManager", tag: "PlayfabManager").AddComponent<PlayfabManager>();
        // The slot row is built and then taken out of the scene, so it is only ever copied.
        playfab.LBSlot = Engine.Prefab(Row("LBSlot", null, "Untagged"));
        playfab.mmLoading = Text("Loading", canvas, "Logging in...").gameObject;
        // These texts and the name window start inactive, so show does not list them and Submit is
        // not clickable until a script turns them on.
        playfab.mmError = Text("LoginError", canvas, "Could not log in", false).gameObject;
        playfab.mmVersionError = Text("VersionError", canvas, "Please update the game", false).gameObject;
        playfab.NameWindow = Make("NameWindow", canvas, active: false);
        playfab.nameInput = Make("NameInput", playfab.NameWindow).AddComponent<TMP_InputField>();
        playfab.errortext = Text("NameError", playfab.NameWindow);
        Button("Submit", playfab.NameWindow, playfab.SubmitName);
        Make("GameVersion", tag: "GameVersion").AddComponent<GameVersion>().gameVersion = "1.0";
        var menu = Make("MainMenuManager").AddComponent<MainMenuManager>();
        Button("Play", canvas, menu.playGame);
        Button("Quit", canvas, menu.QuitGame);
    }

    static void Level1()
    {
        var manager = Make("Manager", tag: "Manager").AddComponent<ManagerScript>();
        manager.scoreText = Text("ScoreText", null, "0");
        var player = Body(Make("Player", tag: "Player"), 0.5f);
        player.AddComponent<playerMovement>().runSpeed = 5;
        var shooting = Make("Bow", player).AddComponent<PlayerShooting>();
        shooting.shootpoint = Make("ShootPoint", shooting.gameObject, y: 0.6f);
        // The arrow, sound, blood, enemy, box and pillar objects are prefabs: out of the scene and
        // not run, so only their copies act.
        shooting.arrow = Engine.Prefab(Body(Make("Arrow"), 0.2f, 10));
        shooting.arrow.AddComponent<ArrowScript>();
        shooting.soundSpawner = Engine.Prefab(Make("SoundSpawner"));
        shooting.soundSpawner.AddComponent<AudioSource>();
        // The clip's 0.5 s length is how long a spawned sound object lives, since PlaySound
        // destroys the object after its clip.
        shooting.soundSpawner.AddComponent<SoundPlayerScript>().sounds = new[] { new AudioClip { name = "arrow shot", length = 0.5f } };
        shooting.arrowT = Text("ArrowText", null);
        var camera = Make("Main Camera", tag: "MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShaker>();
        var follow = camera.AddComponent<CameraFollow>();
        (follow.player, follow.offset, follow.smoothing) = (player.transform, new Vector3(0, 0, -10), 0.1f);
        var blood = Engine.Prefab(Body(Make("Blood", tag: "Blood"), 0.1f, 1, 3));
        blood.AddComponent<bloodScript>();
        // The spawner sits at (0, 10). The three enemy prefabs differ in hit points, speed and
        // points at death, which go to their scripts as they stand.
        Make("EnemySpawner", y: 10).AddComponent<EnemySpawnerScript>().enemies = new[]
        {
            Enemy("Chaser", true, 1, 2, 1, blood), Enemy("Pusher", false, 1, 300, 1, blood), Enemy("Brute", true, 3, 1, 3, blood)
        };
        var box = Make("ArrowBox", tag: "ArrowBox");
        box.AddComponent<CircleCollider2D>();
        Make("PowerupSpawner").AddComponent<PowerupSpawnerScript>().powerups = new[] { Engine.Prefab(box) };
        var pillar = Engine.Prefab(Make("Pillar"));
        pillar.AddComponent<CircleCollider2D>();
        foreach (var (x, y) in new[] { (-8, -8), (-8, 8), (8, -8), (8, 8) })
        {
            Make("PillarSpawner", x: x, y: y).AddComponent<PillarSpawner>().pillar = pillar;
        }
        var death = player.AddComponent<PlayerDeathScript>();
        death.manager = manager.gameObject;
        death.pp = Make("pp");
        death.pp.AddComponent<PostProcessVolume>().weight = 1;
        death.deathpp = Make("deathpp");
        death.deathpp.AddComponent<PostProcessVolume>();
        // The death menu starts inactive, so Restart and Menu report not on screen until a script
        // turns it on.
        death.deadMenu = Make("DeadMenu", active: false);
        Make("Leaderboard", death.deadMenu, "Leaderboard");
        Row("PlayerBox", death.deadMenu, "PlayerBox");
        var xp = Make("XPPanel", death.deadMenu, "XPPanel");
        foreach (var label in new[] { "XP", "Next level", "Level" })
        {
            Text(label + " label", xp, label);
            Text(label, xp);
        }
        Button("Restart", death.deadMenu, manager.Restart);
        Button("Menu", death.deadMenu, manager.Menu);
    }

    /// <summary>
    /// Builds an enemy prefab. dynamic lets one code path set the same-named fields on either
    /// script type, resolved at run time. Only the seeking kind gets a Seeker and a waypoint
    /// distance.
    /// </summary>
    static GameObject Enemy(string name, bool seeks, int hp, float speed, int points, GameObject blood)
    {
        var enemy = Body(Make(name, tag: "Enemy"), 0.5f, 1, 1);
        var death = enemy.AddComponent<enemyDeathScript>();
        (death.blood, death.hp, death.pointsAtDeath) = (blood, hp, points);
        dynamic chaser = seeks ? enemy.AddComponent<ChaserEnemyScript>() : enemy.AddComponent<ChaserEnemyScriptAlt>();
        if (seeks)
        {
            enemy.AddComponent<Seeker>();
            chaser.nextWaypointDistance = 0.5f;
        }
        chaser.speed = speed;
        chaser.sr1 = Make("Body", enemy).AddComponent<SpriteRenderer>();
        chaser.sr2 = Make("Eyes", enemy).AddComponent<SpriteRenderer>();
        return Engine.Prefab(enemy);
    }
}
