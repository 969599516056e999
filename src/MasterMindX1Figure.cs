/*
 * Drives a figure's animations from gameplay events. A note reaching its perfect zone plays random
 * right-arm, head and shoe clips, and a bonus score plays the disapproval clips on the left arm
 * and head. Each frame, LateUpdate puts any of the five animations that has stopped back on its
 * idle clip. Attack and hit effects rotate through their arrays: each is shown for one clip length
 * and then hidden by a delayed call that advances the index.
 */
using UnityEngine;

public class MasterMindX1Figure : MonoBehaviour, IFigure
{
	#region Variables

	/// <summary>
	/// Index 0 of each name array is the idle clip that LateUpdate falls back to.
	/// </summary>
	private readonly string[] leftArmAnimationName = { "Idle", "Dissaproval" };
	
	private readonly string[] rightArmAnimationName = { "Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh" };
	
	private readonly string[] headAnimationName = { "Idle", "MoveRight", "MoveLeft", "Dissaproval", "Damage" };
	
	private readonly string[] shoeAnimationName = { "Idle", "MoveHigh", "MoveLow" };

	private readonly string[] ipadAnimationName = { "Idle", "Damage" };

	#endregion
	
	#region Managers
	
	bool initialized;
	private static MasterMindX1Figure instance = null;
	public static MasterMindX1Figure Instance { get { return instance; } }
	
	public void Initialize() { if (initialized) return; if (Instance != null) return; instance = this; if (instance != null) { initialized = true; } }
	
	#endregion
	
	public Animation leftArmAnimation;
	
	public Animation rightArmAnimation;
	
	public Animation headAnimation;

	public Animation shoeAnimation;

	public Animation ipadAnimation;
	
	private int randomArmAnimation;
	
	private int randomHeadAnimation;

	private int randomShoeAnimation;
	
	/// <summary>
	/// Attacks and Hits must be non-empty; Start hides every object they hold.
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
		// Only these two events are subscribed, so missed notes cause no reaction here.
		Note.PerfectZoneReached += NoteCaught;
		ScoreEmitter.BonusScore += ChopinBonusScore;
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
		leftArmAnimation.CrossFade(leftArmAnimationName[1], 0.1f);
		// Index 3 is the head's disapproval clip, faded in over 0.1 seconds like the arm.
		headAnimation.CrossFade(headAnimationName[3], 0.1f);
	}
	
	private void PlayRightArmRandomAnimation()
	{
		// The integer Random.Range excludes its upper bound, so the idle clip at index 0 is never
		// picked.
		randomArmAnimation = Random.Range(1, rightArmAnimationName.Length);
		rightArmAnimation.CrossFade(rightArmAnimationName[randomArmAnimation], 0.1f);
	}
	
	private void PlayHeadRandomAnimation()
	{
		// Range(1, 3) gives 1 or 2, so the head only turns right or left; Play cuts the current
		// clip instead of fading.
		randomHeadAnimation = Random.Range(1, 3);
		headAnimation.Play(headAnimationName[randomHeadAnimation]);
	}

	private void PlayShoeRandomAnimation()
	{
		randomShoeAnimation = Random.Range(1, shoeAnimationName.Length);
		shoeAnimation.CrossFade(shoeAnimationName[randomShoeAnimation], 0.1f);
	}
	
	private void LateUpdate()
	{
		// Each animation that is no longer playing is restarted on its idle clip every frame.
		if (!leftArmAnimation.isPlaying)
		{
			leftArmAnimation.Play(leftArmAnimationName[0]);
		}
		
		if(!rightArmAnimation.isPlaying)
		{
			rightArmAnimation.Play(rightArmAnimationName[0]);
		}
		
		if(!headAnimation.isPlaying)
		{
			headAnimation.Play(headAnimationName[0]);
		}

		if(!shoeAnimation.isPlaying)
		{
			shoeAnimation.Play(shoeAnimationName[0]);
		}

		if(!ipadAnimation.isPlaying)
		{
			ipadAnimation.Play(ipadAnimationName[0]);
		}
	}
	
	public float ReleaseAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(true);
		Attacks[currentAttack].animation.Play();
		
		// The hide runs after one clip length, and that same duration is returned to the caller.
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
		
		// Cycles through the attacks, wrapping the index to 0 after the last one.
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
		
		// Hits cycle the same way, e.g. with two hits the index goes 0, 1, 0.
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
