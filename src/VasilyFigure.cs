/*
 * Drives a five-part figure (two arms, head, shoe, front) that reacts to gameplay events and shows
 * attack and hit effects. Start makes the first figure the shared Instance, subscribes to the
 * note-caught and bonus-score events, and hides every Attack and Hit object. A caught note plays
 * random clips on arms, head and shoe. A bonus plays the right arm's Disapproval clip together
 * with the front's. Whenever the head or the front returns to Idle, a right arm still in
 * Disapproval goes back to Idle too, so the gesture ends with them. ReleaseAttack and ReleaseHit
 * cycle through their effects, hiding each after its clip length.
 */
using UnityEngine;

public class VasilyFigure : MonoBehaviour, IFigure
{
	private bool			 initialized		 = false;
	public Animation rightArmAnimation;
	public Animation leftArmAnimation;
	public Animation headAnimation;
	public Animation shoeAnimation;
	public Animation frontAnimation;
	
	/// <summary>
	/// Disapproval must stay last, because ChopinBonusScore and the reset checks find it at
	/// Length-1.
	/// </summary>
	private readonly		 string[] rightArmAnimationName	 	= new string[] {"Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh", "Disapproval"};
	private readonly		 string[] leftArmAnimationName		= new string[] {"Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh"};
	private readonly		 string[] headAnimationName		   	= new string[] {"Idle", "MoveRight", "MoveLeft", "Damage"};
	private readonly		 string[] shoeAnimationName			= new string[] {"Idle", "MoveHigh", "MoveLow"};
	private readonly		 string[] frontAnimationName		= new string[] {"Idle", "Disapproval"};
	
	private int randomArmAnimation;	
	private int randomHeadAnimation;
	private int randomShoeAnimation;

	public Special[] Attacks;
	public Special[] Hits;
	private int currentAttack = 0;
	private int currentHit = 0;
	
	private static VasilyFigure instance = null;
	public static VasilyFigure Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Initialize Instance.
	/// </summary>
	public void Initialize() {
		if (initialized) {
			return;
		}
		
		// If an Instance of the class already exists, return
		if (VasilyFigure.Instance != null) {
			return;
		}
		
		instance = this;
		
		if( instance != null) {
			initialized = true;
		}
	}
	
	void  Start () {
		Initialize();
		ConnectEvents();
		for (int i = 0; i < Attacks.Length; i ++)
			Attacks[i].gameObject.SetActiveRecursively(false);
		
		for (int i = 0; i < Hits.Length; i ++)
			Hits[i].gameObject.SetActiveRecursively(false);
	}
	
	private void ConnectEvents() {
		Note.PerfectZoneReached	+= new Note.PerfectZoneReachedEventHandler(NoteCaught);
		ScoreEmitter.BonusScore += new ScoreEmitter.BonusScoreEventHandler(ChopinBonusScore);
	}
	
	/// <summary>
	/// Play Animation based on behavior of note
	/// </summary>
	private void NoteCaught() {
		PlayArmRandomAnimation();
		PlayHeadRandomAnimation();
		// Runs after the arm and head picks, so the shoe's clip is independent of them.
		PlayShoeRandomAnimation();
	}
	
	private void ChopinBonusScore() {
		// Length-1 is Disapproval, which PlayHeadRandomAnimation and LateUpdate later switch back
		// to Idle.
		rightArmAnimation.CrossFade(rightArmAnimationName[rightArmAnimationName.Length-1], 0.1f);
		// Index 1 of the front clips is Disapproval.
		frontAnimation.Play(frontAnimationName[1]);
	}
	
	
	/// <summary>
	/// Plays random animation on arms
	/// </summary>
	private void PlayArmRandomAnimation() {
		// The upper bound is excluded, so this picks 1 to 7 and can land on Disapproval; the left
		// arm's range is 1 to 6.
		randomArmAnimation = Random.Range(1, rightArmAnimationName.Length);
		rightArmAnimation.CrossFade(rightArmAnimationName[randomArmAnimation], 0.1f);
		
		randomArmAnimation = Random.Range(1, leftArmAnimationName.Length);
		leftArmAnimation.CrossFade(leftArmAnimationName[randomArmAnimation], 0.1f);
	}
	
	
	/// <summary>
	/// Play random animation on head
	/// </summary>	
	private void PlayHeadRandomAnimation() {
		// Runs after PlayArmRandomAnimation. A running bonus is cancelled: the front goes to Idle,
		// and a right arm playing Disapproval, including when the random pick just chose it, goes
		// to Idle.
		frontAnimation.Play(frontAnimationName[0]);
		if (rightArmAnimation.IsPlaying(rightArmAnimationName[rightArmAnimationName.Length-1])) { 
			rightArmAnimation.Play(rightArmAnimationName[0]);
		}
		// Picks 1 or 2: MoveRight or MoveLeft.
		randomHeadAnimation = Random.Range(1, 3);
		headAnimation.Play(headAnimationName[randomHeadAnimation]);
	}
	
	
	/// <summary>
	/// Play random animation on shoe
	/// </summary>
	private void PlayShoeRandomAnimation() {
		// Picks 1 or 2: MoveHigh or MoveLow.
		randomShoeAnimation = Random.Range(1, 3);
		shoeAnimation.CrossFade(shoeAnimationName[randomShoeAnimation], 0.1f);
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (!rightArmAnimation.isPlaying) {
			rightArmAnimation.Play(rightArmAnimationName[0]);
		}
		
		if (!leftArmAnimation.isPlaying) {
			leftArmAnimation.Play(leftArmAnimationName[0]);
		}
		
		// When the head stops, the front and a right arm held in Disapproval also go back to Idle
		// before the head restarts.
		if (!headAnimation.isPlaying) {
		   	frontAnimation.Play(frontAnimationName[0]);
			if (rightArmAnimation.IsPlaying(rightArmAnimationName[rightArmAnimationName.Length-1])) { 
				rightArmAnimation.Play(rightArmAnimationName[0]);
			}
			headAnimation.Play(headAnimationName[0]);
		}
		
		if (!shoeAnimation.isPlaying) {
			shoeAnimation.Play(shoeAnimationName[0]);
		}
		
		// The end of the front's Disapproval also ends the arm's Disapproval.
		if (!frontAnimation.isPlaying) {
			frontAnimation.Play(frontAnimationName[0]);
			if (rightArmAnimation.IsPlaying(rightArmAnimationName[rightArmAnimationName.Length-1])) { 
				rightArmAnimation.Play(rightArmAnimationName[0]);
			}
		}
	}
	
	/// <summary>
	/// Returns the clip length in seconds, the same delay after which HideCurrentAttack hides this
	/// effect and advances the index.
	/// </summary>
	public float ReleaseAttack() {
		Attacks[currentAttack].gameObject.SetActiveRecursively(true);
		Attacks[currentAttack].animation.Play ();
		Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);
		return Attacks[currentAttack].animation.clip.length;
	}
	
	/// <summary>
	/// Same as ReleaseAttack, but for the Hits array and HideCurrentHit.
	/// </summary>
	public float ReleaseHit() {
		Hits[currentHit].gameObject.SetActiveRecursively(true);
		Hits[currentHit].animation.Play ();
		Invoke("HideCurrentHit", Hits[currentHit].animation.clip.length);
		return Hits[currentHit].animation.clip.length;
	}
	
	private void HideCurrentAttack () {
		Attacks[currentAttack].gameObject.SetActiveRecursively(false);
		// Wraps to 0 after the last entry; with 2 attacks the order is 0, 1, 0.
		if (currentAttack < Attacks.Length - 1)
			++ currentAttack;
		else
			currentAttack = 0;
	}
	
	private void HideCurrentHit () {
		Hits[currentHit].gameObject.SetActiveRecursively(false);
		// Wraps to 0 after the last hit, like the attack cycle.
		if (currentHit < Hits.Length - 1)
			++ currentHit;
		else
			currentHit = 0;
	}
}
