/*
 * Builds the object hierarchies of the splash, loader, main menu and globe scenes, plus the extras
 * every level gets, creating objects through Blank and then letting Blank.Fill give placeholders
 * to references still left null. Each public method builds one scene from nothing, and
 * Scenes.Register passes these methods to Host as scene builders. Many arrays are sized and named
 * from GameMainMenu's private nested enums, so element i is always the enum's i-th member name.
 * Explicit assignments come before each Fill call, and later steps read the objects Fill created.
 * TripPath receives the globe clips' events and moves the trip along x.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The splash, scene 0 (Loader), scene 1 (MainMenu) and the Globe, built in code as the scenes held them.
static class MenuScenes
{
    /// <summary>
    /// Keeps the Stage values that are odd and stores their names in enum order. Scenes.Register
    /// builds a playable level for odd indices and a versus scene for even ones, so this is the
    /// list of playable chapters that the gallery and the globe labels use; for example, 3 passes
    /// and 4 does not.
    /// </summary>
    static readonly string[] chapters = Enum.GetValues<Enums.Stage>().Where(s => (int)s % 2 == 1).Select(s => s.ToString()).ToArray();

    /// <summary>
    /// T is appended after `more`, so the extra components are added first; for example,
    /// BoxCollider and MeshRenderer exist before BrodcastCollider is added.
    /// </summary>
    static T Add<T>(string name, Transform parent = null, params Type[] more) where T : Component =>
        Blank.Make(name, parent, more.Append(typeof(T)).ToArray()).GetComponent<T>();

    /// <summary>
    /// The BoxCollider is what Commands.Click checks for being disabled, and BrodcastCollider is
    /// what receives the OnMouseDown and OnMouseUp messages.
    /// </summary>
    static BrodcastCollider Button(string name, Transform parent) => Add<BrodcastCollider>(name, parent, typeof(BoxCollider), typeof(MeshRenderer));

    // The member names of one of GameMainMenu's private enums, in order.
    static string[] Names(string e) => Enum.GetNames(typeof(GameMainMenu).GetNestedType(e, BindingFlags.NonPublic));

    /// <summary>
    /// Makes one button per enum member, named after that member and parented under the board, so
    /// button i matches the enum's i-th name.
    /// </summary>
    static BrodcastCollider[] Buttons(string e, GameObject board) => Names(e).Select(n => Button(n, board.transform)).ToArray();

    /// <summary>
    /// The AudioSource is added before the Camera. The MainCamera tag is how Unity's Camera.main
    /// finds this camera.
    /// </summary>
    static Camera MainCamera(Transform parent = null)
    {
        var cam = Add<Camera>("Main Camera", parent, typeof(AudioSource));
        cam.gameObject.tag = "MainCamera";
        return cam;
    }

    /// <summary>
    /// Sets the mode, the camera and the layer name before Fill, so that Fill only makes
    /// placeholders, as children of Movie, for the references still null.
    /// </summary>
    static TexturePlayback Movies(Camera cam)
    {
        var tp = Add<TexturePlayback>("Movie", null, typeof(MeshFilter), typeof(MeshRenderer));
        tp.moviePlayback = TexturePlayback.MoviePlayback.UnityMovieTexturePlayback;
        tp.usedCamera = cam;
        tp.defaultLayerMaskName = "Default";
        return Blank.Fill(tp);
    }

    /// <summary>
    /// The camera is made first so the movie screen can be bound to it.
    /// </summary>
    public static void Splash()
    {
        Movies(MainCamera());
        Blank.Fill(Add<LORVOZALogo>("LORVOZALogo"));
    }

    /// <summary>
    /// Fill gives GCManager's animSfx array three placeholder elements. Any other array on it is
    /// left as it was.
    /// </summary>
    public static void Loader()
    {
        Add<SceneLoader>("SceneLoader");
        Blank.Fill(Add<GCManager>("GCManager"), ("animSfx", 3));
    }

    /// <summary>
    /// The camera comes first because Movies needs it. BoardMenu and TweenedMenu then build the two
    /// menu systems side by side.
    /// </summary>
    public static void MainMenu()
    {
        var cam = MainCamera();
        Add<ManagePoints>("ManagePoints").isInternet = true;
        Add<Animate>("Animate");
        Movies(cam);
        Blank.Fill(Add<Multiplayer>("Multiplayer", null, typeof(NetworkView)));
        var movie = Add<PlayMovieScript>("BackgroundMovie", null, typeof(GUITexture));
        // `as` gives null when the loaded asset is missing or is not a MovieTexture, and the
        // texture is then null.
        movie.guiTexture.texture = Resources.Load("Movies/Splash") as MovieTexture;
        BoardMenu();
        TweenedMenu();
    }

    // GameMainMenu: its boards, backgrounds and buttons in its enums' order, MenuPiano on the input board.
    static void BoardMenu()
    {
        // MenuPiano is made first so that its Start (which gives the bonus notes their letters) runs before
        // GameMainMenu.Start switches the input board off.
        var piano = Add<MenuPiano>("MenuPiano");
        // Fill runs on each Key before the AddClip calls, so that animation and blurAnimation, if
        // they were null, are already placeholder components when the clips are added.
        piano.keys = Enumerable.Range(0, 7).Select(i =>
        {
            var b = Button("Key" + i, piano.transform);
            var k = Blank.Fill(new MenuPiano.Key { brodcastCollider = b }, b.transform);
            k.animation.AddClip(Blank.Clip("Press", 0.2f), "Press");
            k.blurAnimation.AddClip(Blank.Clip("BlurOn", 0.2f), "BlurOn");
            k.blurAnimation.AddClip(Blank.Clip("BlurOff", 0.2f), "BlurOff");
            return k;
        }).ToArray();
        var menu = Add<GameMainMenu>("GameMainMenu");
        menu.audioSource = Add<AudioSource>("Music", menu.transform);
        menu.audioSource.clip = new AudioClip { name = "MenuMusic" };
        menu.audioSource.Play();
        // Board(n) finds a board by its member name through the same enum order; for example,
        // Board("Help") is boards[index of "Help"]. A name missing from the enum gives index -1,
        // which throws.
        var boards = Names("MenuBorads").Select(n => Blank.Make(n, menu.transform)).ToArray();
        GameObject Board(string n) => boards[Array.IndexOf(Names("MenuBorads"), n)];
        menu.menuBoards = boards;
        menu.menuBackgrounds = Names("MenuBackgrounds").Select(n => Blank.Make(n, menu.transform, typeof(MeshRenderer))).ToArray();
        // Each button array pairs one enum with the board of the same name, and its buttons become
        // that board's children in enum order.
        menu.mainButtons = Buttons("MainBoardButtons", Board("Main"));
        menu.competitionButtons = Buttons("CompetitionBoardButtons", Board("Competition"));
        menu.chapterSelectButtons = Buttons("ChapterSelectBoardButtons", Board("ChapterSelect"));
        menu.creditsButtons = Buttons("CreditsBoardButtons", Board("Credits"));
        menu.helpButtons = Buttons("HelpBoardButtons", Board("Help"));
        menu.playButtons = Buttons("PlayBoradButtons", Board("Play"));
        menu.newGameDifficultyButtons = Buttons("NewGameDifficultyBoardButtons", Board("NewGameDifficulty"));
        menu.movieSelectButtons = Buttons("MovieSelectBoardButtons", Board("MovieSelect"));
        menu.inputOptionsButtons = Buttons("InputOptionsBoardButtons", Board("InputOptions"));

        // The cover and the Points text are set before Fill, so Fill keeps them and fills only
        // what is still null.
        menu.chapterButtons = Names("ChapterButtons").Select(n =>
        {
            var b = Button(n, Board("ChapterSelect").transform);
            return Blank.Fill(new GameMainMenu.ChapterButton { brodcastCollider = b, cover = Blank.Make("Cover", b.transform, typeof(MeshRenderer)), text = Add<SpriteText>("Points", b.transform) }, b.transform);
        }).ToArray();

        // The 8-second Credits clip has no events; it only gives the credits roll a clip with that
        // name.
        menu.creditsAnimation = Add<Animation>("CreditsRoll", Board("Credits").transform);
        menu.creditsAnimation.AddClip(Blank.Clip("Credits", 8), "Credits");

        var help = Board("Help").transform;
        menu.singleHelpBoards = Names("SingleHelpBoards").Select(n => Blank.Make(n, help, typeof(MeshRenderer))).ToArray();
        // Only help page 0 gets buttons. For each button, a popup child with its own Close button
        // is made, so popup i pairs with button i.
        var page0 = menu.singleHelpBoards[0].transform;
        menu.singleHelp0Buttons = Buttons("SingleHelp0Buttons", page0.gameObject);
        menu.singleHelp0PopupButtons = Names("SingleHelp0Buttons").Select(n => Button("Close", Blank.Make(n + "Popup", page0, typeof(MeshRenderer)).transform)).ToArray();

        // The gallery: three chapters a page, each with its Intro, Finisher and Outro.
        menu.movieSelectBoards = Enumerable.Range(0, 3).Select(i => Blank.Make("Page" + i, Board("MovieSelect").transform)).ToArray();
        // Chapter i goes on page i / 3; for example, chapter index 4 lands on page 1. The three
        // pages therefore hold nine chapters at most. Each movieName is the chapter's name
        // followed by Intro, Finisher or Outro.
        menu.movieSelection = chapters.Select((c, i) =>
        {
            var group = Blank.Make(c, menu.movieSelectBoards[i / 3].transform).transform;
            return new GameMainMenu.MovieSelection
            {
                levelName = c,
                movieButtons = new[] { "Intro", "Finisher", "Outro" }.Select(m =>
                {
                    var b = Button(m, group);
                    return new GameMainMenu.MovieButton { movieName = c + m, brodcastCollider = b, questionMark = Add<MeshRenderer>("QuestionMark", b.transform) };
                }).ToArray()
            };
        }).ToArray();

        // The piano moves under the InputOptions board only after its keys exist. Fill(menu) comes
        // last so it only supplies the fields that are still null.
        piano.transform.parent = Board("InputOptions").transform;
        Blank.Fill(menu);
    }

    // MainMenu (on Buttons): the tweened menu; its transforms carry UIButtons wired to its methods.
    static void TweenedMenu()
    {
        // The fields are looked up on Buttons but set on mm, so mm must be a Buttons. GetField
        // sees public fields only, and a missing name returns null and throws.
        var mm = Add<MainMenu>("Buttons");
        var t = mm.transform;
        var f = typeof(Buttons);
        void Set(string field, object value) => f.GetField(field).SetValue(mm, value);

        // The help screen: hotspots named as ShowPopup expects; each popup under HelpIPadEn with its exit.
        mm.HelpIPadBkg = Blank.Make("HelpIPadBkg", t, typeof(MeshRenderer)).transform;
        mm.HelpIPadEn = Blank.Make("HelpIPadEn", t, typeof(MeshRenderer)).transform;
        // Seven hotspots are made as buttons under HelpIPadBkg, each stored in the named field.
        foreach (var (field, name) in new[] { ("bonus", "perfect.png"), ("score", "score.png"), ("pianoKey", "klawisz.png"), ("gameBar", "pasek.png"), ("multiplier", "nutki.png"), ("pause", "pauza.png"), ("pianoString", "struna.png") })
            Set(field, Button(name, mm.HelpIPadBkg));
        var pops = new[] { "popMessages", "popPoints", "popPiano", "popPower", "popMultiplier", "popPause", "popStrings" };
        // Popup i gets exit button i + 1; for example, popMessages gets exitBtn1 and popStrings
        // gets exitBtn7.
        for (int i = 0; i < pops.Length; i++)
        {
            var pop = Blank.Make(pops[i], mm.HelpIPadEn, typeof(MeshRenderer)).transform;
            Set(pops[i], pop);
            Set("exitBtn" + (i + 1), Button("exit.png", pop));
        }

        // The title map: its default clip shows the pins one by one (MainMenuFunctions), again each time the map is made active.
        mm.MainMenuAnim = Blank.Make("MainMenuAnim", t, typeof(MeshRenderer), typeof(Animation), typeof(MainMenuFunctions));
        // Six events fire at 0.5, 1.0 and so on up to 3.0 s, passing 0 to 5 to PinezkaActive,
        // inside a 4-second clip.
        var pins = Blank.Clip("Pins", 4, Enumerable.Range(0, 6).Select(i => (0.5f + i * 0.5f, "PinezkaActive", (object)i)).ToArray());
        mm.MainMenuAnim.animation.clip = pins;
        mm.MainMenuAnim.animation.Play();
        // Fill runs after the explicit sets. The loop below casts the fields it lists to Transform
        // and uses them, so it depends on Fill having created them.
        Blank.Fill(mm);

        // UIButtons wired to their methods, each placed where its board is closed (X as the move* methods slide it).
        foreach (var (field, method, x) in new[] {
            ("OnePlayer", "OnePlayerEvent", 0), ("TwoPlayers", "TwoPlayersEvent", 0), ("Competition", "CompetitionEvent", 0), ("ChapterSelect", "ChapterSelectEvent", 0),
            ("Credits", "CreditsEvent", 0), ("Help_", "HelpEvent", 0), ("NewGame", "btnNewGame", 80), ("Continue", "btnContinue", 130),
            ("DiffNormal", "btnDiffNormal", 110), ("DiffHard", "btnDiffHard", 90), ("DiffChopin", "btnDiffChopin", 60),
            ("Level1", "btnChapter1", 80), ("Level2", "btnChapter2", 80), ("Level3", "btnChapter3", 80), ("Level4", "btnChapter4", 80), ("Level5", "btnChapter5", 80),
            ("Level6", "btnChapter6", 80), ("Level7", "btnChapter7", 80), ("Level8", "btnChapter8", 80), ("Level9", "btnChapter9", 80), ("Level10", "", 80),
            ("Create", "btnCreate", 80), ("Connect", "btnConnect", 130), ("Disconnect", "btnDisconnect", 160), ("PlayDuel", "movePlayDuelEvent", 160),
            ("BackDuel", "DuelChapterBackOff", 80), ("BackDiff", "DifficultyBackOff", 60), ("helpNext", "ChangeHelpScreensForvard", 100),
            ("helpPrevious", "ChangeHelpScreensBackward", -100), ("Back", "Start", 60), ("TwitterBtn", "btnTweeter", 130), ("FacebookBtn", "btnFacebook", 110),
            ("SetMail", "btnSetEmail", 60), ("EnterEmail", "btnEnterEmail", 120), ("TopScore", "btnTopScore", 0), ("YourTop", "btnYourTop", 0), ("Sync", "btnSync", 0) })
        {
            // Each button's transform is placed at its x; for example, NewGame sits at 80 and
            // helpPrevious at -100. A UIButton is then added that calls the named method on mm.
            var tr = (Transform)f.GetField(field).GetValue(mm);
            tr.localPosition = new Vector3(x, 0, 0);
            var b = tr.gameObject.AddComponent<UIButton>();
            b.scriptWithMethodToInvoke = mm;
            b.methodToInvoke = method;
        }
        // These fixed x positions are also what Commands.Look prints as x=.
        mm.CreditsText.localPosition = new Vector3(60, 0, 0);
        mm.IPlabel.localPosition = new Vector3(130, 0, 0);
        mm.FeLogo.transform.localPosition = new Vector3(29, 0, 0);
        // textPointsLevel1 through textPointsLevel10 each get a SpriteText, so Look can show their
        // text.
        for (int i = 1; i <= 10; i++) ((Transform)f.GetField("textPointsLevel" + i).GetValue(mm)).gameObject.AddComponent<SpriteText>();
        mm.IPlabel.gameObject.AddComponent<UITextField>();
    }

    /// <summary>
    /// The camera is a child of the trip, so moving the trip carries the camera with it.
    /// </summary>
    public static void Globe()
    {
        var trip = Add<Animation>("Trip", null, typeof(TripPath));
        var cam = MainCamera(trip.transform);
        // cam.audio is the AudioSource that MainCamera adds.
        cam.audio.clip = new AudioClip { name = "GlobeMusic" };
        var globe = Add<Globe>("Globe");
        globe.camAnim = trip;
        // The stand-in's clips have no curves: events move the trip along x (westward trips 3 and 7 go left).
        for (int i = 1; i <= 7; i++)
        {
            // Trips 3 and 7 run with dir -1.
            float dir = i == 3 || i == 7 ? -1 : 1;
            // There are 31 events, one every 0.1 s from 0 to 3.0, each calling At(dir * k * 0.1).
            // Trip 1 therefore ends at x = 3 and trip 3 at x = -3.
            var clip = Blank.Clip("trip_" + i + "_Anim", 3, Enumerable.Range(0, 31).Select(k => (k * 0.1f, "At", (object)(dir * k * 0.1f))).ToArray());
            trip.AddClip(clip, clip.name);
        }
        // The trail hangs on Karoca, which rides on the trip.
        globe.karoca = Blank.Make("Karoca", trip.transform, typeof(MeshRenderer)).transform;
        globe.lrend = Add<LRend>("Trail", globe.karoca);
        globe.lrend.lookAtObj = Blank.Make("Earth", null, typeof(MeshRenderer)).transform;
        globe.lrend.example = Blank.Make("Segment", null, typeof(MeshRenderer));
        globe.lrend.lineSegmentContainer = Blank.Make("Line", null);
        var labels = Add<LookAtCamera>("Labels");
        // One label is made per playable chapter, in the same order as the gallery.
        labels.objectArray = chapters.Select(c => Blank.Make(c, labels.transform, typeof(MeshRenderer)).transform).ToArray();
        labels.cam = cam.transform;
    }

    // Added to every level: an animation whose events play GCManager's clips (one with a bad id).
    public static void LevelExtras()
    {
        // The 2-second clip calls playSound with the int argument 0 at 0.5 s, and it plays as soon
        // as the level is built.
        var sfx = Add<AnimationSFXPlayer>("SfxAnimation", null, typeof(Animation));
        var clip = Blank.Clip("Sfx", 2, (0.5f, "playSound", 0));
        sfx.animation.AddClip(clip, clip.name);
        sfx.animation.Play(clip.name);
    }
}

// Moves the globe's trip to x (the stand-in's trip clips call it in place of a curve).
public class TripPath : MonoBehaviour
{
    /// <summary>
    /// Sets only x from the event's argument and puts y and z back to 0.
    /// </summary>
    void At(float x) => transform.localPosition = new Vector3(x, 0, 0);
}

