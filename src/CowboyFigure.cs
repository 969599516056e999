/*
 * Drives the cowboy character's animations in response to note events and plays its attack and hit
 * effects. Start registers the first instance as the static Instance, subscribes to
 * Note.PerfectZoneReached and Piano.KeyPressedIncorrectly, and deactivates every Attacks and Hits
 * object. A caught note plays random arm, foot and head moves, and a missed note plays the body
 * clip with the feet stopped. LateUpdate returns the arms and head to idle once their clips end.
 * ReleaseAttack and ReleaseHit show the current effect and schedule it to be hidden after its clip
 * length, and hiding advances to the next effect in a cycle.
 */
using UnityEngine;

public class CowboyFigure : MonoBehaviour, IFigure
{

    /// <summary>
    /// Set only for the instance that took the static slot, so repeat Initialize calls on that
    /// instance return early.
    /// </summary>
    private bool initialized = false;

    private static CowboyFigure instance = null;

    public static CowboyFigure Instance
    {
        get
        {
            return (instance);
        }
    }

    public Animation leftArmAnimation;
    public Animation rightArmAnimation;
    public Animation footAnimation;
    public Animation headAnimation;
    public Animation bodyAnimation;

    public Special[] Attacks;
    public Special[] Hits;

    /// <summary>
    /// Index 0 is the idle clip, and the arm pickers start at 1, so a caught note always chooses
    /// one of the six move clips.
    /// </summary>
    readonly string[] armAnimationName = { "Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh" };
    readonly string[] footAnimationName = { "MoveLow", "MoveHigh" };
    readonly string[] headAnimationName = { "Idle", "MoveLeft", "MoveRight", "Damage" };
    readonly string[] bodyAnimationName = { "Disapproval" };

    int randomArmAnimation;
    int randomFootAnimation;
    int randomHeadAnimation;

    int currentAttack;
    int currentHit;

    public void Initialize()
    {
        if (initialized)
        {
            return;
        }
        
        // A second figure of this type finds the slot taken and returns without registering, which
        // leaves its own initialized false.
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

        ConnectEvents();

        for (int i = 0; i < Attacks.Length; i++)
        {
            Attacks[i].gameObject.SetActiveRecursively(false);
        }

        for (int i = 0; i < Hits.Length; i++)
        {
            Hits[i].gameObject.SetActiveRecursively(false);
        }
    }

    void ConnectEvents()
    {
        Note.PerfectZoneReached += NoteCaught;
        Piano.KeyPressedIncorrectly += ChopinMissedNote;
    }

    void NoteCaught()
    {
        // The left arm is forced to move on every caught note, while the right arm moves only if
        // it is playing Idle at that moment.
        PlayLeftArmRandomAnimation(true);
        PlayRightArmRandomAnimation(false);

        PlayFootRandomAnimation();
        PlayHeadRandomAnimation();
    }

    void ChopinMissedNote()
    {
        if (bodyAnimation.isPlaying) return;

        // Stopping the feet lets the body clip play alone, and PlayFootRandomAnimation stays
        // blocked while the body clip is playing.
        footAnimation.Stop();
        bodyAnimation.Play(bodyAnimationName[0]);
    }
    
    void ChopinBonusScore()
    {
    }

    bool PlayLeftArmRandomAnimation(bool force)
    {
        if (!force && !leftArmAnimation.IsPlaying(armAnimationName[0]))
        {
            return (false);
        }

        randomArmAnimation = Random.Range(1, armAnimationName.Length);
        leftArmAnimation.Play(armAnimationName[randomArmAnimation]);

        return (true);
    }

    bool PlayRightArmRandomAnimation(bool force)
    {
        if (!force && !rightArmAnimation.IsPlaying(armAnimationName[0]))
        {
            return (false);
        }

        randomArmAnimation = Random.Range(1, armAnimationName.Length);
        rightArmAnimation.Play(armAnimationName[randomArmAnimation]);

        return (true);
    }

    void PlayFootRandomAnimation()
    {
        if (footAnimation.isPlaying || bodyAnimation.isPlaying) return;

        randomFootAnimation = Random.Range(0, footAnimationName.Length);
        footAnimation.Play(footAnimationName[randomFootAnimation]);
    }

    void PlayHeadRandomAnimation()
    {
        if (headAnimation.IsPlaying(headAnimationName[1]) || headAnimation.IsPlaying(headAnimationName[2])) return;

        // Unity's integer Range excludes its maximum, so this picks 1 or 2, which is MoveLeft or
        // MoveRight.
        randomHeadAnimation = Random.Range(1, 3);
        headAnimation.CrossFade(headAnimationName[randomHeadAnimation], 0.1f);
    }

    public float ReleaseAttack()
    {
        Attacks[currentAttack].gameObject.SetActiveRecursively(true);
        Attacks[currentAttack].animation.Play();

        // HideCurrentAttack runs by name once the clip length in seconds has passed, and the same
        // length is returned so the caller can wait that long.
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
        // Cycles through the array: with three attacks the index goes 0, 1, 2, then back to 0.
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
    /// Runs after every Update, so an arm falls back to Idle as soon as its move clip ends, and the
    /// head returns to Idle unless a left or right move is playing.
    /// </summary>
    void LateUpdate()
    {
        if (!leftArmAnimation.isPlaying)
        {
            leftArmAnimation.Play(armAnimationName[0]);
        }

        if (!rightArmAnimation.isPlaying)
        {
            rightArmAnimation.Play(armAnimationName[0]);
        }

        if (!headAnimation.IsPlaying(headAnimationName[1]) && !headAnimation.IsPlaying(headAnimationName[2]))
        {
            headAnimation.Play(headAnimationName[0]);
        }
    }
}
