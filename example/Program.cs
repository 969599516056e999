/*
 * Runs the game without a window: Main reads flags from the arguments, registers every scene,
 * boots the splash, and then alternates between running commands from standard input and stepping
 * one frame. A background thread queues input lines so the main loop never blocks waiting for
 * input, and Commands.Frame keeps time at 60 frames a second. Commands turns text lines into key
 * presses, clicks, messages, field writes, waits and scene dumps, finding active GameObjects by
 * the end of their hierarchy path. Actions can be put off until the start of the next frame, which
 * is how a click's mouse-up follows its mouse-down. Errors in a command are printed and the loop
 * goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

// The Unity player's part: registers the scenes, boots the splash, steps frames at 60 a second
// and runs the commands read from standard input between frames.
static class Program
{
    static void Main(string[] args)
    {
        // The two flags are set before registration and boot, so the scene builders already see
        // them.
        SceneLoader.isDeveloper = args.Contains("--developer");
        Host.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        Scenes.Register(args.Contains("--demo"));
        Host.Boot(Scenes.Splash);

        var lines = new BlockingCollection<string>();
        // The thread is a background thread so it does not keep the process alive. At the end of
        // input it calls CompleteAdding.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        // The loop ends on a Host quit, on the quit command, or once input has closed and every
        // queued line has been taken.
        while (!Host.QuitRequested && !Commands.Quit && !lines.IsCompleted)
        {
            while (!Commands.Quit && !Host.QuitRequested && lines.TryTake(out var line)) Commands.Run(line);
            // Frames keep stepping even with no input, so game time moves on at 60 a second.
            if (!Commands.Quit) Commands.Frame();
        }
    }
}

public static class Scenes
{
    // Registers every scene with Host: 0 Loader, 1 MainMenu, the stages, then the Globe
    // (the demo has the first two chapters only, and the Globe at 6).
    public static void Register(bool demo)
    {
        SceneLoader.isDemo = demo;
        Host.RegisterScene(0, "Loader", MenuScenes.Loader);
        Host.RegisterScene(1, "MainMenu", MenuScenes.MainMenu);
        // The demo registers scenes 2 to 5 with the Globe at 6; the full game registers 2 to 19
        // with the Globe at 20.
        int last = demo ? 5 : 19;
        for (int i = 2; i <= last; i++)
        {
            // stage is declared inside the loop, so each lambda keeps its own value. For example,
            // scene 3 builds Level((Stage)3) and then LevelExtras, while scene 2 builds
            // Versus((Stage)2).
            var stage = (Enums.Stage)i;
            Host.RegisterScene(i, stage.ToString(), i % 2 == 0 ? () => StageScenes.Versus(stage) : () => { StageScenes.Level(stage); MenuScenes.LevelExtras(); });
        }
        Host.RegisterScene(last + 1, "Globe", MenuScenes.Globe);
    }

    public static void Splash() => MenuScenes.Splash();
}

public static class Commands
{
    public static bool Paced = true;
    public static bool Quit;
    /// <summary>
    /// These actions run at the start of the next Frame call; Click uses this to send a delayed
    /// OnMouseUp.
    /// </summary>
    static readonly List<Action> nextFrame = new();
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// Counts paced frames since the clock started; frame n is due at n / 60 s.
    /// </summary>
    static long frames;

    // One frame of 1/60 s; paced to the clock unless Paced is false.
    public static void Frame()
    {
        // Copying and clearing before running the actions means any action queued while they run
        // waits for the following frame.
        var due = nextFrame.ToArray();
        nextFrame.Clear();
        foreach (var a in due) a();
        if (Paced)
        {
            // For example, frame 120 is due at 2.0 s, so a clock reading of 1.99 s means a 10 ms
            // sleep. When the loop falls more than 0.5 s behind, frames is reset to the present so
            // that later frames do not rush to catch up.
            var wait = TimeSpan.FromSeconds(++frames / 60.0) - clock.Elapsed;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            else if (wait < TimeSpan.FromSeconds(-0.5)) frames = (long)(clock.Elapsed.TotalSeconds * 60);
        }
        // Host always steps by 1/60 s, paced or not.
        Host.Step(1 / 60f);
    }

    public static void Run(string line)
    {
        // Splits the line into at most three parts: the command, its first argument, and the rest.
        // For example, "write Board/Name hello world" gives the object "Board/Name" and the text
        // "hello world". A line starting with # is skipped.
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0 || parts[0].StartsWith("#")) return;
        string arg = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : null;
        // all is everything after the command word with its inner spaces kept, so type and click
        // receive names or text that contain spaces.
        string all = parts.Length > 1 ? line.Trim().Substring(parts[0].Length).Trim() : "";
        try
        {
            switch (parts[0])
            {
                // Key names are parsed ignoring case; an unknown name throws, and the error is
                // reported below.
                case "press": Host.KeyDown(Enum.Parse<KeyCode>(arg, true)); break;
                case "release": Host.KeyUp(Enum.Parse<KeyCode>(arg, true)); break;
                case "type": Host.Type(all); break;
                case "click": Click(all); break;
                case "write":
                    if (arg == "GUI") Host.GuiText = rest ?? "";
                    else Find(arg).GetComponent<UITextField>().Text = rest ?? "";
                    break;
                case "send":
                    // "send Obj M" sends M with null, "send Obj M 5" sends the int 5, and a method
                    // given two or more arguments goes through Call instead.
                    var sp = (rest ?? "").Split(' ', 2);
                    var go = Find(arg);
                    var args = sp.Length < 2 ? new string[0] : sp[1].Split(' ');
                    if (args.Length < 2) go.SendMessage(sp[0], args.Length == 0 ? null : Number(args[0]));
                    else Call(go, sp[0], args);
                    break;
                case "set":
                    var sf = (rest ?? "").Split(' ', 2);
                    // Every MonoBehaviour on the object that has a public field of this name gets
                    // the converted value; for example, "set Obj speed 2.5" gives a float field
                    // 2.5.
                    foreach (var c in Find(arg).GetComponents<MonoBehaviour>())
                        if (c.GetType().GetField(sf[0]) is FieldInfo fi) fi.SetValue(c, Convert.ChangeType(sf.Length > 1 ? sf[1] : "", fi.FieldType, CultureInfo.InvariantCulture));
                    break;
                case "wait":
                    // The seconds are turned into a rounded frame count, so 0.5 gives 30 frames.
                    // Frame is called directly, so pacing and deferred actions still apply.
                    for (int n = (int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) * 60); n > 0 && !Host.QuitRequested; n--) Frame();
                    break;
                case "look": Look(); break;
                case "quit": Quit = true; break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            Console.WriteLine($"{line}: {e.GetType().Name}: {e.Message}");
        }
    }

    // SendMessage takes one argument; a method of several is called directly, its arguments converted.
    static void Call(GameObject go, string method, string[] args)
    {
        // Every component with a method of this name and the same parameter count is invoked. Enum
        // parameters are parsed by member name, and the others are converted in the invariant
        // culture. An overloaded name makes GetMethod throw, and Run reports it.
        foreach (var c in go.GetComponents<MonoBehaviour>())
            if (c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is MethodInfo m && m.GetParameters().Length == args.Length)
                m.Invoke(c, m.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i]) : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
    }

    /// <summary>
    /// The int is tried first, so "3" becomes the int 3, "3.5" becomes a float, and anything else
    /// stays a string.
    /// </summary>
    static object Number(string s) =>
        int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i :
        float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : s;

    static void Click(string name)
    {
        // Among the active matches, one with a clickable component is preferred over the first
        // match. With no match at all, the name goes to Host.GuiClick.
        var matches = Active().Where(g => Matches(g, name)).ToList();
        var go = matches.FirstOrDefault(g => g.GetComponent<UIButton>() || g.GetComponent<UIStateToggleBtn>() || g.GetComponent<BrodcastCollider>()) ?? matches.FirstOrDefault();
        if (go == null) { Host.GuiClick = name; return; }
        // A disabled UIButton is still clicked, after a message saying it is disabled. The `&& b`
        // uses Unity's truth test, which is false for a destroyed component.
        if (go.GetComponent<UIButton>() is UIButton b && b)
        {
            if (b.controlState == UIButton.CONTROL_STATE.DISABLED) Console.WriteLine("click: " + name + " is disabled");
            b.Click();
        }
        else if (go.GetComponent<UIStateToggleBtn>() is UIStateToggleBtn t && t) t.Click();
        else if (go.collider && !go.collider.enabled) Console.WriteLine("click: " + name + " is disabled");
        else if (go.GetComponent<BrodcastCollider>())
        {
            // The mouse-down is sent now and the mouse-up at the start of the next frame, and only
            // if the object still exists by then.
            go.SendMessage("OnMouseDown");
            nextFrame.Add(() => { if (go) go.SendMessage("OnMouseUp"); });
        }
        else Console.WriteLine("click: nothing to click on " + name);
    }

    static GameObject Find(string name) =>
        Active().FirstOrDefault(g => Matches(g, name)) ?? throw new ArgumentException("no active object " + name);

    /// <summary>
    /// For example, "Help" matches "GameMainMenu/Help" but not "GameMainMenu/SingleHelp", because
    /// the match has to begin right after a slash.
    /// </summary>
    static bool Matches(GameObject g, string name)
    {
        var p = Path(g);
        return p == name || p.EndsWith("/" + name);
    }

    /// <summary>
    /// Keeps objects whose own active flag is set; objects that Unity's truth test shows as
    /// destroyed are dropped.
    /// </summary>
    static IEnumerable<GameObject> Active() =>
        Object.FindSceneObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g && g.active);

    /// <summary>
    /// Builds the path from the root down, such as "GameMainMenu/Main/Play".
    /// </summary>
    static string Path(GameObject g)
    {
        var p = g.name;
        for (var t = g.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
        return p;
    }

    /// <summary>
    /// Prints each active object's path followed by its sprite text in quotes, its field text in
    /// brackets, whether it is shown or hidden, whether it is mirrored by a negative x scale, and
    /// its x to one decimal when it is not zero. The GUI text drawn so far is printed after that,
    /// one line at a time.
    /// </summary>
    static void Look()
    {
        Console.WriteLine("scene: " + Application.loadedLevelName);
        foreach (var g in Active())
        {
            var s = Path(g);
            if (g.GetComponent<SpriteText>() is SpriteText st && st) s += " \"" + st.Text + "\"";
            if (g.GetComponent<UITextField>() is UITextField tf && tf) s += " [" + tf.Text + "]";
            if (g.renderer) s += g.renderer.enabled ? " shown" : " hidden";
            if (g.transform.localScale.x < 0) s += " mirrored";
            if (g.transform.localPosition.x != 0) s += " x=" + g.transform.localPosition.x.ToString("0.#", CultureInfo.InvariantCulture);
            Console.WriteLine("  " + s);
        }
        foreach (var (kind, text) in Host.GuiDrawn)
            foreach (var l in text.Split('\n', StringSplitOptions.RemoveEmptyEntries)) Console.WriteLine("  GUI " + kind + " \"" + l + "\"");
    }
}
