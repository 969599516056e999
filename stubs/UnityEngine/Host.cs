// Stand-in for the Unity player (not the real engine): the host side that builds scenes and steps frames, and the
// engine services the scripts call: Application, Time, Input, PlayerPrefs, Resources, Debug, GUI, LayerMask.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        internal static bool building;
        internal static int? pendingLoad;

        internal sealed class PendingInvoke
        {
            internal MonoBehaviour owner;
            internal string methodName;
            internal double time;
            internal int frame;
        }

        // a builder creates that scene's objects in code
        public static void RegisterScene(int index, string name, Action build) => scenes[index] = (name, build);

        // builds a scene with no build index (the splash) now; its objects get Awake when build returns
        public static void Boot(Action build)
        {
            Console.WriteLine("Loaded splash");
            Build(build);
        }

        // folder Resources.Load reads
        public static string ResourcesFolder { get; set; }
        // Application.Quit sets it; the example ends the run
        public static bool QuitRequested { get; internal set; }
        // raised at the start of each Step (the Network stand-in pumps its messages here)
        public static event Action BeforeFrame;
        // pending text: the next GUI.TextField call returns it (then it is cleared)
        public static string GuiText { get; set; }
        // pending label: the next GUI.Button call with that label returns true (then it is cleared)
        public static string GuiClick { get; set; }
        // what GUI.Label, GUI.TextField and GUI.Button drew in the last frame's OnGUI: (kind, text)
        public static IReadOnlyList<(string kind, string text)> GuiDrawn => GUI.drawn;

        // take effect at the next frame: Input.GetKeyDown/GetKeyUp true in that frame only, GetKey while held
        public static void KeyDown(KeyCode key) => Input.queue.Add((key, true));
        public static void KeyUp(KeyCode key) => Input.queue.Add((key, false));
        // queued; one character a frame goes into Input.inputString
        public static void Type(string text) { foreach (var c in text) Input.typed.Enqueue(c); }

        // SendMessage (DontRequireReceiver) to every active GameObject
        public static void Broadcast(string method, object arg = null)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.isActive) go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        }

        // runs one frame (real seconds; Time.deltaTime = delta * Time.timeScale)
        public static void Step(float delta)
        {
            try { BeforeFrame?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Input.NextFrame();
            Time.Advance(delta);
            ForEach<AudioSource>(a => a.Advance(delta));
            ForEach<MonoBehaviour>(mb => { if (!mb.started && mb.awoken) { mb.started = true; Message(mb, "Start"); } });
            ForEach<MonoBehaviour>(mb => { if (mb.started) Message(mb, "Update"); });
            RunCoroutines();
            RunInvokes();
            ForEach<Animation>(a => a.Advance(Time.deltaTime));
            ForEach<MonoBehaviour>(mb => { if (mb.started) Message(mb, "LateUpdate"); });
            GUI.drawn.Clear();
            // OnGUI runs once a frame here. Unity calls it at least twice each frame, for layout
            // and repaint, and again for each input event.
            ForEach<MonoBehaviour>(mb => { if (mb.started) Message(mb, "OnGUI"); });
            DestroyPending();
            if (pendingLoad is int level)
            {
                pendingLoad = null;
                Load(level);
            }
        }

        // tests: destroys every object (kept ones too), forgets scenes, coroutines, invokes, pending load, input;
        // time back to 0, timeScale 1, QuitRequested false, PlayerPrefs re-read from the file env PLAYERPREFS names
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) DestroyNow(go);
            objects.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            invokes.Clear();
            scenes.Clear();
            pendingLoad = null;
            building = false;
            Input.Reset();
            Time.Reset();
            QuitRequested = false;
            GuiText = GuiClick = null;
            GUI.drawn.Clear();
            Application.loadedLevel = -1;
            Application.loadedLevelName = "";
            PlayerPrefs.Reload();
            Resources.cache.Clear();
        }

        // Active objects and enabled behaviours only; an object deactivated or destroyed meanwhile is skipped.
        static void ForEach<T>(Action<T> action) where T : Component
        {
            foreach (var go in objects.ToArray())
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is T t && go.isActive && !c.destroyed && (!(c is Behaviour b) || b.enabled)) action(t);
                }
            }
        }

        static void Load(int level)
        {
            if (!scenes.TryGetValue(level, out var scene))
            {
                Debug.LogError("Level " + level + " couldn't be loaded: it is not registered");
                return;
            }
            foreach (var go in objects.ToArray()) if (!go.transform.root.gameObject.keep) DestroyNow(go);
            objects.RemoveAll(o => o.destroyed);
            Application.loadedLevel = level;
            Application.loadedLevelName = scene.name;
            Console.WriteLine("Loaded scene " + level + " " + scene.name);
            Build(scene.build);
            Broadcast("OnLevelWasLoaded", level);
        }

        static void Build(Action build)
        {
            building = true;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = false; }
            foreach (var go in objects.ToArray()) AwakeObject(go);
        }

        internal static void AwakeObject(GameObject go)
        {
            if (!go.isActive || go.destroyed) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb && !mb.awoken) Awake(mb);
        }

        internal static void AwakeTree(GameObject go)
        {
            AwakeObject(go);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        internal static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            // No OnEnable follows Awake here, unlike Unity, which sends OnEnable to an enabled
            // script right after its Awake.
            Message(mb, "Awake");
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            objects.RemoveAll(o => o.destroyed);
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            // A component destroyed on its own is removed with no message. Unity sends it
            // OnDisable (if enabled) and OnDestroy.
            if (o is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var go = o as GameObject ?? ((Component)o).gameObject;
            foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            go.transform.SetParent(null, false);
            // Both messages go to every awoken script, a disabled one too. Unity sends OnDisable
            // only to a script that is enabled.
            foreach (var comp in go.components.ToArray()) if (comp is MonoBehaviour mb && mb.awoken) { Message(mb, "OnDisable"); Message(mb, "OnDestroy"); }
            foreach (var comp in go.components) comp.destroyed = true;
            go.destroyed = true;
        }

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                // A coroutine whose object is inactive is only held and goes on once the object is
                // active again. Unity ends an object's coroutines when the object is deactivated.
                if (co.owner.destroyed) co.done = true;
                else if (co.owner.gameObject.isActive && Time.frameCount >= co.resumeFrame && Time.now >= co.resumeTime
                         && (co.waitFor == null || co.waitFor.done)) Resume(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Runs a coroutine to its next yield: null or 0 waits a frame, WaitForSeconds scaled time,
        // a Coroutine or IEnumerator until that one ends.
        internal static void Resume(Coroutine co)
        {
            object y;
            try
            {
                if (!co.routine.MoveNext())
                {
                    co.done = true;
                    return;
                }
                y = co.routine.Current;
            }
            catch (Exception e)
            {
                co.done = true;
                Debug.LogException(e);
                return;
            }
            co.resumeFrame = Time.frameCount + 1;
            co.resumeTime = y is WaitForSeconds w ? Time.now + w.seconds : 0;
            // Any yielded value other than WaitForSeconds, a Coroutine or an IEnumerator is
            // treated as a one-frame wait. Unity gives other yield instructions, such as
            // WaitForFixedUpdate, their own timing.
            co.waitFor = y as Coroutine ?? (y is IEnumerator e2 ? co.owner.StartCoroutine(e2) : null);
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.OrderBy(i => i.time).ToArray())
            {
                if (!inv.owner.destroyed && (Time.frameCount < inv.frame || Time.now < inv.time)) continue;
                if (!invokes.Remove(inv) || inv.owner.destroyed) continue;
                var m = FindMethod(inv.owner.GetType(), inv.methodName, false);
                if (m == null) Debug.LogError("Trying to Invoke method " + inv.owner.GetType().Name + "." + inv.methodName + " couldn't be called.");
                else if (Call(inv.owner, m, null) is IEnumerator e) inv.owner.StartCoroutine(e);
            }
        }

        static void Message(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, false);
            if (m != null && m.GetParameters().Length == 0 && Call(mb, m, null) is IEnumerator e) mb.StartCoroutine(e);
        }

        // Calls the method of that name on each script of the object; argFor gives the argument for a
        // one-parameter method. Returns whether any script had the method.
        internal static bool Send(GameObject go, string name, bool withArg, Func<ParameterInfo, object> argFor)
        {
            bool received = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                var m = FindMethod(mb.GetType(), name, withArg);
                if (m == null) continue;
                received = true;
                var p = m.GetParameters();
                if (Call(mb, m, p.Length == 0 ? null : argFor(p[0])) is IEnumerator e) mb.StartCoroutine(e);
            }
            return received;
        }

        // The most derived declaration wins (a `new` method hides the base one), private ones too;
        // with an argument a one-parameter overload is preferred, without one a parameterless one.
        internal static MethodInfo FindMethod(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && !m.IsAbstract && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                    .OrderBy(m => m.GetParameters().Length == (withArg ? 1 : 0) ? 0 : 1)
                    .FirstOrDefault();
            }
            return methods[(type, name, withArg)] = found;
        }

        // An exception inside the method is logged and the caller goes on, as in Unity.
        internal static object Call(object target, MethodInfo m, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static object ConvertArg(object v, Type t)
        {
            if (v == null || t.IsInstanceOfType(v)) return v ?? (t.IsValueType ? Activator.CreateInstance(t) : null);
            try
            {
                if (t.IsEnum) return v is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
                return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Debug.LogError("Can't convert '" + v + "' to " + t.Name);
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
        }
    }

    public static class Application
    {
        public static int loadedLevel { get; internal set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");

        // builds that scene at the end of the frame, after destroying every object not kept by DontDestroyOnLoad,
        // and sends OnLevelWasLoaded(index) to the active objects once they are awake
        public static void LoadLevel(int index) => Host.pendingLoad = index;

        public static void Quit()
        {
            Console.WriteLine("Quit");
            // Unity shuts the player down and sends OnApplicationQuit. Here Quit only prints and
            // raises QuitRequested, and frames go on for as long as the host keeps calling Step.
            Host.QuitRequested = true;
        }
    }

    public static class Time
    {
        internal static double now, real;
        public static float time => (float)now;
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static float realtimeSinceStartup => (float)real;
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            deltaTime = delta * timeScale;
            now += deltaTime;
            real += delta;
        }

        internal static void Reset()
        {
            now = real = 0;
            deltaTime = 0;
            timeScale = 1;
            frameCount = 0;
        }
    }

    public static class Input
    {
        internal static readonly List<(KeyCode key, bool down)> queue = new List<(KeyCode, bool)>();
        internal static readonly Queue<char> typed = new Queue<char>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();

        // characters typed this frame
        public static string inputString { get; private set; } = "";
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key);

        // Applies queued key changes, one change per key a frame, so a press and release typed together
        // land in successive frames.
        internal static void NextFrame()
        {
            pressed.Clear();
            released.Clear();
            var changed = new HashSet<KeyCode>();
            int n = 0;
            for (; n < queue.Count && changed.Add(queue[n].key); n++)
            {
                var (key, down) = queue[n];
                if (down ? held.Add(key) : held.Remove(key)) (down ? pressed : released).Add(key);
            }
            queue.RemoveRange(0, n);
            inputString = typed.Count > 0 ? typed.Dequeue().ToString() : "";
        }

        internal static void Reset()
        {
            queue.Clear();
            typed.Clear();
            held.Clear();
            pressed.Clear();
            released.Clear();
            inputString = "";
        }
    }

    // Kept in one text file (env PLAYERPREFS, else playerprefs.txt in the current directory), written on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;

        static string FilePath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PLAYERPREFS");
                return string.IsNullOrEmpty(p) ? "playerprefs.txt" : p;
            }
        }

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return prefs;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var f = line.Split('\t');
                    if (f.Length != 3) continue;
                    var value = Unescape(f[2]);
                    prefs[Unescape(f[1])] = f[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture) : value;
                }
                return prefs;
            }
        }

        internal static void Reload() => prefs = null;

        static void Save()
        {
            File.WriteAllLines(FilePath, Prefs.Select(p => (p.Value is int ? "i" : "s") + "\t" + Escape(p.Key) + "\t"
                + Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        static string Unescape(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        static void Set(string key, object value)
        {
            if (Prefs.TryGetValue(key, out var old) && Equals(old, value)) return;
            Prefs[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Prefs.Remove(key)) Save();
        }
    }

    // Any file in Host.ResourcesFolder is the asset, whatever its content.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            var full = Path.Combine(Host.ResourcesFolder ?? "", path);
            var dir = Path.GetDirectoryName(full);
            var stem = Path.GetFileName(full);
            var file = Directory.Exists(dir)
                ? Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == stem).OrderBy(f => f).FirstOrDefault()
                : null;
            if (file == null) return null;
            if (!cache.TryGetValue(file, out var asset))
            {
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".ogv": case ".mp4": case ".mov":
                        asset = new MovieTexture { name = stem, audioClip = new AudioClip { name = stem } };
                        break;
                    case ".wav": case ".ogg": case ".mp3":
                        // The clip's length stays 0 rather than the sound's real duration, so an
                        // AudioSource playing it never stops by itself.
                        asset = new AudioClip { name = stem };
                        break;
                    default:
                        // Any other file becomes a 0 by 0 texture whatever its content. Unity
                        // would give the image's real size and pixels.
                        asset = new Texture2D(0, 0) { name = stem };
                        break;
                }
                cache[file] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception e)
        {
            var at = e.StackTrace?.Split('\n')[0].Trim();
            Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + (at == null ? "" : " (" + at + ")"));
        }
    }

    // Immediate-mode GUI: typed text and clicks come from the host (Host.GuiText, Host.GuiClick); what it draws, to Host.GuiDrawn.
    public static class GUI
    {
        internal static readonly List<(string kind, string text)> drawn = new List<(string, string)>();

        public static string TextField(Rect position, string text, int maxLength)
        {
            var t = Host.GuiText;
            if (t != null)
            {
                Host.GuiText = null;
                text = t.Length > maxLength ? t.Substring(0, maxLength) : t;
            }
            drawn.Add(("field", text));
            return text;
        }

        public static void Label(Rect position, string text) => drawn.Add(("label", text));

        public static bool Button(Rect position, string text)
        {
            drawn.Add(("button", text));
            if (Host.GuiClick == null || Host.GuiClick != text) return false;
            Host.GuiClick = null;
            return true;
        }
    }

    public struct LayerMask
    {
        // Unity's built-in layers; a project layer gets the next free user layer (8 on) the first time it is named.
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            // Unity returns -1 for a name not defined in the project's layer settings. Here any
            // unknown name gets a layer instead: with the four built-ins present, the first new
            // name gets 8 + 4 - 4 = 8 and the next gets 9.
            if (!layers.TryGetValue(layerName, out var layer)) layers[layerName] = layer = 8 + layers.Count - 4;
            return layer;
        }
    }
}
