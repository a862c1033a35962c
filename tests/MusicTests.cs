using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The simple music (MusicManager) and the layered one (NewMusicManager) in
/// "Mission1". (The level editor's music is in EditorTests.)</summary>
public class MusicTests : GameTest
{
    static void Mission(bool simpleMusic = true)
    {
        Run("load LevelSelect");
        Step(2);
        if (!simpleMusic)
        {
            Run("set SimpleMusicToggle off");
            Run("set MusicVolSlider 0.3");
        }
        Run("load Mission1");
        Step(3);
    }

    static BodyScript Player { get { return PlayerScript.player.bodyScript; } }

    /// <summary>An enemy as it is once it has seen the player.</summary>
    static AIScript Spot()
    {
        AIScript ai = UnityEngine.Object.FindObjectsOfType<AIScript>().First(a => a.body.speciesName == "Human");
        ai.targetBody = Player;
        ai.alerted = true;
        ai.susness = 1;
        ai.timeSinceLastSeen = 0;
        return ai;
    }

    [Fact]
    public void SimpleMusicFollowsTheFightThePlayersStateAndTheFinish()
    {
        Mission();
        MusicManager mm = MusicManager.main;
        Assert.Equal("Ambient", mm.curPlaying.trackName);
        Assert.True(mm.source.isPlaying && !mm.source.mute);
        Assert.False(NewMusicManager.main.enabled);
        Step(55);
        Assert.Equal(0.7f, mm.source.volume, 3);   // the menu's default musicVol

        // A fight holds intensity at 6: the ambient track jumps to its third section.
        Spot();
        Step(2);
        Assert.True(mm.intensity >= 5.9f);
        Assert.Equal("Ambient", mm.curPlaying.trackName);
        Assert.InRange(mm.source.time, 80f, 80.1f);

        Player.health = Player.dyingStateTreshold - 5;
        Step();
        Assert.Equal("Dying", mm.curPlaying.trackName);

        // Reaching the end zone finishes the mission: no kills, rank D, the low finish clip, and
        // nothing changes it after that.
        Player.transform.position = new Vector2(60, 0.8f);
        Step(2);
        Assert.True(MissionManager.main.finished);
        Assert.Equal("FinishLow", mm.curPlaying.trackName);
        Assert.False(mm.canchange);
        Player.Death();
        Step(2);
        Assert.Equal("FinishLow", mm.curPlaying.trackName);
    }

    [Fact]
    public void TheDeadClipWinsOverDyingAndFightClipsPlayOnlyOutsideSimpleMode()
    {
        Mission();
        MusicManager mm = MusicManager.main;
        mm.cantChangeToIntense = true;
        mm.intensity = 7;
        Step();
        Assert.Equal("Ambient", mm.curPlaying.trackName);
        Assert.True(mm.source.time < 1);   // no jump to the intense section
        mm.simpleMusic = false;
        Step();
        Assert.Equal("Fight", mm.curPlaying.trackName);
        mm.intensity = 0;
        Step();
        Assert.Equal("Ambient", mm.curPlaying.trackName);
        Player.health = Player.dyingStateTreshold - 5;
        mm.intensity = 7;
        Step();
        Assert.Equal("Dying", mm.curPlaying.trackName);
        Player.Death();
        Step();
        Assert.Equal("Dead", mm.curPlaying.trackName);
        // An empty list (plazma mode clears dyingClips) keeps what plays.
        mm.deadClips.Clear();
        Step();
        Assert.Equal("Dead", mm.curPlaying.trackName);
    }

    [Fact]
    public void LayeredMusicFollowsTheThreatSkipsAndShufflesWhenSilent()
    {
        Mission(simpleMusic: false);
        NewMusicManager nm = NewMusicManager.main;
        Assert.True(MusicManager.main.source.mute);
        AudioSource[] layers = nm.GetComponents<AudioSource>();
        string[] stems = { "CombatBass", "CombatDrums", "CombatLead" };
        Assert.Equal(stems, layers.Select(s => s.clip.name).OrderBy(n => n));
        Assert.All(layers, s => Assert.True(s.isPlaying && s.loop && s.volume == 0));

        // An enemy that sees the player raises the intensity, and the layers come in one by one,
        // each at most at the music volume (0.3).
        AIScript ai = Spot();
        Step(30);
        float i = nm.intensity;
        Assert.InRange(i, 0.34f, 0.6f);
        for (int k = 0; k < 3; k++) Assert.Equal(Mathf.Clamp01(i * 3 - k) * 0.3f, layers[k].volume, 3);
        Assert.Equal(0.3f, layers[0].volume, 3);
        Assert.True(layers[0].volume > layers[2].volume);

        // The SkipSong key (K) starts another song, with new sources.
        Run("press K");
        Step();
        AudioSource[] skipped = nm.GetComponents<AudioSource>();
        Assert.Equal(3, skipped.Length);
        Assert.Empty(skipped.Intersect(layers));

        // Once no one is after the player and the music falls silent, the layers are shuffled to
        // a progression of the track; one with fewer layers drops the others.
        AudioSource[] three = nm.GetComponents<AudioSource>();
        foreach (ProcTrack track in nm.combatTracks)
            track.progressions = new[] { new Progression { Clips = new[] { three[0].clip, three[1].clip } } };
        ai.body.Death();
        Step(2);
        nm.intensity = 0.001f;
        string said = Console(() => Step(2));
        Assert.Contains("Shuffling layers", said);
        Assert.Equal(0, nm.intensity);
        Assert.All(nm.GetComponents<AudioSource>(), s => Assert.Equal(0, s.volume));
        Step(5);
        Assert.Equal(new[] { three[0], three[1] }, nm.GetComponents<AudioSource>());
    }
}
