/*
 * Animates a figure in response to gameplay events. Each note that reaches the perfect zone
 * triggers a random arm, head and speaker move, and a bonus score plays the disapproval clips.
 * LateUpdate sends any part whose clip has ended back to its idle clip. Attack and hit effects
 * come from two pools: a release shows the current entry and plays it, then an Invoke timed to the
 * clip length hides it and moves the index on, wrapping around to zero.
 */
using UnityEngine;

public class NeNFigure : MonoBehaviour, IFigure
{	
    #region Singleton
	private static NeNFigure instance=null;
 	public static NeNFigure Instance
    {
        get { return instance; }
    }
    public void Initialize()
    {
        if(initialized)
        {
            return;
        }
        if (Instance!=null)
        {
            return;
        }
        instance = this;
        if(instance != null)
        {
            initialized=true;	
        }
        
    }
    #endregion
	
	private bool initialized;
	
	public Animation leftArmAnimation;
	public Animation headAnimation;
	public Animation speakerAnimation;
	
	
	/// <summary>
	/// Index 0 is the idle clip used by LateUpdate, and index 7 is the disapproval clip used by
	/// ChopinBonusScore. The random pick only uses the entries in between.
	/// </summary>
	private readonly string[] leftArmAnimationName = 
		{	"Idle", 
			"MoveNormalLow", 
			"MoveNormalMedium", 
			"MoveNormalHigh", 
			"MoveSlideLow", 
			"MoveSlideMedium", 
			"MoveSlideHigh",
			"Dissaproval"
		};	
	private readonly string[] headAnimationName = { "Idle", "MoveRight", "MoveLeft", "Dissaproval", "Damage"};	
	private readonly string[] speakerAnimationName = { "Idle", "MoveHigh", "MoveAverage", "MoveLow"};
	
	private int randomArmAnimation;
	private int randomHeadAnimation;
	private int randomSpeakerAnimation;
	
	public Special[] Attacks;
	public Special[] Hits;
	
	private int currentAttack;
	private int currentHit;
	
	// Use this for initialization
	void Start () 
	{
		Initialize();
		ConnectEvents();
		
		// Every effect starts hidden, so only effects that have been released are ever visible.
		for(int i=0; i < Attacks.Length; i++)
		{
			Attacks[i].gameObject.SetActiveRecursively(false);
		}
		
		for(int i=0; i < Hits.Length; i++)
		{
			Hits[i].gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Both events are static, so these handlers stay attached until something clears those events.
	/// </summary>
	private void ConnectEvents()
	{
		Note.PerfectZoneReached += NoteCaught;
		ScoreEmitter.BonusScore += ChopinBonusScore;
	}
	
	void NoteCaught()
	{
		PlayLeftArmRandomAnimation();
		PlayHeadRandomAnimation();
		PlaySpeakerRandomAnimation();
	}
	
	void ChopinMissedNote()
	{
		
	}
	
	void ChopinBonusScore()
	{		
		leftArmAnimation.CrossFade(leftArmAnimationName[7], 0.1f);		
		headAnimation.Play(headAnimationName[3]);
	}
	
	private void PlayLeftArmRandomAnimation()
	{
		// The integer Random.Range excludes its upper bound: (1, 7) yields 1 to 6, which leaves
		// out Idle and Dissaproval.
		randomArmAnimation = Random.Range(1, leftArmAnimationName.Length-1);		
		leftArmAnimation.CrossFade(leftArmAnimationName[randomArmAnimation], 0.1f);
	}
	
	private void PlayHeadRandomAnimation()
	{
		// Yields only 1 or 2, which is MoveRight or MoveLeft; Dissaproval and Damage are never
		// picked at random.
		randomHeadAnimation = Random.Range(1, 3);
		headAnimation.Play(headAnimationName[randomHeadAnimation]);
	}
	
	private void PlaySpeakerRandomAnimation()
	{
		// (1, 4) yields 1 to 3, which covers every move except Idle.
		randomSpeakerAnimation = Random.Range(1, speakerAnimationName.Length);
		speakerAnimation.CrossFade(speakerAnimationName[randomSpeakerAnimation], 0.1f);	
	}
	
	private void LateUpdate()
	{
		if(!leftArmAnimation.isPlaying)
		{
			leftArmAnimation.Play(leftArmAnimationName[0]);		
		}
		
		if(!headAnimation.isPlaying)
		{
			headAnimation.Play(headAnimationName[0]);
		}
		
		if(!speakerAnimation.isPlaying)
		{
			speakerAnimation.Play(speakerAnimationName[0]);
		}
	}
	
	/// <summary>
	/// Returns the clip length so the caller can wait for it. The index moves on only in
	/// HideCurrentAttack, so a second call before the hide replays the same attack.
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
	
	private void HideCurrentAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(false);
		
		// Wraps around the pool: with three attacks, index 2 goes back to 0 after it is hidden.
		if(currentAttack < Attacks.Length-1)
			currentAttack++;
		else
			currentAttack = 0;
	}
	
	private void HideCurrentHit()
	{
		Hits[currentHit].gameObject.SetActiveRecursively(false);
		
		if(currentHit < Hits.Length-1)
			currentHit++;		
		else
			currentHit = 0;
	}
}
