/*
 * Drives an animated character that reacts to gameplay. It registers itself as the static Instance
 * and subscribes to the note-caught and bonus-score events. Each caught note gets random arm, head
 * and shoe clips, and each bonus gets a disapproval clip on the head and console. LateUpdate puts
 * each body part back on its Idle clip once nothing is playing. ReleaseAttack and ReleaseHit show
 * and play one effect object from their arrays, schedule it to hide after its clip's length, and
 * then move on to the next effect.
 */
using System;
using UnityEngine;

public class OtakuFigure : MonoBehaviour, IFigure
{
    private static OtakuFigure instance = null;
    public static OtakuFigure Instance
    {
        get
        {
            return instance;
        }
    }
    private bool initialized = false;
    /// <summary>
    /// Only the first instance to call this becomes Instance. A later instance, or a second call on
    /// the same one, returns without changing anything.
    /// </summary>
    public void Initialize()
    {
        if (initialized)
        {
            return;
        }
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

    public Animation rightArmAnimation;
    public Animation headAnimation;
    public Animation shoeAnimation;
    public Animation consoleAnimation;

    /// <summary>
    /// Index 0 of each body-part array is the Idle clip that LateUpdate falls back to. The random
    /// pickers start at 1, so they never choose it.
    /// </summary>
    private readonly string[] rightArmAnimationName = new string[] { "Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh" };
    private readonly string[] headAnimationName = new string[] { "Idle", "MoveRight", "MoveLeft", "Disapproval", "Damage" };
    private readonly string[] shoeAnimationName = new string[] { "Idle", "MoveHigh", "MoveLow" };
    private readonly string[] consoleAnimationName = new string[] { "Damage", "Disapproval" };
    private int randomArmAnimation = 0;
    private int randomHeadAnimation = 0;
    private int randomShoeAnimation = 0;
    public Special[] Attacks;
    public Special[] Hits;
    private int currentAttack;
    private int currentHit;

    /// <summary>
    /// Hides every attack and hit effect at start, since ReleaseAttack and ReleaseHit activate them
    /// one at a time.
    /// </summary>
    void Start()
    {
        Initialize();
        ConnectEvents();
        for (int a = 0; a < Attacks.Length; a++)
        {
            Attacks[a].gameObject.SetActiveRecursively(false);
        }
        for (int a = 0; a < Hits.Length; a++)
        {
            Hits[a].gameObject.SetActiveRecursively(false);
        }
    }

    private void ConnectEvents()
    {
        Note.PerfectZoneReached += NoteCaught;
        ScoreEmitter.BonusScore += new ScoreEmitter.BonusScoreEventHandler(ChopinBonusScore);
    }

    private void NoteCaught()
    {
        PlayRightArmRandomAnimation();
        PlayHeadRandomAnimation();
        PlayShoeRandomAnimation();
    }

    private void ChopinMissedNote()
    {
    }

    private void ChopinBonusScore()
    {
        consoleAnimation.Play(consoleAnimationName[1]);
        headAnimation.Play(headAnimationName[3]);
    }

    private void PlayRightArmRandomAnimation()
    {
        // Integer Random.Range excludes its upper bound, so this yields 1 to 6. Index 0 "Idle" is
        // never chosen here; LateUpdate restores it.
        randomArmAnimation = UnityEngine.Random.Range(1, rightArmAnimationName.Length);
        rightArmAnimation.CrossFade(rightArmAnimationName[randomArmAnimation], 0.1f);
    }

    private void PlayHeadRandomAnimation()
    {
        // Range(1, 3) yields 1 or 2, so only MoveRight or MoveLeft is picked here. Disapproval is
        // played only by ChopinBonusScore.
        randomHeadAnimation = UnityEngine.Random.Range(1, 3);
        headAnimation.Play(headAnimationName[randomHeadAnimation]);
    }

    private void PlayShoeRandomAnimation()
    {
        // Length is 3, so this yields 1 or 2: MoveHigh or MoveLow.
        randomShoeAnimation = UnityEngine.Random.Range(1, shoeAnimationName.Length);
        shoeAnimation.CrossFade(shoeAnimationName[randomShoeAnimation], 0.1f);
    }

    /// <summary>
    /// Runs after the frame's updates, so a clip that finished this frame is replaced by Idle
    /// before rendering. This keeps each part animated between note catches.
    /// </summary>
    private void LateUpdate()
    {
        if (!rightArmAnimation.isPlaying)
        {
            rightArmAnimation.Play(rightArmAnimationName[0]);
        }

        if (!headAnimation.isPlaying)
        {
            headAnimation.Play(headAnimationName[0]);
        }

        if (!shoeAnimation.isPlaying)
        {
            shoeAnimation.Play(shoeAnimationName[0]);
        }
    }
    
    public float ReleaseAttack()
    {
        Attacks[currentAttack].gameObject.SetActiveRecursively(true);
        Attacks[currentAttack].animation.Play();
        // Invoke finds the method by its name string. Renaming HideCurrentAttack stops the effect
        // from hiding and the index from advancing.
        Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);
        // Returns the clip length, which tells callers how long the effect stays visible.
        return Attacks[currentAttack].animation.clip.length;
    }

    public float ReleaseHit()
    {
        Hits[currentHit].gameObject.SetActiveRecursively(true);
        Hits[currentHit].animation.Play();
        Invoke("HideCurrentHit", Hits[currentHit].animation.clip.length);
        return Hits[currentHit].animation.clip.length;
    }

    private void HideCurrentAttack()
    {
        Attacks[currentAttack].gameObject.SetActiveRecursively(false);
        // Advances cyclically: with three attacks the index goes 0, 1, 2 and back to 0. The index
        // only moves when an effect is hidden, so the next ReleaseAttack plays the following
        // effect.
        if (currentAttack < Attacks.Length - 1)
        {
            currentAttack++;
        }
        else
        {
            currentAttack = 0;
        }
    }

    private void HideCurrentHit()
    {
        // Same cycle as HideCurrentAttack, applied to the Hits array.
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
}
