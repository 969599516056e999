using UnityEngine;

public class Synchronizer : MonoBehaviour
{
    private static Synchronizer instance = null;
    public static Synchronizer Instance {
        get { return instance; }
    }

    private       bool  initialized = false;

    public        AudioSource musicAudioSource;
    public        Animation noteEmitterAnimation;
    public string noteEmitterAnimationName = "MusicEvents";

    private       bool sync;

    public void Initialize()
    {
        if (initialized) 
            return;

        // The first instance to initialize keeps the slot. Later ones stay uninitialized.
        if (Instance != null)
            return;

        instance = this;
        
        if (instance != null)
            initialized = true;
    }

    void Start()
    {
        Initialize();
    }

    public void StartSynchronization()
    {
        if (sync)
            return;

        sync = true;
    }

    void Update()
    {
        // A gap under 0.05 s, about three frames, is left alone: the two clocks are hardly ever
        // exactly equal, and re-seeking the music every frame would make it stutter. Once the chart
        // has ended, the music is left to play out its last frames.
        if (sync && noteEmitterAnimation.IsPlaying(noteEmitterAnimationName) && Mathf.Abs(noteEmitterAnimation[noteEmitterAnimationName].time - musicAudioSource.time) > 0.05f)
        {
            Debug.Log("Sync");
            // Moves the music a deltaTime fraction of the gap toward the animation each frame. At
            // 60 fps a 0.5 s gap shrinks by about 0.008 s, so large drift closes gradually.
            musicAudioSource.time = Mathf.Lerp(musicAudioSource.time,  noteEmitterAnimation[noteEmitterAnimationName].time, Time.deltaTime);
        }
    }
}
