/*
 * Drives a three-part figure (right arm, head, legs) that reacts to gameplay events and shows
 * attack and hit effects. Start makes the first figure the shared Instance, subscribes to
 * Note.PerfectZoneReached and ScoreEmitter.BonusScore, and hides every Attack and Hit object. A
 * caught note plays random arm and head clips, and a bonus plays the head's Disapproval clip.
 * LateUpdate puts any part that has stopped back on Idle. ReleaseAttack and ReleaseHit show the
 * current effect, hide it after its clip length and step to the next one in a cycle.
 */
using UnityEngine;

public class TheGooseberriesFigure : MonoBehaviour, IFigure
{
	private bool			 initialized		 = false;
	public Animation rightArmAnimation;
	public Animation headAnimation;
	public Animation legAnimation;
	
	/// <summary>
	/// Index 0 must stay Idle, since LateUpdate plays element 0 whenever a part stops.
	/// </summary>
	private readonly		 string[] rightArmAnimationName	 	= new string[] {"Idle", "MoveNormalLow", "MoveNormalMedium", "MoveNormalHigh", "MoveSlideLow", "MoveSlideMedium", "MoveSlideHigh", "Damage"};	
	private readonly		 string[] headAnimationName		   	= new string[] {"Idle", "MoveRight", "MoveLeft", "Disapproval", "Damage"};
	private readonly		 string[] legAnimationName		  	= new string[] {"Idle", "Damage"};
	
	private int randomArmAnimation;	
	private int randomHeadAnimation;

	public Special[] Attacks;
	public Special[] Hits;
	private int currentAttack = 0;
	private int currentHit = 0;
	
	private static TheGooseberriesFigure instance = null;
	public static TheGooseberriesFigure Instance {
		get {
			return instance;
		}
	}

	public void Initialize() {
		if (initialized) {
			return;
		}
		
		// If an Instance of the class already exists, return
		if (TheGooseberriesFigure.Instance != null) {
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
		PlayRightArmRandomAnimation();
		PlayHeadRandomAnimation();
	}
	
	private void ChopinBonusScore() {
		// Index 3 of the head clips is Disapproval.
		headAnimation.Play(headAnimationName[3]);
	}
	
	
	/// <summary>
	/// Plays random animation on right arm
	/// </summary>
	private void PlayRightArmRandomAnimation() {
		// The int Random.Range excludes its upper bound, so this picks 1 to 6: the six Move clips,
		// never Idle or Damage.
		randomArmAnimation = Random.Range(1, rightArmAnimationName.Length-1);
		rightArmAnimation.CrossFade(rightArmAnimationName[randomArmAnimation], 0.1f);
	}
	
	
	/// <summary>
	/// Play random animation on head
	/// </summary>	
	private void PlayHeadRandomAnimation() {
		// Picks 1 or 2: MoveRight or MoveLeft.
		randomHeadAnimation = Random.Range(1, 3);
		headAnimation.Play(headAnimationName[randomHeadAnimation]);
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (!rightArmAnimation.isPlaying) {
			rightArmAnimation.Play(rightArmAnimationName[0]);
		}
		
		if (!headAnimation.isPlaying) {
			headAnimation.Play(headAnimationName[0]);
		}
		if (!legAnimation.isPlaying) {
			legAnimation.Play(legAnimationName[0]);
		}
	}
	
	/// <summary>
	/// Returns the clip length in seconds, the same delay after which HideCurrentAttack hides this
	/// effect. A second call before then replays the same effect, since the index only advances on
	/// hide.
	/// </summary>
	public float ReleaseAttack() {
		Attacks[currentAttack].gameObject.SetActiveRecursively(true);
		Attacks[currentAttack].animation.Play ();
		Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);
		return Attacks[currentAttack].animation.clip.length;
	}
	
	public float ReleaseHit() {
		Hits[currentHit].gameObject.SetActiveRecursively(true);
		Hits[currentHit].animation.Play ();
		Invoke("HideCurrentHit", Hits[currentHit].animation.clip.length);
		return Hits[currentHit].animation.clip.length;
	}
	
	private void HideCurrentAttack () {
		Attacks[currentAttack].gameObject.SetActiveRecursively(false);
		// Wraps to 0 after the last entry; with 3 attacks the order is 0, 1, 2, 0.
		if (currentAttack < Attacks.Length - 1)
			++ currentAttack;
		else
			currentAttack = 0;
	}
	
	private void HideCurrentHit () {
		Hits[currentHit].gameObject.SetActiveRecursively(false);
		// Wraps to 0 after the last hit, the same way as the attack cycle.
		if (currentHit < Hits.Length - 1)
			++ currentHit;
		else
			currentHit = 0;
	}
}
