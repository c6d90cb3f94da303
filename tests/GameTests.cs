/*
 * Drives the game headlessly through Program.Start and Program.Step and checks its scenes, objects
 * and saved account data. Each test gets its own temporary JSON file, named in PLAYFAB_DATA, which
 * tests seed before start and read back as Saved. Console output is captured so that sounds,
 * camera shakes and sent statistics can be counted. The helpers find active objects by exact name.
 * Menu, Level and Die build up the shared starting states that most tests begin from.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh file name that no other
    /// test has written.
    /// </summary>
    readonly string data = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    readonly StringWriter log = new();
    /// <summary>
    /// These are static and are refilled by every call to Level, so a test sees the prefabs of its
    /// own level.
    /// </summary>
    static GameObject[] enemies, powerups;

    public GameTests()
    {
        Environment.SetEnvironmentVariable("PLAYFAB_DATA", data);
        Environment.SetEnvironmentVariable("DEVICE_ID", "tester");
        Console.SetOut(log);
        // A fixed seed makes spawner and pillar randomness repeat from run to run, which keeps the
        // InRange bounds stable.
        Random.InitState(7);
    }

    string Saved => File.ReadAllText(data);
    /// <summary>
    /// Each step string is handed to Program.Step in the order given, e.g. "wait 3", "click Play",
    /// "type abc" or a key name with a count.
    /// </summary>
    static void Run(params string[] steps) => Array.ForEach(steps, Program.Step);
    /// <summary>
    /// FindObjectsOfType returns only active objects, so anything deactivated or destroyed drops
    /// out of these lookups.
    /// </summary>
    static GameObject[] All(string name) => Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToArray();
    static GameObject Find(string name) => All(name).FirstOrDefault();
    static T Get<T>(string name) => Find(name).GetComponent<T>();
    static string Text(string name) => Get<TMP_Text>(name).text;
    static string[] Texts(string name) => Find(name).GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToArray();
    static Vector3 Where(string name) => Find(name).transform.position;
    static GameObject Put(GameObject prefab, float x, float y) => Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity);

    static void Menu()
    {
        Program.Start();
        Run("wait 3");
    }

    /// <summary>
    /// With calm set, both spawners are switched off so that only objects a test places itself are
    /// in the level.
    /// </summary>
    static void Level(bool calm = true)
    {
        Menu();
        Run("click Play", "wait 1");
        // The prefab arrays are read before the spawners are deactivated, because a deactivated
        // spawner can no longer be found by name.
        enemies = Get<EnemySpawnerScript>("EnemySpawner").enemies;
        powerups = Get<PowerupSpawnerScript>("PowerupSpawner").powerups;
        Find("EnemySpawner").SetActive(!calm);
        Find("PowerupSpawner").SetActive(!calm);
        Run("wait 1");
    }

    /// <summary>
    /// The 80 waits let the death sequence finish, which includes saving the score (compare the 10
    /// and 50 waits in PlayerDiesOnce...).
    /// </summary>
    static void Die(int score)
    {
        Get<ManagerScript>("Manager").AddScore(score);
        Get<PlayerDeathScript>("Player").PlayerDeath();
        Run("wait 80");
    }

    [Fact]
    public void LoginCreatesTheAccountAndAsksOnlyANewPlayerForAName()
    {
        Menu();
        Assert.Null(Find("Loading"));
        Assert.NotNull(Find("NameWindow"));
        Run("type Alice", "click Submit", "wait 2");
        Menu();
        Assert.Null(Find("NameWindow"));
        // A new account is stored under the DEVICE_ID value "tester".
        Assert.Contains("\"tester\":{\"Id\"", Saved);
    }

    [Fact]
    public void FailedLoginShowsTheErrorPanel()
    {
        // The folder does not exist, so the data file can be neither read nor written.
        Environment.SetEnvironmentVariable("PLAYFAB_DATA", "/no/such/folder/playfab.json");
        Menu();
        Assert.NotNull(Find("LoginError"));
        Assert.Null(Find("Loading"));
        Assert.Null(Find("NameWindow"));
    }

    [Theory]
    [InlineData("{\"TitleData\":{\"Version\":\"0.9\"}}", true)]
    [InlineData("{\"TitleData\":{\"Version\":\"1.0\"}}", false)]
    [InlineData("{}", false)]
    public void VersionCheckShowsTheErrorPanelOnlyForAnotherVersion(string title, bool error)
    {
        File.WriteAllText(data, title);
        Menu();
        Assert.Equal(error, Find("VersionError") != null);
    }

    [Fact]
    public void NameRuleAllowsThreeToNineteenLetters()
    {
        Menu();
        // Lengths 2, 20 and 19 check both bounds, and an empty NameError text means the name is
        // accepted.
        foreach (var (name, error) in new[] { ("ab", "Too short!"), (new string('x', 20), "Too long!"), (new string('x', 19), "") })
        {
            Run("type " + name);
            Assert.Equal(error, Text("NameError"));
        }
        Run("type ab", "click Submit", "wait 2");
        Assert.NotNull(Find("NameWindow"));
        Run("type abc", "click Submit", "wait 2");
        Assert.Null(Find("NameWindow"));
        Assert.Contains("\"Name\":\"abc\"", Saved);
    }

    [Fact]
    public void PlayLoadsLevel1KeepingPlayfabManagerAndQuitEnds()
    {
        Menu();
        var playfab = PlayfabManager.instance;
        Run("click Play", "wait 2");
        Assert.NotNull(Find("Player"));
        Assert.Null(Find("Play"));
        // The same instance after the scene change shows that the manager outlives the Play load.
        Assert.Same(playfab, Get<PlayfabManager>("PlayfabManager"));
        Menu();
        Run("click Quit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void MovementRunsAtRunSpeedAndStopsWhenDead()
    {
        Level();
        Run("D 11");
        Assert.Equal(1, Where("Player").x, 3);
        // Holding two directions still gives speed 5, so diagonal input does not exceed run speed.
        Run("W LeftArrow 11");
        Assert.Equal(5, Get<Rigidbody2D>("Player").velocity.magnitude, 3);
        Run("wait 2");
        Die(0);
        var dead = Where("Player");
        // After death, 20 steps of D leave the position unchanged.
        Run("D 20");
        Assert.Equal(dead, Where("Player"));
    }

    [Fact]
    public void ShootingFiresAnArrowWithASoundUntilDeadOrOutOfArrows()
    {
        Level();
        Run("Space", "Mouse0", "Space 30");
        // Three presses fire three arrows, so the count falls from 40 to 37. The "Space 30" step
        // adds no extra shot.
        Assert.Equal("37", Text("ArrowText"));
        Assert.Equal(3, All("Arrow(Clone)").Length);
        Assert.Equal(3, log.ToString().Split("Sound: arrow shot").Length - 1);
        Assert.Empty(All("SoundSpawner(Clone)"));
        // new string[40] only sets how many presses run. Just 37 arrows remain, so the last three
        // presses fire nothing and the total stays at 40.
        Array.ForEach(new string[40], _ => Run("Space"));
        Assert.Equal("0", Text("ArrowText"));
        Assert.Equal(40, All("Arrow(Clone)").Length);
        // After death the 10 extra arrows stay unspent, which shows that shooting stops.
        Find("Player").GetComponentInChildren<PlayerShooting>().arrows += 10;
        Die(0);
        Run("Space");
        Assert.Equal("10", Text("ArrowText"));
    }

    [Fact]
    public void ArrowsFlyUpHurtEnemiesWipeBloodAndVanish()
    {
        Level();
        var enemy = Put(enemies[2], 0, 4).GetComponent<enemyDeathScript>();
        var blood = Put(enemy.blood, 0, 8);
        // The huge mass stops the arrow from knocking the blood aside, so the test checks that it
        // is removed, not pushed.
        blood.GetComponent<Rigidbody2D>().mass = 1e6f;
        Run("Space", "wait 40");
        // This enemy takes three hits (see the brute test), so one arrow leaves it at 2.
        Assert.Equal(2, enemy.hp);
        // Unity overloads == so that a destroyed object compares equal to null.
        Assert.True(blood == null);
        Assert.Equal(0, Where("Arrow(Clone)").x, 3);
        Assert.True(Where("Arrow(Clone)").y > 9);
        Run("wait 220");
        Assert.Null(Find("Arrow(Clone)"));
    }

    [Fact]
    public void ArrowBoxGivesTenArrowsAndWipesBlood()
    {
        Level();
        Put(powerups[0], 0, 0);
        Put(powerups[0], 5, 5);
        var blood = Put(enemies[0].GetComponent<enemyDeathScript>().blood, 5, 5);
        Run("wait 2");
        // Only the box at the player's origin is picked up: 40 + 10 = 50. The box at 5,5 stays,
        // while the blood on it is still wiped.
        Assert.Equal("50", Text("ArrowText"));
        Assert.Single(All("ArrowBox(Clone)"));
        Assert.True(blood == null);
    }

    [Fact]
    public void EnemySpawnerSpawnsOneASecondWeighted322()
    {
        Level(false);
        Run("wait 140");
        // Three enemies are expected within 140 waits.
        Assert.Equal(3, Object.FindObjectsOfType<enemyDeathScript>().Length);
        // 700 direct spawns at 3:2:2 expect about 300, 200 and 200, with room either side for
        // randomness.
        Array.ForEach(new string[700], _ => Get<EnemySpawnerScript>("EnemySpawner").Spawn());
        Assert.InRange(All("Chaser(Clone)").Length, 260, 340);
        Assert.InRange(All("Pusher(Clone)").Length, 165, 235);
        Assert.InRange(All("Brute(Clone)").Length, 165, 235);
    }

    [Fact]
    public void PowerupSpawnerDropsBoxesSevenTimesInTenOnWholePositions()
    {
        Menu();
        Run("click Play", "wait 1");
        Find("EnemySpawner").SetActive(false);
        var spawner = Get<PowerupSpawnerScript>("PowerupSpawner");
        // A short interval gives enough attempts that a seven-in-ten drop rate lands near 70
        // boxes, within 56 to 84.
        spawner.timePerPowerup = 0.1f;
        Run("wait 500");
        Assert.InRange(All("ArrowBox(Clone)").Length, 56, 84);
        Array.ForEach(new string[1000], _ => spawner.Spawn());
        var boxes = All("ArrowBox(Clone)").Select(g => g.transform.position);
        // Every coordinate must be a whole number from -19 up to but not including 19.
        Assert.All(boxes.SelectMany(p => new[] { p.x, p.y }), c => Assert.True(c == MathF.Floor(c) && c >= -19 && c < 19));
    }

    [Fact]
    public void PillarSpawnersPlaceAPillarHalfTheTime()
    {
        Level();
        // Each new spot reuses the level spawner's pillar prefab. About half of roughly 200
        // spawners should place one.
        Array.ForEach(new string[200], _ => new GameObject("Spot").AddComponent<PillarSpawner>().pillar = Get<PillarSpawner>("PillarSpawner").pillar);
        Run("wait 1");
        Assert.InRange(All("Pillar(Clone)").Length, 80, 124);
        // A pillar is placed exactly at its spawner's position.
        Assert.All(All("Pillar(Clone)"), p => Assert.Equal(p.transform.parent.position, p.transform.position));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void ChasersAreHarmlessForTwoSecondsThenHuntAndKill(int kind)
    {
        Level();
        var chaser = Put(enemies[kind], 0, 0);
        Run("wait 50");
        Assert.Null(Find("DeadMenu"));
        // A half-transparent sprite marks the harmless phase. Full alpha after 101 waits shows
        // that it has ended.
        Assert.Equal(0.5f, chaser.GetComponentInChildren<SpriteRenderer>().color.a);
        Run("wait 51");
        Assert.Equal(1f, chaser.GetComponentInChildren<SpriteRenderer>().color.a);
        chaser.transform.position = new Vector3(4, 0, 0);
        Run("wait 150");
        Assert.NotNull(Find("DeadMenu"));
    }

    [Fact]
    public void EnemyDiesAtZeroHpScoringShakingAndSprayingBlood()
    {
        Level();
        var brute = Put(enemies[2], 3, 3).GetComponent<enemyDeathScript>();
        brute.TakeDamage();
        brute.TakeDamage();
        Run("wait 1");
        // Two hits are not enough, so the brute still exists.
        Assert.True(brute != null);
        brute.TakeDamage();
        Run("wait 11");
        Assert.True(brute == null);
        // This is the score for the brute, and 30 blood drops are sprayed.
        Assert.Equal("3", Text("ScoreText"));
        Assert.Contains("Camera shook", log.ToString());
        Assert.Equal(30, All("Blood(Clone)").Length);
        // The average distance from the death point shows that the blood has spread rather than
        // staying in one spot.
        Assert.True(All("Blood(Clone)").Average(b => Vector2.Distance(b.transform.position, new Vector2(3, 3))) > 0.1f);
        Run("wait 250");
        Assert.Null(Find("Blood(Clone)"));
    }

    [Fact]
    public void ScoreShowsWithoutItsSeed()
    {
        Level();
        Assert.Equal("0", Text("ScoreText"));
        Get<ManagerScript>("Manager").AddScore(4);
        Get<ManagerScript>("Manager").AddScore(3);
        // The two scores add up: 4 + 3 = 7.
        Assert.Equal("7", Text("ScoreText"));
    }

    [Fact]
    public void CameraFollowsThePlayerSmoothlyAtItsOffset()
    {
        Level();
        Run("D 51");
        // The camera is still trailing the player while it moves. After 100 waits it has caught
        // up, keeping z at -10.
        Assert.InRange(Where("Main Camera").x, 3, 4.9f);
        Run("wait 100");
        Assert.Equal(Where("Player").x, Where("Main Camera").x, 2);
        Assert.Equal(-10, Where("Main Camera").z, 2);
    }

    [Fact]
    public void PlayerDiesOnceFadingInDeathAndSendingTheScore()
    {
        Level();
        Get<ManagerScript>("Manager").AddScore(12);
        Get<PlayerDeathScript>("Player").PlayerDeath();
        // The second call must change nothing; the Split count of 2 below means "Statistics sent"
        // was logged once.
        Get<PlayerDeathScript>("Player").PlayerDeath();
        Run("wait 10");
        Assert.Null(Find("pp"));
        Assert.NotNull(Find("DeadMenu"));
        Assert.Equal(0.2f, Get<PostProcessVolume>("deathpp").weight, 3);
        // The death post-process is still fading in at weight 0.2, and the score is not saved
        // until more waits have passed.
        Assert.DoesNotContain("\"Scores\"", Saved);
        Run("wait 50");
        Assert.Contains("\"Scores\":12", Saved);
        Assert.Equal(2, log.ToString().Split("Statistics sent").Length);
    }

    [Fact]
    public void LeaderboardShowsNineRowsAndThePlayersOwn()
    {
        // Eleven accounts d1 to d11 with scores 10 to 110 and levels 1 to 11. Each ends with a
        // comma so that the tester entry can follow.
        var others = string.Concat(Enumerable.Range(1, 11).Select(i => $"\"d{i}\":{{\"Id\":\"P{i}\",\"Name\":\"N{i}\",\"Stats\":{{\"Scores\":{i * 10},\"Levels\":{i}}}}},"));
        File.WriteAllText(data, $"{{\"Accounts\":{{{others}\"tester\":{{\"Id\":\"Me\",\"Name\":\"Me\"}}}}}}");
        Level();
        Die(55);
        Assert.Equal(9, All("LBSlot(Clone)").Length);
        Assert.Equal(new[] { "1", "N11", "11", "110" }, Texts("LBSlot(Clone)"));
        // Six accounts score above 55 (60 to 110), so the player ranks 7th. Row fields are rank,
        // name, levels and score.
        Assert.Equal(new[] { "7", "Me", "0", "55" }, Texts("PlayerBox"));
    }

    [Fact]
    public void ScoreAddsExperienceAndLevelsUp()
    {
        Menu();
        var others = string.Concat(Enumerable.Range(1, 100).Select(i => $"\"d{i}\":{{\"Id\":\"P{i}\",\"Stats\":{{\"Scores\":99,\"Levels\":9,\"Experience\":99}}}},"));
        // Menu has already created the tester account with empty Stats. This seeds it with 25 XP
        // at level 2 and puts 100 other accounts before it.
        File.WriteAllText(data, Saved.Replace("\"Stats\":{}", "\"Stats\":{\"Experience\":25,\"Levels\":2}").Replace("{\"tester", "{" + others + "\"tester"));
        Level();
        Die(30);
        // 25 + 30 = 55 XP becomes 15 XP at level 3.
        Assert.Contains("\"Experience\":15,\"Levels\":3", Saved);
        Assert.Equal(new[] { "XP", "15", "Next level", "90", "Level", "3" }, Texts("XPPanel"));
    }

    [Fact]
    public void RestartRebuildsLevel1AndMenuQuits()
    {
        Level();
        Run("Space");
        Die(5);
        Run("click Restart", "wait 60");
        Assert.Equal("0", Text("ScoreText"));
        // The shot before death is refilled, and the score is back to 0.
        Assert.Equal("40", Text("ArrowText"));
        Assert.Null(Find("DeadMenu"));
        // The rebuilt Manager refers to the surviving PlayfabManager instance.
        Assert.Same(PlayfabManager.instance, Get<ManagerScript>("Manager").playfab);
        Get<PlayerDeathScript>("Player").PlayerDeath();
        Run("wait 80", "click Menu");
        Assert.True(Engine.quit);
        // Only the tester's account is on the leaderboard, so a single row is shown.
        Assert.Single(All("LBSlot(Clone)"));
    }
}
