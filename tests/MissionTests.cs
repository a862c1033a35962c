using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The mission scene "Mission1": the enemy counter, the timer, and the finish
/// through the SpecialTrigger at the end of the level.</summary>
public class MissionTests : GameTest
{
    /// <summary>The menu writes the default settings (and seeds the scores); then the mission
    /// loads, with the saved progress and score given.</summary>
    static BodyScript Mission(int progress = 0, int score = 0)
    {
        Run("load LevelSelect");
        Step(2);
        PlayerPrefs.SetInt("progress", progress);
        PlayerPrefs.SetInt("Mission1score", score);
        Run("load Mission1");
        Step(30);
        return PlayerScript.player.bodyScript;
    }

    static string Text(string name) { return Find<TextMeshProUGUI>(name).text; }

    /// <summary>Walks the player into the end zone, as reaching the end of the level does.</summary>
    static void ReachTheEnd(BodyScript body)
    {
        body.transform.position = new Vector2(58.5f, 0.8f);
        Run("hold D");
        Step(15);
        Run("release D");
        Step(2);
    }

    [Fact]
    public void FinishingThroughTheTriggerRanksSavesAndTours()
    {
        BodyScript body = Mission();
        Assert.Equal("Enemies: 3/3", Text("EnemiesText"));

        // The first enemy, shot at close range.
        body.transform.position = new Vector2(16, 0.8f);
        BodyScript enemy = null;
        foreach (BodyScript b in Object.FindObjectsOfType<BodyScript>())
            if (!b.isPlayer && b.speciesName == "Human" && b.transform.position.x < 25) enemy = b;
        for (int shot = 0; shot < 12 && enemy.isAlive; shot++)
        {
            for (int i = 0; i < 12; i++)
            {
                Host.MouseWorld(enemy.headTransform.position);
                Step();
            }
            Host.MouseWorld(enemy.headTransform.position);
            Run("press Mouse0");
        }
        Assert.False(enemy.isAlive);
        Step();
        Assert.Equal("Enemies: 2/3", Text("EnemiesText"));

        ReachTheEnd(body);
        MissionManager mm = MissionManager.main;
        Assert.True(mm.finished);
        Assert.True(Find<Transform>("FinishScreen").gameObject.activeSelf);
        Assert.False(Find<Canvas>("PlayerCanvas").gameObject.activeSelf);
        Assert.Equal("1/3 kills", Text("FinalKillsText"));
        Assert.Equal("D", Text("FinalRankText"));
        Assert.Equal(1, PlayerPrefs.GetInt("progress"));
        Assert.Equal(1, PlayerPrefs.GetInt("Mission1score"));
        Assert.Equal(1, PlayerPrefs.GetInt("levelPref"));
        Assert.True(NewMusicManager.main.finishedMission);
        Assert.Equal("FinishLow", MusicManager.main.curPlaying.trackName);

        // The camera tour: the camera leaves the player for the tour's first point.
        Step(30);
        Vector2 first = Find<Transform>("CamPoint").position;
        Assert.Equal(first, (Vector2)Camera.main.transform.position);

        Run("press Return");
        Step(80);
        Assert.Equal("LevelSelect", Host.ActiveScene);
    }

    [Fact]
    public void CounterTimerAndTheBestResultKept()
    {
        BodyScript body = Mission(4, 3);
        Assert.Equal(0, PlayerPrefs.GetInt("levelPref"));

        // Kills counted from EnemyKilled, whatever killed the enemy.
        foreach (BodyScript b in Object.FindObjectsOfType<BodyScript>())
        {
            if (!b.isPlayer)
            {
                b.health = -10;
                b.Damaged();
            }
        }
        Step();
        Assert.Equal("Enemies: 0/3", Text("EnemiesText"));

        // The timer runs in seconds, and Backslash hides and shows it.
        Step(50);
        Assert.Equal("2s", Text("TimerText"));
        Run("press Backslash");
        Assert.False(Find<TextMeshProUGUI>("TimerText").gameObject.activeSelf);
        Run("press Backslash");
        Assert.True(Find<TextMeshProUGUI>("TimerText").gameObject.activeSelf);

        // Another id sent to the Activateable objects leaves the mission running.
        Find<SpecialTrigger>("FinishTrigger").Activate(7);
        Assert.False(MissionManager.main.finished);

        // Finishing again with a worse rank keeps the saved progress and score.
        ReachTheEnd(body);
        Assert.True(MissionManager.main.finished);
        Assert.Equal("3/3 kills", Text("FinalKillsText"));
        Assert.Equal(4, PlayerPrefs.GetInt("progress"));
        Assert.Equal(3, PlayerPrefs.GetInt("Mission1score"));
        Assert.Equal("D", Text("FinalRankText"));
        // The player cannot be hurt on the finish screen.
        Assert.Equal(99999, body.health);
    }
}
