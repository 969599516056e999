/*
 * Animates a pianist figure through four Animation components (left arm, right arm, head, piano)
 * and reacts to three static events. A caught note starts random left-arm, piano and head moves. A
 * key pressed incorrectly plays head and right-arm reactions, and bonus score plays a right-arm
 * clip. LateUpdate restarts each part's first clip whenever that part stops, so every reaction
 * falls back to it. Attacks and Hits are pools that are hidden at Start and shown one entry at a
 * time; their release methods return the clip length and schedule a hide that moves on to the next
 * entry.
 */
using UnityEngine;

public class BobFigure : MonoBehaviour, IFigure
{
	#region Singleton
    
	private static BobFigure instance = null;
    
	public static BobFigure Instance { get { return instance; } }
    
	#endregion
	
	#region Initialize
	
	private bool initialized = false;
	
	/// <summary>
	/// The first instance to run this becomes Instance; any later BobFigure returns early and stays
	/// uninitialized, leaving the existing Instance in place.
	/// </summary>
	public void Initialize()
	{
		if(initialized == true)
		{
			return;
		}
		
		if(BobFigure.Instance != null)
		{
			return;
		}
		
		instance = this;
		
		if(instance != null)
		{
			initialized = true;
		}
    }
    
    #endregion
	
	public Animation leftArmAnimation;
	public Animation rightArmAnimation;
	public Animation headAnimation;
	public Animation pianoAnimation;
	
	private int randomArmAnimation;
	private int randomPianoAnimation;
	private int randomHeadAnimation;

	public Special[] Attacks;
	public Special[] Hits;
	
	private int currentAttack = 0;
	private int currentHit = 0;

	private void Start()
	{
		Initialize();
		
		ConnectEvents();
		
		// Hides every pooled effect up front so that only entries shown by ReleaseAttack or
		// ReleaseHit are visible.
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
		Note.PerfectZoneReached += new Note.PerfectZoneReachedEventHandler(NoteCaught);
		ScoreEmitter.BonusScore += new ScoreEmitter.BonusScoreEventHandler(ChopinBonusScore);
		Piano.KeyPressedIncorrectly += new Piano.KeyPressedIncorrectlyEventHandler(ChopinMissedNote);
	}
	

	private void NoteCaught()
	{	
		PlayLeftArmRandomAnimation();
		PlayPianoRandomAnimation();
		PlayHeadRandomAnimation();
	}
	
	private void ChopinMissedNote()
	{
		// Index 1 picks "Idle2" in both the head and right-arm arrays, cross-faded over 0.1 s.
		headAnimation.CrossFade(headAnimationName[1], 0.1f);
		rightArmAnimation.CrossFade(rightArmAnimationName[1], 0.1f);
	}

	private void ChopinBonusScore()
	{
		// Index 2 is "Disapproval"; with no fade length given, CrossFade uses Unity's default fade
		// time.
		rightArmAnimation.CrossFade(rightArmAnimationName[2]);
	}

	private readonly string[] leftArmAnimationName = { "Idle", 
													   "MoveNormalLow",   
													   "MoveNormalMedium", 
													   "MoveNormalHigh",      
													   "MoveSlideLow", 
													   "MoveSlideMedium",
													   "MoveSlideHigh", };
	
	private readonly string[] rightArmAnimationName = { "Idle1", 
													    "Idle2", 
													    "Disapproval" };
	
	private readonly string[] headAnimationName = { "Idle1", 
													"Idle2", 
													"MoveLeft", 
													"MoveRight", 
													"Damage" };	

	private readonly string[] pianoAnimationName = { "Idle", 
												     "MoveHigh", 
												     "MoveAverage", 
												     "MoveLow" };

	private bool PlayLeftArmRandomAnimation()
	{
		// Random.Range with ints excludes the upper bound, so with 7 names this yields 1–6 and
		// picks a Move clip, never "Idle" at index 0.
		randomArmAnimation = Random.Range(1, leftArmAnimationName.Length);
		
		leftArmAnimation.CrossFade(leftArmAnimationName[randomArmAnimation], 0.1f);
		
		return true;
	}
	
	private void PlayPianoRandomAnimation()
	{
		// The same exclusive range gives 1–3 here, so the piano always moves and never picks
		// "Idle".
		randomPianoAnimation = Random.Range(1, pianoAnimationName.Length);
		pianoAnimation.CrossFade(pianoAnimationName[randomPianoAnimation], 0.1f);
	}

	private void PlayHeadRandomAnimation()
	{
		// The head only moves when it is playing "Idle1"; Range(2, 4) yields 2 or 3 ("MoveLeft" or
		// "MoveRight"), so "Damage" at index 4 is never chosen here.
		if(headAnimation.IsPlaying(headAnimationName[0]))
		{
			randomHeadAnimation = Random.Range(2, 4);
			headAnimation.CrossFade(headAnimationName[randomHeadAnimation], 0.1f);
		}
	}


	/// <summary>
	/// Shows the current attack, plays its default clip and schedules the hide for when that clip
	/// ends. The index only advances inside HideCurrentAttack, so a second call before the hide
	/// reuses the same entry. The returned length lets callers wait for the effect.
	/// </summary>
	public float ReleaseAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(true);
		
		Attacks[currentAttack].animation.Play();
		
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
	
	private void	HideCurrentAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(false);
	
		// The index wraps round-robin; with three attacks it runs 0, 1, 2, 0.
		if(currentAttack < Attacks.Length-1)
		{
			currentAttack++;	
		}
		else
		{
			currentAttack = 0;
		}
	}
	
	private void	HideCurrentHit()
	{
		Hits[currentHit].gameObject.SetActiveRecursively(false);
	
		if(currentHit < Hits.Length-1)
		{
			currentHit++;	
		}
		else
		{
			currentHit = 0;
		}
	}

	/// <summary>
	/// This runs after the frame's animation update. A part that has finished a one-shot cross-fade
	/// is put back on its index-0 clip here.
	/// </summary>
	private void LateUpdate()
	{
		if(!headAnimation.isPlaying)
		{
			headAnimation.Play(headAnimationName[0]);
		}
		
		if(!leftArmAnimation.isPlaying)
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
}
