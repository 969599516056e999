/*
 * Drives a piano-player figure's animations from piano key events. A correct key press starts
 * random arm, head and coat moves plus the foot clip. A wrong press blends a head disapproval, or
 * plays the front clip if misses come less than half a second apart. Start registers the
 * singleton, subscribes to Piano's static events and hides every attack and hit effect.
 * ReleaseAttack and ReleaseHit show the current effect and hide it when its clip ends, then move
 * to the next one with wrap-around. LateUpdate puts arms and head back on their idle clips once
 * they stop.
 */
using UnityEngine;

/// <summary>
/// Chopin figure controller.
/// </summary>
public class ChopinFigure : MonoBehaviour, IFigure {

    private bool initialized = false;

    //Animations:
    public Animation leftArmAnimation;
    public Animation rightArmAnimation;
    public Animation headAnimation;
    public Animation footAnimation;
    public Animation frontAnimation;
    public Animation coatTopAnimation;
    public Animation coatBottomAnimation;

    /// <summary>
    /// Index 0 of the arm, head and coat arrays is the idle clip, and random picks use
    /// Random.Range(1, Length) to skip it. The integer upper bound is exclusive, so arm moves come
    /// from 1 to 6.
    /// </summary>
    private readonly string[] armAnimationName = { "Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh" };
    /// <summary>
    /// Random head moves use indices 1 to 3 only; index 4 is played just by NoteMissed.
    /// </summary>
    private readonly string[] headAnimationName = { "Idle", "MoveLow", "MoveMedium", "MoveHigh", "Disapproval" };
    private readonly string[] footAnimationName = { "Move" };
    private readonly string[] frontAnimationName = { "Disapproval" };
    private readonly string[] coatAnimationName = { "Idle", "MoveWeak", "MoveAverage", "MoveStrong" };

    private int randomArm;
    private int armRandomAnimation;
    private int headRandomAnimation;
    private int coatRandomAnimation;

    private int missedNotesCounter;

    //Specials:
    public Special[] Attacks;
    public Special[] Hits;

    /// <summary>
    /// Index of the effect that the next release shows; only the hide methods advance it.
    /// </summary>
    private int currentAttack;
    private int currentHit;

    /// <summary>
    /// Time of the last miss; the starting -1 fails NoteMissed's &gt; 0 test, so the first miss
    /// always goes to the head branch.
    /// </summary>
    private float noteMissedTime = -1;

    private static ChopinFigure instance = null;

    /// <summary>
    /// Gets the figure instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ChopinFigure Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Initialize the figure.
    /// </summary>
    public void Initialize()
    {
        // Only the first figure to run this sets the singleton and becomes initialized; any later
        // one returns with instance unchanged.
        if (initialized)
        {
            return;
        }

        if (Instance != null)
        {
            return;
        }

        instance = this;

        if (Instance != null)
        {
            initialized = true;
        }
    }

    void Start()
    {
        Initialize();

		ConnectPianoEvents();

        // Effects start hidden so they appear only through ReleaseAttack or ReleaseHit.
        for (int attackI = 0; attackI < Attacks.Length; attackI++)
        {
            Attacks[attackI].gameObject.SetActiveRecursively(false);
        }

        for (int hitI = 0; hitI < Hits.Length; hitI++)
        {
            Hits[hitI].gameObject.SetActiveRecursively(false);
        }
    }

    void ConnectPianoEvents()
    {
        Piano.KeyPressedCorrectly += NoteCaught;
        Piano.KeyPressedIncorrectly += NoteMissed;
    }

    public void NoteCaught()
    {
        // Gives 0, 1 or 2. Case 0 tries left then right, and case 1 tries right then left. If both
        // arms are busy, case 0 forces the left arm, case 1 forces the right and case 2 forces
        // both.
        randomArm = Random.Range(0, 3);

        switch (randomArm)
        {
            case 0:
                if (!PlayLeftArmRandomAnimation(false))
                {
                    if (!PlayRightArmRandomAnimation(false))
                    {
                        PlayLeftArmRandomAnimation(true);
                    }
                }
                break;
            case 1:
                if (!PlayRightArmRandomAnimation(false))
                {
                    if (!PlayLeftArmRandomAnimation(false))
                    {
                        PlayRightArmRandomAnimation(true);
                    }
                }
                break;
            case 2:
                if (!PlayLeftArmRandomAnimation(false))
                {
                    if (!PlayRightArmRandomAnimation(false))
                    {
                        PlayLeftArmRandomAnimation(true);
                        PlayRightArmRandomAnimation(true);
                    }
                }
                break;
        }

        PlayHeadRandomMoveAnimation();        

        PlayCoatRandomAnimation();

        PlayFootAnimation();
    }

    /// <summary>
    /// Without force, a move starts only while the arm is on idle, and false lets NoteCaught try
    /// the other arm. With force, it cross-fades over 0.1 s whatever is playing.
    /// </summary>
    private bool PlayRightArmRandomAnimation(bool force)
    {
        if (!force)
        {
            if (!rightArmAnimation.IsPlaying(armAnimationName[0]))
            {
                return false;
            }
        }

        armRandomAnimation = Random.Range(1, armAnimationName.Length);
        rightArmAnimation.CrossFade(armAnimationName[armRandomAnimation], 0.1f);
        return true;
    }

    private bool PlayLeftArmRandomAnimation(bool force)
    {
        if (!force)
        {
            if (!leftArmAnimation.IsPlaying(armAnimationName[0]))
            {
                return false;
            }
        }
        
        armRandomAnimation = Random.Range(1, armAnimationName.Length);
        leftArmAnimation.CrossFade(armAnimationName[armRandomAnimation], 0.1f);
        return true;
    }

    /// <summary>
    /// While any head move is playing, a new note does not restart it. Idle and disapproval do not
    /// block a new move.
    /// </summary>
    private void PlayHeadRandomMoveAnimation()
    {
        if (headAnimation.IsPlaying(headAnimationName[1]) ||
            headAnimation.IsPlaying(headAnimationName[2]) ||
            headAnimation.IsPlaying(headAnimationName[3]))
        {
            return;
        }

        headRandomAnimation = Random.Range(1, 4);
        headAnimation.Blend(headAnimationName[headRandomAnimation], 0.1f);
    }

    /// <summary>
    /// Each coat part picks its own strength from 1 to 3, and only while that part is idle.
    /// </summary>
    private void PlayCoatRandomAnimation()
    {
        if (coatBottomAnimation.IsPlaying(coatAnimationName[0]))
        {
            coatRandomAnimation = Random.Range(1, coatAnimationName.Length);
            coatBottomAnimation.Blend(coatAnimationName[coatRandomAnimation]);
        }

        if (coatTopAnimation.IsPlaying(coatAnimationName[0]))
        {
            coatRandomAnimation = Random.Range(1, coatAnimationName.Length);
            coatTopAnimation.Blend(coatAnimationName[coatRandomAnimation]);
        }
    }

    /// <summary>
    /// A foot clip already playing runs to its end before a new note can restart it.
    /// </summary>
    private void PlayFootAnimation()
    {
        if (footAnimation.isPlaying)
        {
            return;
        }

        footAnimation.Play(footAnimationName[0]);
    }

    /// <summary>
    /// Example: a miss at t=10 blends the head disapproval and stores 10. A miss at 10.3 is within
    /// 0.5 s, so it plays the front clip if that is free and stores 10.3. A miss at 11 is outside
    /// the window and blends the head again.
    /// </summary>
    public void NoteMissed()
    {
        if (noteMissedTime > 0)
        {
            if (Time.time - noteMissedTime < 0.5f)
            {
                if (!frontAnimation.isPlaying)
                {
                    frontAnimation.Play(frontAnimationName[0]);
                }

                noteMissedTime = Time.time;
                return;
            }
        }

        headAnimation.Blend(headAnimationName[4]);
        noteMissedTime = Time.time;
    }

    /// <summary>
    /// Releases an Attack.
    /// </summary>
    public float ReleaseAttack()
    {
        // Returns the clip length so the caller can wait for it. A second release before the hide
        // runs replays the same index, because only HideCurrentAttack advances it.
        Attacks[currentAttack].gameObject.SetActiveRecursively(true);
        Attacks[currentAttack].animation.Play();

        Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);

        return Attacks[currentAttack].animation.clip.length;
    }

    /// <summary>
    /// Releases an hit.
    /// </summary>
    public float ReleaseHit()
    {
        Hits[currentHit].gameObject.SetActiveRecursively(true);
        Hits[currentHit].animation.Play();

        Invoke("HideCurrentHit", Hits[currentHit].animation.clip.length);

        return Hits[currentHit].animation.clip.length;
    }

    /// <summary>
    /// With three attacks the index cycles 0, 1, 2, 0.
    /// </summary>
    void HideCurrentAttack()
    {
        Attacks[currentAttack].gameObject.SetActiveRecursively(false);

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
    /// Head moves use Blend, which keeps idle playing, so the head is restarted only if idle itself
    /// has stopped. Arms cross-fade away from idle, so they return to it once no clip is playing.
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
        if (!headAnimation.IsPlaying(headAnimationName[0]))
        {
            headAnimation.Play(headAnimationName[0]);
        }
    }
}
