/*
 * Drives France (scene 3) and its versus intro through the example's own key, click, wait, set and
 * send commands, and checks score, advantage, popups, movies, sounds and time scale against the
 * chart timing given in the header. Level starts a developer game, picks a difficulty and routes
 * the loader to scene 3, then Loaded waits for the level, records t0 and finds the GameGUI. At,
 * Score and Count read back from that state: At waits for level-relative times, Score parses the
 * GUI's score text, and Count counts lines in the shared step log.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The README's level jobs on France (scene 3) and its versus scene. Times are from the level's load:
// the chart starts 1 s after it, and a note released at chart time c is in its Perfect zone at c + 2.62 s.
public class LevelJobTests
{
    /// <summary>
    /// Time.time when France was confirmed loaded, so that every At(t) is measured from the level's
    /// load, as the header's timings are.
    /// </summary>
    float t0;
    /// <summary>
    /// Found anew by each Loaded call, so a second Level() in one test reads the new level's GUI
    /// and not the old one's.
    /// </summary>
    GameGUI gui;

    // The level reached through the loader (SceneToLoad), as a level's Play again or a chapter button does.
    void Level(int difficulty = 1)
    {
        Steps.Start(developer: true);
        PlayerPrefs.SetInt("Difficulty", difficulty);
        PlayerPrefs.SetInt("SceneToLoad", 3);
        Loaded();
    }

    void Loaded()
    {
        Assert.True(Steps.In("France", 40));
        t0 = Time.time;
        Game.Wait(0.05f);
        gui = Game.Find<GameGUI>();
    }

    void At(float t) => Steps.Until(() => Time.time - t0 >= t, 60);
    /// <summary>
    /// The leading "0" lets an empty score text read as 0, and it leaves a number unchanged: "150"
    /// becomes "0150" and parses to 150.
    /// </summary>
    int Score => int.Parse("0" + gui.totalScoreSpriteText.Text);
    /// <summary>
    /// Counts non-overlapping occurrences of text in the log: a log holding "Sync" twice splits
    /// into 3 pieces, giving 2.
    /// </summary>
    int Count(string text) => Steps.Log.ToString().Split(text).Length - 1;

    [Fact]
    public void Job09_VersusIntroUnlocksTheMovieSlidesInWithSoundsThenLoadsTheLevel()
    {
        Steps.Start();
        PlayerPrefs.SetInt("SceneToLoad", 2);
        Assert.True(Steps.In("FranceVersus"));
        // The second intro starts with a fresh Steps.Start, so Whoosh is expected 4 times again
        // rather than 8.
        Game.Wait(1);
        Assert.True(TexturePlayback.Instance.PlayingMovie);
        Assert.Equal(1, PlayerPrefs.GetInt("FranceUnlockedMovies"));
        Steps.Key("Space");
        Assert.False(TexturePlayback.Instance.PlayingMovie);
        var va = Game.Find<VersusAnimation>();
        Assert.True(Steps.Until(() => va.vs.localScale.x == 1, 5));
        Assert.Equal(0, va.frederic.localPosition.x);
        Assert.Equal(4, Count("Sound: Whoosh"));
        Assert.True(Steps.In("France", 5));
        Assert.Equal(1, Count("Sound: Fight"));

        Steps.Start(); // a movie that plays to its end: Space in the intro that follows changes nothing
        PlayerPrefs.SetInt("SceneToLoad", 4);
        Assert.True(Steps.In("JamaicaVersus"));
        Game.Wait(1);
        Assert.True(Steps.Until(() => !TexturePlayback.Instance.PlayingMovie, 125));
        Game.Wait(1.5f);
        Steps.Key("Space");
        Assert.True(Steps.In("Jamaica", 8));
        Assert.Equal(4, Count("Sound: Whoosh"));
    }

    [Fact]
    public void Job10_KeysCatchNotesInTheirZonesAWrongKeyCostsAndALongNoteScoresWhileHeld()
    {
        Level();
        // A note released at chart time 0 is in its Perfect zone at 1 + 0 + 2.62 = 3.62 s after
        // load, which is what this press aims at.
        At(3.62f);
        Game.Run("press A", "wait 0.05", "release A");
        Assert.Equal(150, Score);
        float advantage = gui.advantagePercent;
        Assert.True(advantage > 0.5f);
        // D catches nothing at this moment, so it plays a fake sound and takes 0.02 off the
        // advantage. The comparison rounds both values to 4 decimal places.
        Steps.Key("D");
        Assert.Contains("Sound: fakeSounds4", Steps.Log.ToString());
        Assert.Equal(advantage - 0.02f, gui.advantagePercent, 4);
        // 5.87 = 1 + 2.25 + 2.62, the Perfect time of the long note released at chart time 2.25.
        At(5.87f);
        Game.Run("press E", "wait 0.6");
        var chopin = gui.figure1.GetComponent<ChopinFigure>();
        Assert.True(chopin.leftArmAnimation.isPlaying || chopin.rightArmAnimation.isPlaying);
        Assert.True(Game.Find<NoteEmitter>().notePaths[3].animationComponent.isPlaying);
        Game.Run("wait 0.8", "release E");
        // Beyond the two 150s for the two catches, the expected score adds 12 steps of 5 for
        // holding E about 1.4 s (0.6 + 0.8).
        Assert.Equal(150 + 150 + 12 * 5, Score);
    }

    [Fact]
    public void Job11_APerfectStreakShowsABonusAndSendsANoteWhoseLetterScoresIt()
    {
        // A static list on BonusNote, cleared here so that the bonus letters are drawn afresh in
        // this test.
        BonusNote.keyCodeList = null;
        Steps.Menu(developer: true);
        Game.Run("click Main/Play", "click Play/NewGame", "click NewGameDifficulty/Normal", "wait 1");
        Steps.Key("Space");
        Loaded();
        Steps.Key("F1");
        var bonus = Game.Find<NoteEmitter>().bonusNotes[0];
        Assert.True(Steps.Until(() => bonus.text.Text != "", 15));
        Assert.Equal("5000", gui.bonusScoreSpriteText.Text);
        // The bonus letter must differ from every one of the seven note keys, so pressing it
        // cannot also catch an ordinary note.
        Assert.DoesNotContain(bonus.text.Text, new[] { "A", "W", "S", "E", "D", "R", "F" });
        Assert.True(Steps.Until(() => bonus.text.Text == "", 4)); // missed: dropped back into the pool whole
        Assert.Equal(Vector3.one, bonus.noteTransform.localScale);
        Assert.True(Steps.Until(() => bonus.text.Text != "", 15));
        int before = Score;
        // Clicking the note's collider scores it just as its letter key does.
        Game.Run("click Bonus0/Note/Collider", "wait 0.05");
        Assert.InRange(Score - before, 5000, 9999); // once, though the missed note had been hooked before
        Assert.True(Steps.Until(() => bonus.text.Text != "", 15));
        before = Score;
        Steps.Key(bonus.text.Text);
        Assert.True(Score - before >= 5000);
        Assert.Equal("", bonus.text.Text);
    }

    [Fact]
    public void Job12_SpecialPromptAboveHalfLetsChopinAttackOnSpaceAtOrBelowHalfTheOpponentAttacks()
    {
        Level();
        Steps.Key("F1");
        var prompt = gui.specialsEvents[0];
        Assert.True(Steps.Until(() => prompt.localScale.x >= 1, 20));
        // The special prompt opens only after 14.75 s, so the F1 bot is left running until then.
        Assert.True(Time.time - t0 > 14.75f);
        int before = Score;
        Steps.Key("Space");
        Assert.True(Score - before >= 1000 && prompt.localScale.x == 0);
        Assert.True(Steps.Shown("Chopin/Attacks0"));
        Assert.True(Steps.Until(() => Steps.Shown("Jarry/Hits0"), 2));
        Steps.Key("F1"); // the bot off: nothing else scores
        before = Score;
        Game.Wait(3); // the prompt's time is over: no second 1000, and an unanswered prompt gives none
        // With the advantage above half and no Space press, the released special gives no score.
        // The score check after it also covers the earlier prompt, which ran out of time without a
        // second 1000.
        Game.Run("set GameGUI advantagePercent 0.9", "send NoteEmitter ReleaseSpecialAttack", "wait 4");
        Assert.Equal(before, Score);
        // At exactly 0.5, which is not above half, the same release makes Jarry attack and leaves
        // the prompt closed.
        Game.Run("set GameGUI advantagePercent 0.5", "send NoteEmitter ReleaseSpecialAttack", "wait 0.1");
        Assert.True(Steps.Shown("Jarry/Attacks0") && prompt.localScale.x == 0);
    }

    [Fact]
    public void Job13_PauseStopsTimeAndMusicAndShowsThePopupResumeRestoresThem()
    {
        Level();
        At(2);
        var music = Game.Find<NoteEmitter>().musicAudioSource;
        // The wait has to outlast the popup's opening, because the check below expects it at full
        // scale.
        Game.Run("click playPauseButton", "wait 0.6");
        Assert.True(gui.gameState == GameGUI.GameState.Pause && Time.timeScale == 0 && !music.isPlaying);
        Assert.Equal(1, gui.pausePopup.localScale.x);
        float at = music.time;
        Game.Run("click playPauseButton", "wait 0.25");
        // After 0.25 s Time.timeScale is still 0, and only after 0.35 s more is play back on. The
        // music therefore advances about 0.05 to 0.2 s across the 0.6 s of waiting.
        Assert.Equal(0, Time.timeScale); // the popup closes on unscaled time; its sequence's last frame resumes
        Game.Run("wait 0.35");
        Assert.True(gui.gameState == GameGUI.GameState.Play && Time.timeScale == 1 && music.isPlaying);
        Assert.Equal(0, gui.pausePopup.localScale.x);
        Assert.InRange(music.time - at, 0.05f, 0.2f);
    }

    [Fact]
    public void Job14_AWinShowsTheFinisherAndPopupSavesProgressAndNextGoesToTheGlobe_ALossShowsTheLosePopup()
    {
        Level();
        Steps.Key("F1");
        Assert.True(Steps.Until(() => TexturePlayback.Instance.PlayingMovie, 40));
        Assert.Contains("Movie started: FranceFinisher", Steps.Log.ToString());
        Steps.Key("Space");
        // 0.8 is the scale the win popup is shown at. The lose popup below is checked at the same
        // scale.
        Assert.True(Steps.Until(() => gui.winPopup.localScale.x == 0.8f, 6));
        int saved = ManagePoints.Instance.GetLevelPoints(1);
        Assert.True(saved > 0);
        Assert.Equal("Total Score: " + saved, gui.winTotalScoreSprite.Text);
        Assert.Equal(1, ManagePoints.Instance.GetFinishedLevel());
        Assert.True(gui.winPopupStars[0].enabled);
        Game.Run("click winPopup/Next");
        Assert.True(Steps.Until(() => TexturePlayback.Instance.PlayingMovie, 3));
        Assert.Contains("Movie started: FranceOutro", Steps.Log.ToString());
        Steps.Key("Space");
        Assert.True(Steps.In("Globe", 1));
        // The saved scene to load moves on to 4, the same scene the versus test reaches Jamaica
        // through.
        Assert.Equal(4, PlayerPrefs.GetInt("SceneToLoad"));
        Assert.Equal(0, Globe.MoveTo());

        // With no bot, the player misses every note, the advantage falls below half and the level
        // is lost with no saved progress.
        Level();
        Assert.True(Steps.Until(() => gui.losePopup.localScale.x == 0.8f, 40));
        Assert.True(gui.advantagePercent < 0.5f && gui.winPopup.localScale.x == 0);
        Assert.Equal("Total Score: 0", gui.loseTotalScoreSprite.Text);
        Assert.Equal(0, ManagePoints.Instance.GetFinishedLevel());
    }

    [Fact]
    public void Job15_DeveloperF1BotCatchesEveryNoteAndF2RunsTenTimesFaster()
    {
        Level();
        Steps.Key("F1");
        Steps.Key("F2");
        // F2 in developer mode sets the time scale to 10. The second F2 below sets it back to 1.
        Assert.Equal(10, Time.timeScale);
        Game.Wait(3.5f);
        Assert.Equal(GameGUI.GameState.End, gui.gameState);
        Steps.Key("Space");
        Assert.True(Steps.Until(() => gui.winAccuracy.Text != "", 1));
        Assert.Equal("Accuracy: 100", gui.winAccuracy.Text);
        // A fake sound is played on a wrong key, so its absence shows the bot pressed no wrong
        // key.
        Assert.DoesNotContain("fakeSounds", Steps.Log.ToString());
        Steps.Key("F2");
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void Job18_StageCameraIsClampedPlansFollowForParallaxAndTheNpcPlaysOnCue()
    {
        Level();
        var scene = Game.Find<Scene>();
        Assert.Equal(10, scene.sceneCamera.orthographicSize);
        Assert.Equal(new Vector3(1, 0, -10), scene.sceneCameraTransfigure.localPosition);
        // The two plans' x positions are checked after the camera has been placed at x = 1.
        Assert.Equal(new[] { 2f, 6f }, scene.planList.Select(p => p.transfigure.localPosition.x));
        var npc = scene.NPCList[0].animation;
        At(5.9f);
        // The NPC's cue lies between 5.9 and 6.1 s after load, so it is idle at the first check
        // and playing at the second.
        Assert.False(npc.isPlaying);
        At(6.1f);
        Assert.True(npc.isPlaying);
    }

    [Fact]
    public void Job19_MusicIsPulledBackToTheChartThatIsPlaying()
    {
        // Difficulty 2 plays the HardMusicEvents chart that the music is compared against below.
        Level(difficulty: 2);
        At(3);
        var music = Game.Find<NoteEmitter>().musicAudioSource;
        var chart = Game.Find<NoteEmitter>().animation["HardMusicEvents"];
        music.time += 0.02f; // a drift too small to hear is left alone
        Game.Wait(0.5f);
        Assert.Equal(0, Count("Sync"));
        music.time += 1;
        Game.Wait(1);
        // A 1 s drift is corrected back until the music leads the chart by only 0.2 to 0.5 s.
        Assert.InRange(music.time - chart.time, 0.2f, 0.5f);

        Steps.Key("F2"); // ten times speed puts the chart ahead; once it has ended, the music is left to end
        Game.Wait(1.5f);
        Steps.Key("F2");
        Assert.True(Steps.Until(() => !Game.Find<NoteEmitter>().animation.IsPlaying("HardMusicEvents"), 200));
        // Once the chart has stopped, no further Sync is logged over 3 s, and the music ends on
        // its own.
        int syncs = Count("Sync");
        Game.Wait(3);
        Assert.Equal(syncs, Count("Sync"));
        Assert.False(music.isPlaying);
    }
}
