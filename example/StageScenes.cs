/*
 * Builds the stage scenes in code: Versus makes the intro screen that names the next scene to
 * load, and Level makes a playable level with its piano, note emitter, note pools, parallax stage
 * and game GUI. Level reads the two charts from files in Data and turns them into event clips on
 * the emitter's Animation, and the note counts Chart returns feed the GUI. Path clips, whose
 * events fire at set fractions of the note's travel time, are shared by every note in the pools.
 * References are assigned before each Blank.Fill call, and later code gives the placeholders Fill
 * created the components or parents they need. Level looks up the opponent in Opponents, so it
 * only handles stages listed there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using UnityEngine;
using Enums;

// Scenes 2..19: each chapter's versus scene (even) and its playable level (odd).
public static class StageScenes
{
    // The figures: Chopin is figure1 (FunkyChopin in New York), the opponent figure2.
    static readonly Dictionary<Stage, Type> Opponents = new()
    {
        [Stage.France] = typeof(JarryFigure), [Stage.Jamaica] = typeof(BobFigure), [Stage.WildWest] = typeof(CowboyFigure),
        [Stage.NewYork] = typeof(NeNFigure), [Stage.Japan] = typeof(OtakuFigure), [Stage.Moscow] = typeof(VasilyFigure),
        [Stage.Ireland] = typeof(TheGooseberriesFigure), [Stage.Warsaw] = typeof(MasterMindX0Figure), [Stage.Warsaw2] = typeof(MasterMindX1Figure),
    };

    // The zones a note passes on its path, at fixed fractions of noteBezierTime; Drop at the end.
    static readonly string[] Zones = { "EnterKey_PreGood", "PreExcellent", "Perfect", "PostExcellent", "PostGood", "ExitKey", "Drop" };

    /// <summary>
    /// The versus scene names the scene registered for the next Stage value; for example, the
    /// versus at scene 2 loads stage 3 and its intro "&lt;stage 3 name&gt;Intro".
    /// </summary>
    public static void Versus(Stage stage)
    {
        string level = (stage + 1).ToString();
        Movie(MainCamera());
        Blank.Make("Animate", null, typeof(Animate));
        var fade = Blank.Make("FadePlane", null, typeof(MeshRenderer));
        var va = Blank.Make("VersusAnimation", null, typeof(VersusAnimation), typeof(AudioSource)).GetComponent<VersusAnimation>();
        va.stageToLoadName = level;
        va.stageIntroName = level + "Intro";
        // va.audio is the AudioSource added to the same object.
        va.audioSource = va.audio;
        va.fadePlaneMaterial = fade.renderer.material;
        va.announcement = new AudioClip { name = "Fight", length = 2f };
        va.sfx = new AudioClip { name = "Whoosh", length = 0.5f };
        Blank.Fill(va);
        // These four transforms come from Fill. Each gets a MeshRenderer, and the two figures also
        // get a Sprite whose rectangle is 256 by 512.
        foreach (var t in new[] { va.frederic, va.opponent, va.vs, va.songTitle })
            t.gameObject.AddComponent<MeshRenderer>();
        foreach (var t in new[] { va.frederic, va.opponent })
            t.gameObject.AddComponent<Sprite>().frame.textureRect = new Rect(0, 0, 256, 512);
    }

    public static void Level(Stage stage)
    {
        // Camera is added before AudioSource. The camera then gets orthographic size 12 and is
        // placed at (6, 3, -10).
        var main = MainCamera(typeof(AudioSource));
        main.camera.orthographicSize = 12;
        main.transform.localPosition = new Vector3(6, 3, -10);
        Blank.Make("GUICamera", null, typeof(Camera)).camera.orthographicSize = 10;
        Movie(main);
        Blank.Make("Animate", null, typeof(Animate));
        Blank.Make("ScoreEmitter", null, typeof(ScoreEmitter));
        // SoundEffects' fakeSounds array gets seven placeholder elements.
        Blank.Fill(Blank.Make("SoundEffects", null, typeof(SoundEffects)).GetComponent<SoundEffects>(), ("fakeSounds", 7));
        Blank.Make("ManagePoints", null, typeof(ManagePoints));
        Blank.Fill(Blank.Make("Multiplayer", null, typeof(Multiplayer), typeof(NetworkView)).GetComponent<Multiplayer>());
        Blank.Make("NetworkScoreUpdate", null, typeof(NetworkScoreUpdate), typeof(NetworkView));

        // The piano: seven keys, each a collider with its press animation, mesh and letter.
        var piano = Blank.Make("Piano", null, typeof(Piano)).GetComponent<Piano>();
        piano.keys = new Piano.Key[7];
        for (int i = 0; i < 7; i++)
        {
            var k = Blank.Make("Key" + i, piano.transform, typeof(BoxCollider), typeof(BrodcastCollider), typeof(Animation), typeof(MeshRenderer));
            // Each Key's fields are set directly from the components made on the line above,
            // without Fill.
            piano.keys[i] = new Piano.Key { id = i, brodcastCollider = k.GetComponent<BrodcastCollider>(), animation = k.animation,
                mesh = k.GetComponent<MeshRenderer>(), charText = Blank.Make("Letter", k.transform, typeof(SpriteText)).GetComponent<SpriteText>() };
            // The keys are laid out as x = 2i - 6, so key 0 sits at -6, key 3 at 0 and key 6 at 6.
            k.transform.localPosition = new Vector3(2 * i - 6, 0, 0);
        }

        // The note emitter: the two charts on its Animation, the music, Synchronizer beside it.
        var go = Blank.Make("NoteEmitter", null, typeof(NoteEmitter), typeof(Synchronizer), typeof(AudioSource));
        var ne = go.GetComponent<NoteEmitter>();
        // Both charts become clips on the same Animation, and the returned note counts go to the
        // GUI below.
        var normal = Chart(go.animation, "NormalMusicEvents");
        var hard = Chart(go.animation, "HardMusicEvents");
        var sync = go.GetComponent<Synchronizer>();
        // The Synchronizer and the NoteEmitter share one AudioSource.
        sync.musicAudioSource = ne.musicAudioSource = go.audio;
        sync.noteEmitterAnimation = go.animation;
        // A chart clip's length is its last event time, so the music clip is as long as the longer
        // chart; for example, 90 s and 95 s give 95 s.
        go.audio.clip = new AudioClip { name = stage + "Music", length = Math.Max(go.animation["NormalMusicEvents"].length, go.animation["HardMusicEvents"].length) };
        ne.notePaths = new NotePath[7];
        for (int i = 0; i < 7; i++)
        {
            // The shake's sound event shows when a path shakes.
            var p = ne.notePaths[i] = Blank.Make("Path" + i, go.transform, typeof(NotePath), typeof(Animation), typeof(AnimationSFXPlayer)).GetComponent<NotePath>();
            p.lineRenderer = p.GetComponent<LineRenderer>();
            p.animationComponent = p.animation;
            // The shake clip calls playSound with the int argument 2 at time 0.
            p.animation.AddClip(Blank.Clip("Shake", 0.3f, (0f, "playSound", 2)), "Shake");
        }
        // Makes seven path clips named "0" to "6". Zone z fires at (0.70 + 0.05z) of
        // noteBezierTime; with a time of 2 s, for example, EnterKey_PreGood fires at 1.4 s,
        // Perfect at 1.6 s and Drop at 2.0 s. A null argument leaves the event without a
        // parameter.
        var paths = Enumerable.Range(0, 7).Select(i => Blank.Clip(i.ToString(), ne.noteBezierTime,
            Zones.Select((f, z) => (ne.noteBezierTime * (0.7f + 0.05f * z), f, (object)null)).ToArray())).ToArray();
        // The bonus note's move calls ConnectDelegate at 0.1 s and Drop at 3 s.
        var bonusMove = Blank.Clip("BonusMove", 3f, (0.1f, "ConnectDelegate", null), (3f, "Drop", null));
        // Normal notes get pools of five, and every other kind gets pools of two. Each note
        // carries all seven path clips.
        ne.normalWhiteNotes = Pool<NormalNote>(go, "NormalWhite", 5, paths);
        ne.normalBlackNotes = Pool<NormalNote>(go, "NormalBlack", 5, paths);
        ne.longWhiteNotes = Pool<LongNote>(go, "LongWhite", 2, paths);
        ne.longBlackNotes = Pool<LongNote>(go, "LongBlack", 2, paths);
        ne.slideWhiteNote = Pool<SlideNote>(go, "SlideWhite", 2, paths);
        ne.slideBlackNote = Pool<SlideNote>(go, "SlideBlack", 2, paths);
        ne.bonusNotes = Pool<BonusNote>(go, "Bonus", 2, bonusMove);

        // The stage: camera bounds (the camera starts outside them), two parallax plans, and an NPC
        // (its clip's sound event shows when it plays) that the stage animation calls by name.
        var scene = Blank.Make("Scene", null, typeof(Scene), typeof(Animation)).GetComponent<Scene>();
        var npc = Blank.Make("Dancer", scene.transform, typeof(Animation), typeof(MeshRenderer), typeof(AnimationSFXPlayer)).animation;
        npc.clip = Blank.Clip("Dance", 1f, (0.5f, "playSound", 1));
        // Plan ranges of 2 and 6 give x bounds of ±2 and ±6, with y a quarter of that.
        scene.planList = new() { Plan(scene, "Background", 2), Plan(scene, "Foreground", 6) };
        // There are two camera points; the first moves for 2 s and stays 10 s, the second moves
        // for 2 s and stays 16 s.
        scene.pointList = new() { new Scene.Point(new Vector2(-1, 0), 8) { moveDuration = 2, stayDuration = 10 }, new Scene.Point(new Vector2(1, 0), 6) { moveDuration = 2, stayDuration = 16 } };
        scene.NPCAnimationArray = new[] { npc };
        scene.NPCList = new() { new Scene.NPC(npc) };
        scene.sceneCamera = main.camera;
        scene.sceneCameraTransfigure = main.transform;
        scene.sceneTransfigure = scene.transform;
        // The camera size stays between 5 and 10. The two position boxes apply at the smallest and
        // at the largest size.
        scene.sceneCameraSize = new Scene.FloatMinMax { minValue = 5, maxValue = 10 };
        scene.sceneCameraPositionMinSize = new Scene.Vector2MinMax { minValue = new Vector2(-4, -2), maxValue = new Vector2(4, 2) };
        scene.sceneCameraPositionMaxSize = new Scene.Vector2MinMax { minValue = new Vector2(-1, 0), maxValue = new Vector2(1, 0) };
        scene.clampSceneCamera = scene.clampScenePlans = true;
        // The 30-second Stage clip calls PlayNPCClip("Dancer") at 5, 12 and 20 s. It is the
        // default clip and is also added under the name "Stage" so it can be played by name.
        scene.animation.clip = Blank.Clip("Stage", 30f, (5f, "PlayNPCClip", "Dancer"), (12f, "PlayNPCClip", "Dancer"), (20f, "PlayNPCClip", "Dancer"));
        scene.animation.AddClip(scene.animation.clip, "Stage");
        ne.sceneAnimation = scene.animation;

        // The GUI: score, bars, multiplier, popups with their buttons, the special prompt, the figures.
        var gui = Blank.Make("GameGUI", null, typeof(GameGUI)).GetComponent<GameGUI>();
        // Player one is FunkyChopin in the NewYork stage and Chopin in every other stage.
        gui.figure1 = Figure(stage == Stage.NewYork ? typeof(FunkyChopinFigure) : typeof(ChopinFigure));
        gui.figure2 = Figure(Opponents[stage]);
        gui.normalNoteCount = normal;
        gui.hardNoteCount = hard;
        gui.maxNormalScore = 25000;
        gui.maxHardScore = 45000;
        gui.fadePlaneObject = Blank.Make("FadePlane", null, typeof(MeshRenderer));
        gui.fadePlaneMaterial = gui.fadePlaneObject.renderer.material;
        // The fade plane starts inactive, together with its children.
        gui.fadePlaneObject.SetActiveRecursively(false);
        // Each named array is sized and filled, while the other null references get single
        // placeholders.
        Blank.Fill(gui, ("specialBackgroungs", 2), ("multiplierXOnArray", 4), ("winPopupStars", 3), ("losePopupStars", 3),
            ("specialsEvents", 1), ("achievementsIcon", 2));
        // GameGUI.Start moves the score's and the multiplier's holders to the screen's left edge.
        gui.totalScoreSpriteText.transform.parent = Blank.Make("Score", gui.transform).transform;
        var multiplier = Blank.Make("Multiplier", gui.transform).transform;
        // The multiplier images move under one Multiplier holder and start disabled.
        foreach (var m in gui.multiplierXOnArray)
        {
            m.transform.parent = multiplier;
            m.enabled = false;
        }
        foreach (var s in gui.specialBackgroungs) s.gameObject.AddComponent<Animation>();
        foreach (var a in gui.achievementsIcon) a.AddComponent<MeshRenderer>();
        // specialsEvents[0] starts with zero x and y scale.
        gui.specialsEvents[0].localScale = new Vector3(0, 0, 1);
        gui.playPauseButton.scriptWithMethodToInvoke = gui;
        gui.playPauseButton.methodToInvoke = "PlayPauseButtonAction";
        // For each popup, its stars and texts move under it. The win popup alone gets Next, and
        // both popups get PlayAgain and MainMenu.
        foreach (var (popup, stars, texts) in new[] {
            (gui.winPopup, gui.winPopupStars, new Component[] { gui.winChopin, gui.winNotification, gui.winTotalScoreSprite, gui.winAccuracy, gui.winComboAmount }),
            (gui.losePopup, gui.losePopupStars, new Component[] { gui.loseChopin, gui.loseNotification, gui.loseTotalScoreSprite, gui.loseAccuracy, gui.loseComboAmount }) })
        {
            foreach (var c in stars.Concat(texts)) c.transform.parent = popup;
            if (popup == gui.winPopup) Button(popup, "Next", gui, "NextButtonAction");
            Button(popup, "PlayAgain", gui, "PlayAgainButtonAction");
            Button(popup, "MainMenu", gui, "MainMenuButtonAction");
        }
    }

    static GameObject MainCamera(params Type[] more)
    {
        // Camera comes first and then the extra components; the object is tagged MainCamera.
        var cam = Blank.Make("Main Camera", null, more.Prepend(typeof(Camera)).ToArray());
        cam.tag = "MainCamera";
        return cam;
    }

    // The movie screen (MovieTexture mode: the native QuickTime one is not rebuilt).
    static void Movie(GameObject camera)
    {
        var tp = Blank.Make("Movie", null, typeof(MeshFilter), typeof(MeshRenderer), typeof(AudioSource), typeof(TexturePlayback)).GetComponent<TexturePlayback>();
        tp.moviePlayback = TexturePlayback.MoviePlayback.UnityMovieTexturePlayback;
        tp.defaultLayerMaskName = "Default";
        tp.usedCamera = camera.camera;
        // The movie texture's sound plays through the AudioSource on the same object.
        tp.movieTextureAudioSource = tp.audio;
    }

    // A chart file (lines "time function [argument]") as a clip of events on the emitter; returns its note count.
    static int Chart(Animation animation, string name)
    {
        // Lines with fewer than two tokens are skipped. For example, "12.5 ReleaseNormalNote 3"
        // becomes an event at 12.5 s calling ReleaseNormalNote with the int 3.
        var events = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Data", name + ".txt"))
            .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(p => p.Length > 1)
            .Select(p => (float.Parse(p[0], CultureInfo.InvariantCulture), p[1], p.Length > 2 ? (object)int.Parse(p[2]) : null)).ToArray();
        // The clip ends at the last event. A chart with no valid lines makes Max throw.
        var clip = Blank.Clip(name, events.Max(e => e.Item1), events);
        // Each event's int is also stored as its float, so a method taking either kind gets the
        // same value.
        foreach (var e in clip.events) e.floatParameter = e.intParameter; // ReleaseLongNote takes a float
        animation.AddClip(clip, name);
        // Only the three Release events count as notes.
        return events.Count(e => e.Item2 == "ReleaseNormalNote" || e.Item2 == "ReleaseLongNote" || e.Item2 == "ReleaseSlideNote");
    }

    // A pool of notes: the note script sits with its move animation (the path clips' events reach it),
    // the turning note is a child.
    static T[] Pool<T>(GameObject emitter, string name, int count, params AnimationClip[] moves) where T : Note
    {
        var pool = Blank.Make(name, emitter.transform);
        return Enumerable.Range(0, count).Select(i =>
        {
            // Each note's script shares its object with the Animation holding the move clips, so
            // the events in those clips reach the script.
            var n = Blank.Make(name + i, pool.transform, typeof(Animation), typeof(T)).GetComponent<T>();
            foreach (var m in moves) n.animation.AddClip(m, m.name);
            // parentAnimation and parentTransform are the note's own components. The turning part
            // is the child named "Note", which has a 0.25-second ScaleDown clip.
            n.parentAnimation = n.animation;
            n.parentTransform = n.transform;
            n.noteAnimation = Blank.Make("Note", n.transform, typeof(Animation), typeof(MeshRenderer)).animation;
            n.noteAnimation.AddClip(Blank.Clip("ScaleDown", 0.25f), "ScaleDown");
            n.noteTransform = n.noteAnimation.transform;
            // A bonus note also gets a clickable collider and a letter, both under its turning
            // child.
            if (n is BonusNote b)
            {
                var c = Blank.Make("Collider", b.noteTransform, typeof(BoxCollider), typeof(BrodcastCollider));
                b.boxCollider = c.GetComponent<BoxCollider>();
                b.noteBrodcastCollider = c.GetComponent<BrodcastCollider>();
                b.text = Blank.Make("Letter", b.noteTransform, typeof(SpriteText)).GetComponent<SpriteText>();
            }
            return Blank.Fill(n);
        }).ToArray();
    }

    /// <summary>
    /// For example, a range of 2 gives x from -2 to 2 and y from -0.5 to 0.5.
    /// </summary>
    static Scene.Plan Plan(Scene scene, string name, float range) => new Scene.Plan
    {
        transfigure = Blank.Make(name, scene.transform, typeof(MeshRenderer)).transform,
        minPosition = new Vector2(-range, -range / 4), maxPosition = new Vector2(range, range / 4),
    };

    static GameObject Figure(Type type)
    {
        // The object is named after the type without "Figure", so ChopinFigure becomes "Chopin".
        var go = Blank.Make(type.Name.Replace("Figure", ""), null, type);
        Blank.Fill((Component)go.GetComponent(type), ("Attacks", 2), ("Hits", 2));
        // The only children here are placeholders that Fill made, and each one carrying a Special
        // gets an Animation.
        foreach (Transform t in go.transform)
            if (t.GetComponent<Special>()) t.gameObject.AddComponent<Animation>();
        return go;
    }

    static void Button(Transform popup, string name, MonoBehaviour script, string method)
    {
        // The button calls the named method on the script by name when it is clicked.
        var b = Blank.Make(name, popup, typeof(UIButton), typeof(MeshRenderer)).GetComponent<UIButton>();
        b.scriptWithMethodToInvoke = script;
        b.methodToInvoke = method;
    }
}
