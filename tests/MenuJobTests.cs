/*
 * Drives the game through its menus frame by frame and checks what appears: the splash, the main
 * menu's boards, new game and continue, chapter select, the movie gallery, help, key rebinding,
 * the globe trip, the tweened menu and small scene scripts. Each test restarts through
 * Steps.Start, which swaps console output for a fresh StringWriter so printed lines such as movie
 * and sound messages can be searched afterwards. Steps.Until and Steps.In advance game time one
 * sixtieth of a second per step, and Game.Run takes text commands such as click, press, wait, send
 * and set. Progress is written into ManagePoints only after the menu has loaded, so boards opened
 * later are the ones that show it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Small steps shared by the job tests: the game's console, finding objects, stepping until something happens.
static class Steps
{
    /// <summary>
    /// Replaced by every Start, so Log.ToString() holds only what was printed since the latest
    /// restart; a test that restarts part-way, as Job20 does, sees only the newest run.
    /// </summary>
    public static StringWriter Log = new();

    public static void Start(bool developer = false, bool demo = false)
    {
        // The writer is swapped in before Game.Start so that lines printed during start-up, such
        // as the splash movie message Job01 looks for, land in it.
        Console.SetOut(Log = new StringWriter());
        Game.Start(demo, developer);
    }

    // Steps frames until done() holds (at most `seconds` of game frames); a short sleep lets network threads answer.
    public static bool Until(Func<bool> done, float seconds = 20, bool sleep = false)
    {
        // The frame budget is seconds times 60: the default 20 s gives 1200 frames and the 5 s
        // used by the network tests gives 300. done() is checked before each frame, so a condition
        // that already holds costs no frames at all.
        for (int n = (int)(seconds * 60); n > 0 && !done(); n--)
        {
            // The optional 5 ms sleep gives socket threads outside the game time to deliver data
            // between frames.
            if (sleep) Thread.Sleep(5);
            Game.Wait(1 / 60f);
        }
        // Checked once more after the loop so the result reflects the last frame stepped; false
        // means the budget ran out.
        return done();
    }

    /// <summary>
    /// Compares the loaded level name exactly; In("MainMenu", 0.2f) allows only 12 frames.
    /// </summary>
    public static bool In(string scene, float seconds = 20) => Until(() => Application.loadedLevelName == scene, seconds);

    // The main menu, reached from the splash (progress: France 1234 and Jamaica 987 points, both finished).
    public static void Menu(bool progress = false, bool developer = false)
    {
        Start(developer);
        Assert.True(In("MainMenu"));
        // A tenth of a second lets the menu's scripts finish starting up before any click is sent.
        Game.Wait(0.1f);
        if (!progress) return;
        // Chapter 1 gets 1234 points and chapter 2 gets 987, each at advantage 1f, so both count
        // as finished and Continue should lead to chapter 3.
        ManagePoints.Instance.SetFinishedLevel(1, 1234, 1f);
        ManagePoints.Instance.SetFinishedLevel(2, 987, 1f);
    }

    public static GameObject Go(string path) => GameObject.Find(path);
    public static bool Shown(string path) => Go(path) != null;
    /// <summary>
    /// Text and X assume the object exists: a missing path fails with a null reference, not an
    /// assertion message.
    /// </summary>
    public static string Text(string path) => Go(path).GetComponent<SpriteText>().Text;
    public static float X(string path) => Go(path).transform.localPosition.x;
    /// <summary>
    /// The key is held for 0.05 s and 0.05 s passes after release, so handlers acting on either
    /// press or release run inside the step.
    /// </summary>
    public static void Key(string key) => Game.Run("press " + key, "wait 0.05", "release " + key, "wait 0.05");
}

public class MenuJobTests
{
    [Fact]
    public void Job01_SplashShowsTwoLogosAndTheMovieThenTheLoaderOpensTheMenu()
    {
        Steps.Start();
        // Timeline checked below: at 1 s only the first logo is on, at 3 s only the second, at 4.5
        // s the splash movie plays while the level name is still empty.
        var logo = Game.Find<LORVOZALogo>();
        Game.Wait(1);
        Assert.True(logo.FELogo.enabled && !logo.BFLogo.enabled);
        Game.Wait(2);
        Assert.True(!logo.FELogo.enabled && logo.BFLogo.enabled);
        Game.Wait(1.5f);
        Assert.True(TexturePlayback.Instance.PlayingMovie);
        Assert.Equal("", Application.loadedLevelName);
        // Space skips the movie, after which the menu must load within 12 frames.
        Steps.Key("Space");
        Assert.True(Steps.In("MainMenu", 0.2f));
        Assert.Contains("Movie started: Splash", Steps.Log.ToString());
    }

    [Fact]
    public void Job02_BoardsOpenFromMainAndComeBack_CreditsByItself_ExitQuits()
    {
        Steps.Menu();
        // Each board replaces Main while open and its Back restores Main; GameObject.Find sees
        // only active objects, so Shown tells which board is up.
        foreach (var board in new[] { "Competition", "Help", "Play" })
        {
            Game.Run("click Main/" + board);
            Assert.True(Steps.Shown("GameMainMenu/" + board) && !Steps.Shown("GameMainMenu/Main"));
            Game.Run("click " + board + "/Back");
            Assert.True(Steps.Shown("GameMainMenu/Main") && !Steps.Shown("GameMainMenu/" + board));
        }
        // Credits closes by itself: it is shown after 1 s, and 7.5 s later Main is back without
        // any click.
        Game.Run("click Main/Credits", "wait 1");
        Assert.True(Steps.Shown("GameMainMenu/Credits"));
        Game.Wait(7.5f);
        Assert.True(Steps.Shown("GameMainMenu/Main") && !Steps.Shown("GameMainMenu/Credits"));
        Game.Run("click Main/Exit");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void Job03_NewGameStoresTheDifficultyAndOpensFrancesVersusScene()
    {
        Steps.Menu();
        // Hard is stored as difficulty 2, and FranceVersus must load within 60 frames.
        Game.Run("click Main/Play", "click Play/NewGame", "click NewGameDifficulty/Hard");
        Assert.True(Steps.In("FranceVersus", 1));
        // Both values are kept in PlayerPrefs, where later scenes read them.
        Assert.Equal(2, PlayerPrefs.GetInt("Difficulty"));
        Assert.Equal(2, PlayerPrefs.GetInt("SceneToLoad"));
    }

    [Fact]
    public void Job04_ContinueIsHiddenWithoutProgressAndOpensTheChapterAfterTheLastFinished()
    {
        Steps.Menu();
        Game.Run("click Main/Play");
        // With no progress the Continue button is not found on the Play board.
        Assert.False(Steps.Shown("Play/Continue"));
        // Menu restarts the game and then writes chapters 1 and 2 as finished, so Continue opens
        // the third chapter, WildWestVersus.
        Steps.Menu(progress: true);
        Game.Run("click Main/Play", "click Play/Continue");
        Assert.True(Steps.In("WildWestVersus", 1));
    }

    [Fact]
    public void DemoContinueStopsAtTheSecondChapter()
    {
        Steps.Start(demo: true);
        Assert.True(Steps.In("MainMenu"));
        Game.Wait(0.1f);
        // One point at full advantage is enough to mark chapter 3 finished; in demo mode Continue
        // still stops at JamaicaVersus, the second chapter.
        ManagePoints.Instance.SetFinishedLevel(3, 1, 1f);
        Game.Run("click Main/Play", "click Play/Continue");
        Assert.True(Steps.In("JamaicaVersus", 1));
    }

    [Fact]
    public void Job05_ChapterSelectUnlocksWithProgressShowsPointsAndOpensAVersusScene()
    {
        Steps.Menu(progress: true);
        Game.Run("click Main/ChapterSelect");
        var chapters = Game.Find<GameMainMenu>().chapterButtons;
        // Finished chapters show their points and unplayed ones show 0.
        Assert.Equal(new[] { "1234", "987", "0", "0" }, chapters.Take(4).Select(c => c.text.Text));
        // Colliders are on for chapters 1 to 3, the two finished plus the next one, and off for 4
        // and 5.
        Assert.Equal(new[] { true, true, true, false, false }, chapters.Take(5).Select(c => c.brodcastCollider.collider.enabled));
        // Chapter 4 (index 3) is covered, chapter 3 is not.
        Assert.True(chapters[3].cover.active && !chapters[2].cover.active);
        Game.Run("click ChapterSelect/WildWest");
        Assert.True(Steps.In("WildWestVersus", 1));
    }

    [Fact]
    public void Job06_GalleryPlaysUnlockedMoviesHidesLockedOnesAndTurnsPages()
    {
        Steps.Start();
        // Set before the menu loads so the gallery reads it when it is built: with 2, the first
        // two France movies are open and the third shows a question mark.
        PlayerPrefs.SetInt("FranceUnlockedMovies", 2);
        Assert.True(Steps.In("MainMenu"));
        Game.Run("wait 0.1", "click Main/ChapterSelect", "click ChapterSelect/MovieSelection");
        var france = Game.Find<GameMainMenu>().movieSelection[0].movieButtons;
        Assert.Equal(new[] { false, false, true }, france.Select(b => b.questionMark.enabled));
        // The second group's first movie stays locked, since only the France count was raised.
        Assert.True(Game.Find<GameMainMenu>().movieSelection[1].movieButtons[0].questionMark.enabled);
        Game.Run("click Page0/France/Intro", "wait 1");
        var music = Game.Find<GameMainMenu>().audioSource;
        // The menu music stops while a gallery movie plays and resumes once Space skips it.
        Assert.True(TexturePlayback.Instance.PlayingMovie && !music.isPlaying);
        Assert.Contains("Movie started: FranceIntro", Steps.Log.ToString());
        Steps.Key("Space");
        Assert.True(!TexturePlayback.Instance.PlayingMovie && music.isPlaying);
        // Next shows Page1 together with a Previous button; Previous brings Page0 back.
        Game.Run("click MovieSelect/Next", "wait 0.1");
        Assert.True(Steps.Shown("MovieSelect/Page1") && !Steps.Shown("MovieSelect/Page0") && Steps.Shown("MovieSelect/Previous"));
        Game.Run("click MovieSelect/Previous", "wait 0.1");
        Assert.True(Steps.Shown("MovieSelect/Page0") && !Steps.Shown("MovieSelect/Page1"));
    }

    [Fact]
    public void Job07_HelpTurnsPagesAndItsHotspotsOpenOnePopupAtATime()
    {
        Steps.Menu();
        // Hotspots on the first help board open popups; opening Pause closes Score, so at most one
        // is shown, and the popup's own Close hides it.
        Game.Run("click Main/Help", "click HelpBoard0/Score", "wait 0.1");
        Assert.True(Steps.Shown("HelpBoard0/ScorePopup"));
        Game.Run("click HelpBoard0/Pause", "wait 0.1");
        Assert.True(Steps.Shown("HelpBoard0/PausePopup") && !Steps.Shown("HelpBoard0/ScorePopup"));
        Game.Run("click PausePopup/Close", "wait 0.1");
        Assert.False(Steps.Shown("HelpBoard0/PausePopup"));
        // Next swaps HelpBoard0 for HelpBoard1 and shows Previous.
        Game.Run("click Help/Next", "wait 0.1");
        Assert.True(Steps.Shown("Help/HelpBoard1") && !Steps.Shown("Help/HelpBoard0") && Steps.Shown("Help/Previous"));
    }

    [Fact]
    public void Job08_InputOptionsRebindAKeyEscapeCancelsBackSavesAndTheLevelUsesIt()
    {
        Steps.Menu();
        // Clicking Key0 starts a rebind and typing q binds it to Q.
        Game.Run("click Main/InputOptions", "wait 0.1", "click MenuPiano/Key0", "wait 0.1", "type q", "wait 0.1");
        // Key1 starts a second rebind, and Escape cancels it, so Key1 keeps W.
        Game.Run("click MenuPiano/Key1", "wait 0.1");
        Steps.Key("Escape");
        Assert.Equal("Q", Steps.Text("MenuPiano/Key0/charText"));
        Assert.Equal("W", Steps.Text("MenuPiano/Key1/charText"));
        Game.Run("click InputOptions/Back");
        // Back saves the seven bindings as KeyCode values joined by '|', the first being 113,
        // KeyCode.Q.
        Assert.Equal("113|119|115|101|100|114|102", PlayerPrefs.GetString("PianoInput"));
        // BonusNote.keyCodeList does not follow the rebinding: it still holds A and not Q.
        Assert.True(!BonusNote.keyCodeList.Contains(KeyCode.Q) && BonusNote.keyCodeList.Contains(KeyCode.A));
        Game.Run("click Main/Play", "click Play/NewGame", "click NewGameDifficulty/Normal", "wait 1");
        Steps.Key("Space");
        Assert.True(Steps.In("France"));
        Game.Wait(0.1f);
        // The level's piano reads the saved binding, giving its first key Q and the matching
        // label.
        Assert.Equal(KeyCode.Q, Game.Find<Piano>().keys[0].keyCode);
        Assert.Equal("Q", Game.Find<Piano>().keys[0].charText.Text);
    }

    [Fact]
    public void Job16_GlobeFacesTheCarriageItsWayPlaysTheTripWithItsTrailThenLoadsTheNextChapter()
    {
        Steps.Start();
        // SceneToLoad 20 makes the loader open Globe and MoveTo 2 selects the trip; once the globe
        // is up, SceneToLoad is changed to 4, the scene the trip then loads, JamaicaVersus.
        PlayerPrefs.SetInt("SceneToLoad", 20);
        PlayerPrefs.SetInt("MoveTo", 2);
        Assert.True(Steps.In("Globe"));
        PlayerPrefs.SetInt("SceneToLoad", 4);
        Game.Wait(0.1f);
        var globe = Game.Find<Globe>();
        // A negative x scale mirrors the carriage so it faces its direction of travel.
        Assert.True(globe.karoca.localScale.x < 0);
        Game.Wait(2.5f);
        // By 2.5 s the camera animation has moved left past -1, the trip's sound plays, and the
        // trail has at least 10 segments.
        Assert.True(globe.camAnim.transform.localPosition.x < -1 && Camera.main.audio.isPlaying);
        Assert.True(globe.lrend.lineSegmentContainer.transform.childCount >= 10);
        Assert.True(Steps.In("JamaicaVersus", 2));
    }

    [Fact]
    public void Job17_TweenedMenuSlidesBoardsInAndOutLocksChaptersShowsHelpPopupsAndStartsAGame()
    {
        Steps.Menu(progress: true);
        Game.Run("click Buttons/OnePlayer", "wait 1");
        // After OnePlayer's 1 s tween, NewGame and Continue sit at x 0 and Back at 29; Back slides
        // NewGame out again, to x 80.
        Assert.Equal(new[] { 0f, 0f, 29f }, new[] { "NewGame", "Continue", "Back" }.Select(b => Steps.X("Buttons/" + b)));
        Assert.True(Steps.Shown("Buttons/stringOnePlayer") && !Steps.Shown("Buttons/stringMainMenu"));
        Game.Run("click Buttons/Back", "wait 1");
        Assert.Equal(80, Steps.X("Buttons/NewGame"));
        Assert.True(Steps.Shown("Buttons/stringMainMenu"));
        Game.Run("click Buttons/ChapterSelect", "wait 1");
        // Level1 slides in to x -24 and shows chapter 1's 1234 points; Level3 is enabled by
        // progress and Level4 is disabled.
        Assert.Equal(-24, Steps.X("Buttons/Level1"));
        Assert.Equal("1234", Steps.Text("Buttons/textPointsLevel1"));
        var state = (string level) => Steps.Go("Buttons/" + level).GetComponent<UIButton>().controlState;
        Assert.True(state("Level3") != UIButton.CONTROL_STATE.DISABLED && state("Level4") == UIButton.CONTROL_STATE.DISABLED);
        // The hotspot opens only the piano popup; Back hides the help background and its popups,
        // and reopening help starts on the first board, without help2a.
        Game.Run("click Buttons/Back", "wait 1", "click Buttons/Help_", "wait 1", "click HelpIPadBkg/klawisz.png", "wait 0.1");
        Assert.True(Steps.Shown("HelpIPadEn/popPiano") && !Steps.Shown("HelpIPadEn/popPoints"));
        Game.Run("click Buttons/Back", "wait 1");
        Assert.False(Steps.Shown("Buttons/HelpIPadBkg") || Steps.Shown("HelpIPadEn/popPiano"));
        Game.Run("click Buttons/Help_", "wait 1");
        Assert.True(Steps.Shown("Buttons/HelpIPadBkg") && !Steps.Shown("Buttons/help2a"));
        // Returning from Credits shows the pins one by one: at 0.75 s only the first, 3.25 s later
        // all six.
        Game.Run("click Buttons/Back", "wait 1", "click Buttons/Credits", "wait 1", "click Buttons/Back", "wait 0.75");
        Assert.True(Steps.Shown("Buttons/Pinezka1") && !Steps.Shown("Buttons/Pinezka2"));
        Game.Run("wait 3.25");
        Assert.All(Enumerable.Range(1, 6), i => Assert.True(Steps.Shown("Buttons/Pinezka" + i)));
        Game.Run("click Buttons/OnePlayer", "wait 1", "click Buttons/NewGame", "wait 1", "click Buttons/DiffHard");
        Assert.True(Steps.In("FranceVersus", 1));
        Assert.Equal(2, PlayerPrefs.GetInt("Difficulty"));
    }

    [Fact]
    public void Job20_SmallScriptsPinsBackgroundMovieAnimationSoundsPathShakeAndLabelsFacingTheCamera()
    {
        Steps.Menu();
        // The menu background is a MovieTexture on a GUITexture and plays without any input.
        Assert.True(((MovieTexture)Steps.Go("BackgroundMovie").guiTexture.texture).isPlaying);
        Assert.False(Steps.Shown("Buttons/Pinezka1"));
        // All six pins appear within 3.1 s; sending PinezkaDisactive to MainMenuAnim hides them
        // again.
        Game.Wait(3.1f);
        Assert.All(Enumerable.Range(1, 6), i => Assert.True(Steps.Shown("Buttons/Pinezka" + i)));
        Game.Run("send MainMenuAnim PinezkaDisactive 0");
        Assert.False(Steps.Shown("Buttons/Pinezka1"));

        // The restart resets Log, so the sound and exception checks below see only the France run.
        Steps.Start();
        PlayerPrefs.SetInt("SceneToLoad", 3);
        Assert.True(Steps.In("France"));
        // A single shake prints exactly one animSfx0 sound line, and no exception is printed.
        Game.Run("wait 1.5", "send Path2 PlayShakeAnimation true", "wait 1");
        var log = Steps.Log.ToString();
        Assert.Single(log.Split('\n'), l => l.TrimEnd() == "Sound: animSfx0");
        Assert.DoesNotContain("Exception", log);
        var path = Game.Find<NoteEmitter>().notePaths[2].animationComponent;
        Assert.True(path.isPlaying);
        // StopShakeAnimation halts the path's animation within 0.4 s.
        Game.Run("send Path2 StopShakeAnimation", "wait 0.4");
        Assert.False(path.isPlaying);

        Steps.Start();
        PlayerPrefs.SetInt("SceneToLoad", 20);
        Assert.True(Steps.In("Globe"));
        var labels = Game.Find<LookAtCamera>();
        // With the camera turned to 90 degrees yaw, every label copies its rotation within 0.1 s.
        labels.cam.rotation = Quaternion.Euler(0, 90, 0);
        Game.Wait(0.1f);
        Assert.All(labels.objectArray, t => Assert.Equal(labels.cam.rotation, t.rotation));
    }
}
