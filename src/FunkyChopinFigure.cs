/*
 * Drives the pianist figure's hand, head, keys and body animations from piano key events and plays
 * its attack and hit effects. Start registers the first instance as the static Instance,
 * subscribes to Piano.KeyPressedCorrectly and KeyPressedIncorrectly, and deactivates every Attacks
 * and Hits object. A correct key plays random move clips on the hand, head and keys. A wrong key
 * plays the head's disapproval and the body's second idle, and LateUpdate restores each part's
 * Idle clip when it stops. Attacks and hits are shown one at a time, hidden after their clip
 * length, and advanced in a cycle.
 */
using UnityEngine;

public class FunkyChopinFigure : MonoBehaviour, IFigure
{

    private bool initialized = false;

    private static FunkyChopinFigure instance = null;

    public static FunkyChopinFigure Instance
    {
        get
        {
            return (instance);
        }
    }

    public Animation handAnimation;
    public Animation headAnimation;
    public Animation bodyAnimation;
    public Animation keysAnimation;

    public Special[] Attacks;
    public Special[] Hits;

    /// <summary>
    /// In each array, index 0 is the clip LateUpdate falls back to, and the move pickers start at
    /// index 2, which skips both idle clips.
    /// </summary>
    readonly string[] handAnimationName = { "Idle", "Idle2", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh" };
    readonly string[] headAnimationName = { "Idle", "Idle2", "MoveLeft", "MoveRight", "Disapproval" };
    readonly string[] bodyAnimationName = { "Idle", "Idle2" };
    readonly string[] keysAnimationName = { "Idle", "Idle2", "MoveLow", "MoveMedium", "MoveHigh" };

    int randomArm;
    int handRandomAnimation;
    int headRandomAnimation;
    int keysRandomAnimation;
    int missedNotesCounter;
    int currentAttack;
    int currentHit;

    public void Initialize()
    {
        if (initialized)
        {
            return;
        }
        
        // A later figure of this type finds the slot already taken and returns without registering
        // itself.
        if (Instance != null)
        {
            return;
        }
        
        instance = this;
        
        if (instance != null)
        {
            initialized = true;
        }
    }

    void Start()
    {
        Initialize();

        ConnectPianoEvents();

        for (int i = 0; i < Attacks.Length; i++)
        {
            Attacks[i].gameObject.SetActiveRecursively(false);
        }

        for (int i = 0; i < Hits.Length; i++)
        {
            Hits[i].gameObject.SetActiveRecursively(false);
        }
    }

    void ConnectPianoEvents()
    {
        Piano.KeyPressedCorrectly += NoteCaught;
        Piano.KeyPressedIncorrectly += NoteMissed;
    }

    public void NoteCaught()
    {
        PlayHandRandomAnimation();
        PlayHeadRandomMoveAnimation();
        PlayKeysRandomMoveAnimation();
    }

    bool PlayHandRandomAnimation()
    {
        // Unity's integer Range excludes its maximum, so this picks index 2, 3 or 4, and the
        // crossfade blends over 0.1 seconds from the current pose.
        handRandomAnimation = Random.Range(2, handAnimationName.Length);
        handAnimation.CrossFade(handAnimationName[handRandomAnimation], 0.1f);

        return (true);
    }

    void PlayHeadRandomMoveAnimation()
    {
        // The upper bound of Length - 1 leaves out Disapproval, so only index 2 or 3, MoveLeft or
        // MoveRight, can be chosen here.
        headRandomAnimation = Random.Range(2, headAnimationName.Length - 1);
        headAnimation.Play(headAnimationName[headRandomAnimation]);
    }

    void PlayKeysRandomMoveAnimation()
    {
        keysRandomAnimation = Random.Range(2, keysAnimationName.Length);
        keysAnimation.Play(keysAnimationName[keysRandomAnimation]);
    }

    public void NoteMissed()
    {
        // Play replaces the head clip that is running, so a wrong key shows Disapproval even in
        // the middle of a move.
        headAnimation.Play(headAnimationName[4]);
        bodyAnimation.CrossFade(bodyAnimationName[1], 0.1f);
    }

    public float ReleaseAttack()
    {
        Attacks[currentAttack].gameObject.SetActiveRecursively(true);
        Attacks[currentAttack].animation.Play();

        // HideCurrentAttack is called by name after the clip's length in seconds, and that length
        // is also returned so the caller can time its own steps.
        Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);

        return (Attacks[currentAttack].animation.clip.length);
    }

    public float ReleaseHit()
    {
        Hits[currentHit].gameObject.SetActiveRecursively(true);
        Hits[currentHit].animation.Play();

        Invoke("HideCurrentHit", Hits[currentHit].animation.clip.length);

        return (Hits[currentHit].animation.clip.length);
    }

    void HideCurrentAttack()
    {
        Attacks[currentAttack].gameObject.SetActiveRecursively(false);
        // Wraps to 0 after the last element, so effects are used in array order, round and round.
        if (currentAttack < Attacks.Length - 1)
        {
            currentAttack++;
        }
        else
        {
            currentAttack = 0;
        }
    }

    void HideCurrentHit()
    {
        Hits[currentHit].gameObject.SetActiveRecursively(false);

        if (currentHit < Hits.Length - 1)
        {
            currentHit++;
        }
        else
        {
            currentHit = 0;
        }
    }

    /// <summary>
    /// Runs after each frame's Update, so any part whose clip has ended, including the body after
    /// Idle2, falls back to its Idle clip.
    /// </summary>
    void LateUpdate()
    {
        if (!handAnimation.isPlaying)
        {
            handAnimation.Play(handAnimationName[0]);
        }

        if (!headAnimation.isPlaying)
        {
            headAnimation.Play(headAnimationName[0]);
        }

        if (!keysAnimation.isPlaying)
        {
            keysAnimation.Play(keysAnimationName[0]);
        }

        if (!bodyAnimation.isPlaying)
        {
            bodyAnimation.Play(bodyAnimationName[0]);
        }
    }
}
