using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enums;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, each through the scripts in the example's own scenes.
public class RulesTests
{
    // Loads a scene through the loader, as the menu does, and lets its scripts start.
    static GameGUI Level(int scene = 3, bool developer = false)
    {
        Game.Start(developer: developer);
        PlayerPrefs.SetInt("SceneToLoad", scene);
        PlayerPrefs.SetInt("Difficulty", (int)Difficulty.Normal);
        Application.LoadLevel(0);
        Game.Wait(0.1f);
        return Game.Find<GameGUI>();
    }

    // Runs the commands and returns what the game printed meanwhile (sounds are printed).
    static string Output(params string[] commands)
    {
        var w = new StringWriter();
        var o = Console.Out;
        Console.SetOut(w);
        try { Game.Run(commands); } finally { Console.SetOut(o); }
        return w.ToString();
    }

    static void Release(NoteEmitter ne, int path, Action release)
    {
        ne.ChangeReleaseNotePath(path);
        release();
    }

    [Fact]
    public void ManagePointsRefusesTamperedPointsAndKeepsTheBest()
    {
        Level();
        var mp = ManagePoints.Instance;

        mp.SetFinishedLevel(2, 500, 1f);
        mp.SetFinishedLevel(2, 300, 1f);
        Assert.Equal(500, mp.GetLevelPoints(2));
        mp.SetFinishedLevel(2, 800, 0.3f);
        mp.SetFinishedLevel(1, 100, 1f);
        mp.SetFinishedLevel(4, 900, 0.5f);
        Assert.Equal(new[] { 0, 100, 800, 0, 900 }, mp.GetLevelArray().Take(5));
        Assert.Equal(2, mp.GetFinishedLevel()); // only a higher level finished above half advantage counts

        var finished = PlayerPrefs.GetString("LevelSetFinished");
        PlayerPrefs.SetString("LevelSetFinished", "9" + finished.Substring(1));
        Assert.Equal(0, mp.GetFinishedLevel());
        Assert.False(PlayerPrefs.HasKey("LevelSetFinished") || PlayerPrefs.HasKey("LevelSetPoints"));

        mp.SetFinishedLevel(3, 700, 1f);
        PlayerPrefs.SetString("LevelSetPoints", PlayerPrefs.GetString("LevelSetPoints").Replace("700", "999"));
        Assert.Equal(0, mp.GetLevelPoints(3));
        Assert.False(PlayerPrefs.HasKey("LevelSetPoints"));

        // The locally stored score per email: the best is kept, a stored value not matching its hash is dropped.
        mp.textMailString = "player@example.com";
        string Stored() => PlayerPrefs.GetString(mp.textMailString).Split(':')[1];
        foreach (var s in new[] { "300", "200" })
        {
            mp.textScorePoints = s;
            mp.StorePoints(false);
        }
        Assert.Equal("300", Stored());
        PlayerPrefs.SetString(mp.textMailString, "k:999");
        mp.textScorePoints = "100";
        mp.StorePoints(false);
        Assert.Equal("100", Stored());
    }

    [Fact]
    public void GCManagerKeepsTheBestScoreAndTellsFirstAchievements()
    {
        Game.Start();
        GameCenterBinding.reportAchievement("fromhdca2", 100); // completed on the service only
        PlayerPrefs.SetInt("SceneToLoad", 1);
        Application.LoadLevel(0);
        Game.Wait(1.2f); // signs in a second after start and merges the service's achievements
        var gc = GCManager.Instance;

        Assert.False(gc.sendAchievement(AchievementsID.Jamaica));
        Assert.True(gc.sendAchievement(AchievementsID.France));
        Assert.False(gc.sendAchievement(AchievementsID.France));

        foreach (var s in new long[] { 500, 300 }) gc.sendScore(s, LeaderboardsID.France);
        Assert.Equal("500", PlayerPrefs.GetString("fromhdcl1"));
        gc.sendScore(800, LeaderboardsID.France);
        Assert.Equal("800", PlayerPrefs.GetString("fromhdcl1"));
    }

    [Fact]
    public void GameGUIKeepsAdvantageAndMultiplierInBounds()
    {
        var gui = Level();

        float a = gui.advantagePercent;
        gui.IncreaseAdvantage();
        float up = gui.advantagePercent - a;
        Assert.True(up > 0);
        gui.advantagePercent = 1 - up / 2;
        gui.IncreaseAdvantage();
        Assert.Equal(1 - up / 2, gui.advantagePercent); // a step past 1 is skipped, not clamped
        gui.advantagePercent = 0.01f;
        gui.DecreaseAdvantage();
        Assert.Equal(0.01f, gui.advantagePercent);
        gui.advantagePercent = 0.5f;

        void Catches(int n) { for (int i = 0; i < n; i++) gui.IncreaseQueueNoteCount(); }
        Catches(9);
        Assert.Equal(1, gui.multiplierValue);
        Catches(1);
        Assert.Equal(2, gui.multiplierValue);
        Assert.True(gui.multiplierXOnArray[0].enabled);
        Catches(40);
        Assert.Equal(5, gui.multiplierValue);
        Assert.All(gui.multiplierXOnArray, x => Assert.True(x.enabled));

        Catches(5);
        a = gui.advantagePercent;
        gui.ResetMultiplier();
        Assert.Equal(1, gui.multiplierValue);
        Assert.All(gui.multiplierXOnArray, x => Assert.False(x.enabled));
        Assert.Equal(a - 0.02f, gui.advantagePercent, 5);
        Catches(9); // the run starts again after a reset
        Assert.Equal(1, gui.multiplierValue);
    }

    [Fact]
    public void NoteEmitterKeepsAPathQueuedWhileItsColourIsBusy()
    {
        Level();
        var ne = NoteEmitter.Instance;
        Assert.Equal(new[] { 0, 1, 0, 1, 0, 1, 0 }, Enumerable.Range(0, 7).Select(p => (int)ne.GetReleaseNoteColor(p)));

        foreach (var p in new[] { 0, 2, 4, 6, 0 }) Release(ne, p, ne.ReleaseNormalNote);
        Assert.All(ne.normalWhiteNotes, n => Assert.True(n.InUse));
        Release(ne, 2, ne.ReleaseNormalNote); // every white note busy: path 2 stays queued
        Release(ne, 1, ne.ReleaseNormalNote); // still behind path 2
        Assert.All(ne.normalBlackNotes, n => Assert.False(n.InUse));

        var white = ne.normalWhiteNotes[1];
        white.Drop();
        ne.ReleaseNormalNote();
        Assert.True(white.InUse && white.parentAnimation.IsPlaying("2"));
        ne.ReleaseNormalNote();
        Assert.True(ne.normalBlackNotes[0].InUse && ne.normalBlackNotes[0].parentAnimation.IsPlaying("1"));
    }

    [Fact]
    public void PianoKeyPressOutcomes()
    {
        var gui = Level();
        var ne = NoteEmitter.Instance;
        var keys = Game.Find<Piano>().keys;

        var dup = ne.normalWhiteNotes[4];
        keys[0].AddNote(dup);
        Assert.Throws<UnityException>(() => keys[0].AddNote(dup));
        keys[0].RemoveNote(dup);

        for (int i = 0; i < 10; i++) gui.IncreaseQueueNoteCount();
        Assert.Equal(2, gui.multiplierValue);

        // An event on a key: the press switches it off and counts as correct.
        keys[1].SwitchEventOn();
        Assert.False(keys[1].mesh.enabled);
        var log = Output("press W", "wait 0.02", "release W");
        Assert.False(keys[1].EventOn);
        Assert.True(keys[1].mesh.enabled);

        // A waiting note is caught (an event on its key goes off too); a press while a caught slide note moves counts as correct.
        Release(ne, 5, ne.ReleaseNormalNote);
        Game.Wait(0.1f);
        Release(ne, 0, () => ne.ReleaseSlideNote((int)NoteSlideDirection.Right));
        Game.Wait(1.52f);
        keys[5].SwitchEventOn();
        log += Output("press R", "wait 0.02", "press A", "wait 0.02", "press S", "wait 0.02", "release R", "release A", "release S");
        Assert.False(ne.normalBlackNotes[0].parentAnimation.isPlaying || keys[5].EventOn);
        Assert.Equal("500", gui.totalScoreSpriteText.Text); // Perfect and Excellent, times 2
        Assert.True(SlideNote.Moving);
        Assert.DoesNotContain("fakeSounds", log);
        Assert.Equal(2, gui.multiplierValue);

        // Otherwise: false, a fake sound, the path shakes, the multiplier resets.
        Game.Wait(0.7f);
        Assert.False(SlideNote.Moving);
        float a = gui.advantagePercent;
        log = Output("press D", "wait 0.02");
        Assert.Contains("Sound: fakeSounds4", log);
        Assert.True(ne.notePaths[4].animation.IsPlaying("Shake"));
        Assert.Equal(1, gui.multiplierValue);
        Assert.True(gui.advantagePercent < a);
    }

    [Fact]
    public void ScoreEmitterScoresZonesTimesMultiplierAndHeldNotes()
    {
        var gui = Level();
        var ne = NoteEmitter.Instance;
        for (int i = 0; i < 10; i++) gui.IncreaseQueueNoteCount(); // multiplier 2

        // Notes 0.1 s apart: when the first is in Perfect, the next is in Excellent, the third in Good.
        Release(ne, 0, ne.ReleaseNormalNote);
        Game.Wait(0.1f);
        Release(ne, 1, ne.ReleaseNormalNote);
        Game.Wait(0.1f);
        Release(ne, 2, ne.ReleaseNormalNote);
        Game.Wait(0.1f);
        Release(ne, 3, () => ne.ReleaseLongNote(1000));
        var longNote = ne.longBlackNotes[0];
        Game.Wait(1.32f);
        var score = new List<string>();
        foreach (var key in new[] { "A", "W", "S" })
        {
            Game.Run("press " + key, "wait 0.02");
            score.Add(gui.totalScoreSpriteText.Text);
        }
        Assert.Equal(new[] { "300", "500", "600" }, score);

        // A long note caught in Perfect, held: 5 points a tenth of a second until its length ends.
        Game.Run("wait 0.25", "press E", "wait 0.02");
        Assert.Equal(300, ScoreEmitter.Instance.GetNoteSingleScore(longNote).score);
        Game.Run("wait 0.5");
        int held = ScoreEmitter.Instance.GetNoteSingleScore(longNote).score;
        Assert.InRange(held, 320, 330);
        Game.Run("wait 0.6");
        Assert.Null(ScoreEmitter.Instance.GetNoteSingleScore(longNote));
        Assert.Equal("950", gui.totalScoreSpriteText.Text);
        Game.Run("release E", "wait 0.2");
        Assert.Equal("950", gui.totalScoreSpriteText.Text);
    }

    [Fact]
    public void ScoreEmitterGivesBonusesForStreaks()
    {
        var gui = Level();
        var se = ScoreEmitter.Instance;
        var note = NoteEmitter.Instance.normalWhiteNotes[0];
        void Catches(int n, ScoreZone zone) { for (int i = 0; i < n; i++) se.ReleaseSingleScore(note, Vector3.zero, zone); }
        string Bonus()
        {
            var shown = gui.bonusScoreSpriteText.Text;
            gui.bonusScoreSpriteText.Text = "";
            return shown;
        }

        Catches(9, ScoreZone.Perfect);
        Catches(1, ScoreZone.Good);
        Assert.Equal("", Bonus());
        Catches(9, ScoreZone.Perfect);
        se.ResetMultiplier(); // a miss breaks the runs too
        Catches(1, ScoreZone.Perfect);
        Assert.Equal("", Bonus());
        Catches(9, ScoreZone.Perfect); // ten Perfect: the Perfect bonus wins over the Excellent one
        Assert.Equal("5000", Bonus());
        Catches(1, ScoreZone.Perfect); // the bonus started both runs again
        Catches(8, ScoreZone.Excellent);
        Assert.Equal("", Bonus());
        Catches(1, ScoreZone.Perfect); // ten Excellent or better
        Assert.Equal("2500", Bonus());
    }

    [Fact]
    public void SlideNoteEndsAtTheLastKeyOrOnRelease()
    {
        var gui = Level();
        var ne = NoteEmitter.Instance;
        var se = ScoreEmitter.Instance;
        Release(ne, 4, () => ne.ReleaseSlideNote((int)NoteSlideDirection.Right));
        Game.Wait(0.4f);
        Release(ne, 2, () => ne.ReleaseSlideNote((int)NoteSlideDirection.Left));
        Game.Wait(0.4f);
        Release(ne, 1, () => ne.ReleaseSlideNote((int)NoteSlideDirection.Right));
        Game.Wait(0.82f);

        foreach (var (key, note) in new[] { ("D", ne.slideWhiteNote[0]), ("S", ne.slideWhiteNote[1]) })
        {
            Game.Run("press " + key, "wait 0.02");
            Assert.True(SlideNote.Moving);
            Game.Run("wait 0.3"); // two keys on, at key 6 or key 0
            Assert.False(SlideNote.Moving);
            Assert.Null(se.GetNoteSingleScore(note));
            Assert.False(note.InUse);
            Game.Run("release " + key, "wait 0.08");
        }
        Assert.Equal("320", gui.totalScoreSpriteText.Text); // two Perfect catches and two keys each

        var slide = ne.slideBlackNote[0];
        Game.Run("press W", "wait 0.15");
        Assert.True(SlideNote.Moving);
        Game.Run("release W", "wait 0.02");
        Assert.False(SlideNote.Moving);
        Assert.Null(se.GetNoteSingleScore(slide));
        Assert.False(slide.InUse);
        var total = gui.totalScoreSpriteText.Text;
        Game.Wait(0.5f);
        Assert.Equal(total, gui.totalScoreSpriteText.Text);
    }
}
