/*
 * Drives a figure's animations from gameplay events. A note reaching its perfect zone plays random
 * non-idle left-arm and piano clips, a bonus score plays the disapproval clips on the right arm
 * and face, and an incorrect key press plays the right arm's second idle clip. LateUpdate returns
 * any stopped animation to its idle clip. Attack and hit effects are used in turn: ReleaseAttack
 * or ReleaseHit shows the current one and returns its clip length, and a delayed call then hides
 * it and advances the index.
 */
using UnityEngine;

public class MasterMindX0Figure : MonoBehaviour, IFigure
{
	#region Variables

	/// <summary>
	/// Index 0 of each name array is the idle clip that LateUpdate restores, and random picks skip
	/// it.
	/// </summary>
	private readonly string[] leftArmAnimationName = { "Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh" };
	
	private readonly string[] rightArmAnimationName = { "Idle", "Idle2", "Disapproval" };
	
	private readonly string[] faceAnimationName = { "Disapproval" };
	
	private readonly string[] pianoAnimationName = { "Idle", "MoveHigh", "MoveAverage", "MoveLow" };

	#endregion

	#region Managers
	
	bool initialized;
	private static MasterMindX0Figure instance = null;
	public static MasterMindX0Figure Instance { get { return instance; } }
	
	public void Initialize() { if (initialized) return; if (Instance != null) return; instance = this; if (instance != null) { initialized = true; } }
	
	#endregion

	public Animation leftArmAnimation;

	public Animation rightArmAnimation;

	public Animation faceAnimation;

	public Animation pianoAnimation;
	
	private int randomArmAnimation;
	
	private int randomPianoAnimation;

	/// <summary>
	/// Attacks and Hits must be non-empty; every object starts hidden and is shown one at a time.
	/// </summary>
	public Special[] Attacks;

	public Special[] Hits;

	private int currentAttack;

	private int currentHit;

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

	private void ConnectEvents()
	{
		Note.PerfectZoneReached += NoteCaught;
		ScoreEmitter.BonusScore += ChopinBonusScore;
		Piano.KeyPressedIncorrectly += ChopinMissedNote;
	}

	private void NoteCaught()
	{
		PlayLeftArmRandomAnimation();
		PlayPianoRandomAnimation();
	}

	private void ChopinMissedNote()
	{
		rightArmAnimation.CrossFade(rightArmAnimationName[1], 0.1f);
	}

	private void ChopinBonusScore()
	{
		rightArmAnimation.CrossFade(rightArmAnimationName[2]);
		faceAnimation.Play(faceAnimationName[0]);
	}

	private void PlayLeftArmRandomAnimation()
	{
		// The integer Random.Range excludes its upper bound, so this picks 1..Length-1 and never
		// Idle.
		randomArmAnimation = Random.Range(1, leftArmAnimationName.Length);
		leftArmAnimation.CrossFade(leftArmAnimationName[randomArmAnimation], 0.1f);
	}

	private void PlayPianoRandomAnimation()
	{
		randomPianoAnimation = Random.Range(1, pianoAnimationName.Length);
		pianoAnimation.CrossFade(pianoAnimationName[randomPianoAnimation], 0.1f);
	}

	private void LateUpdate()
	{
		// Each frame, an animation that has stopped playing is restarted on its idle clip.
		if (!leftArmAnimation.isPlaying)
		{
			leftArmAnimation.Play(leftArmAnimationName[0]);
		}

		if(!rightArmAnimation.isPlaying)
		{
			rightArmAnimation.Play(rightArmAnimationName[0]);
		}

		if(!pianoAnimation.isPlaying)
		{
			pianoAnimation.Play(pianoAnimationName[0]);
		}
	}

	public float ReleaseAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(true);
		Attacks[currentAttack].animation.Play();

		// The hide runs after one play of the clip, and that same length is returned to the
		// caller.
		Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);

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
		
		// Advances to the next attack, wrapping to 0 after the last one.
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
		Hits[currentHit].gameObject.SetActiveRecursively(false);
		
		// Same wrap-around as the attacks, e.g. with three hits the index goes 0, 1, 2, 0.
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
