// Stand-in for the Unity engine's components and assets (not the real engine): renderers, materials, textures, movies,
// audio, cameras, colliders, meshes and effects. Nothing is drawn or heard: they keep their state, and movies and
// sounds print a line.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        public Material material { get => mat ??= new Material(); set => mat = value; }
        /// <summary>
        /// Both properties share one Material here. In Unity, reading material gives the renderer
        /// its own copy, while sharedMaterial is the asset that other renderers use too.
        /// </summary>
        public Material sharedMaterial { get => material; set => material = value; }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; }
    }

    public class LineRenderer : Renderer { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        static int lastId;
        readonly int id = ++lastId;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mipmap arguments are ignored and Apply does nothing. Unity uses the
        /// format for the pixel data and has Apply upload changed pixels to the GPU.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        public void Apply() { }
        public int GetNativeTextureID() => id;
    }

    public class MovieTexture : Texture
    {
        public AudioClip audioClip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (isPlaying) return;
            isPlaying = true;
            Console.WriteLine("Movie started: " + name);
        }

        public void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            Console.WriteLine("Movie stopped: " + name);
        }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture { get; set; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // Its time runs with real time while it plays and ends at the clip's length (a clip of length 0 has no end).
    public class AudioSource : Behaviour
    {
        bool paused;
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }

        // after Pause, Play goes on from where it was
        public void Play()
        {
            if (clip == null) return;
            if (!paused) time = 0;
            paused = false;
            isPlaying = true;
            Console.WriteLine("Sound: " + clip.name);
        }

        public void Pause()
        {
            paused = isPlaying;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = paused = false;
            time = 0;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            if (clip != null) Console.WriteLine("Sound: " + clip.name);
        }

        internal void Advance(float delta)
        {
            if (!isPlaying || clip == null) return;
            time += delta;
            if (clip.length > 0 && time >= clip.length) Stop();
        }
    }

    public class Camera : Behaviour
    {
        // the first enabled camera tagged MainCamera
        public static Camera main => allCameras.FirstOrDefault(c => c.tag == "MainCamera");
        public static Camera mainCamera => main;
        public static Camera[] allCameras => Host.objects.Where(g => g.isActive && !g.destroyed)
            .SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled && !c.destroyed).ToArray();

        /// <summary>
        /// This is a stored value that starts at 16:9. Unity derives the aspect from the screen or
        /// target size until a script sets it.
        /// </summary>
        public float aspect { get; set; } = 16f / 9f;
        public float orthographicSize { get; set; } = 5;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider { }

    public class LensFlare : Behaviour
    {
        public float brightness { get; set; }
        public Color color { get; set; }
    }

    public class ParticleEmitter : Component
    {
        public bool emit { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh m;
        public Mesh mesh { get => m ??= new Mesh(); set => m = value; }
    }

    public class Mesh : Object
    {
        public Vector2[] uv { get; set; }
        public void RecalculateNormals() { }
    }
}
