/*
 * Base behaviour for pooled note objects that travel along one of seven paths. Use claims a free
 * note and starts its path animation, and the zone methods update scoreZone and the flare colour
 * as the note passes the key. EnterKey_PreGood registers the note with the piano key for its path,
 * and ExitKey unregisters it. Drop stops everything and restores the transform from shared static
 * values so the object can be reused. Reaching the perfect zone raises a static event, and in bot
 * mode it also presses the key.
 */
using UnityEngine;
using System.Collections.Generic;

public class Note : MonoBehaviour
{
	#region Events
	public delegate void PerfectZoneReachedEventHandler();
	public static event PerfectZoneReachedEventHandler PerfectZoneReached;
	#endregion
	
    //Statics used to Reset the GameObject
    protected static Vector3 parentOrginLPosition = Vector3.zero;
    protected static Vector3 noteOrginLScale = Vector3.one;
    protected static Vector3 noteOrginLRotation = Vector3.zero;

    //Static Dictionaries used to prevent Creation of multiple Instansiations
    private static Dictionary<Enums.ScoreZone,Color> lanceFlareColorDict = new Dictionary<Enums.ScoreZone,Color>()
        {
            {Enums.ScoreZone.Good,Color.green},
            {Enums.ScoreZone.Excellent,Color.blue},
            {Enums.ScoreZone.Perfect,Color.red}
        };

    //Statics used to prevent multiple intanciation/ find
    public static Piano pianoInstance;
    public static ScoreEmitter scoreEmitterInstance;
    
    //GameObject Components + Subcomponents
    public Animation parentAnimation;
    public Animation noteAnimation;
    
    public Transform parentTransform;
    public Transform noteTransform;
    
    public LensFlare lanceFlareComponent;
    
    //Attributes
    protected bool inUse = false;

    protected int path = 0;
    
    protected Enums.ScoreZone scoreZone = Enums.ScoreZone.Default;
    
    protected readonly string[] movePath = { "0", "1", "2", "3", "4", "5", "6" };
    
    protected readonly string cleanObjectMethodName = "Drop";

    protected readonly string slowRotation = "SlowRotation";
    protected readonly string fastRotation = "FastRotation";


    protected readonly string scaleDown = "ScaleDown";


    
	/// <summary>
	/// Setting the static event to null removes every handler added so far, whichever object added
	/// it.
	/// </summary>
	void Awake ()
	{
		if(PerfectZoneReached != null)
		{
			PerfectZoneReached = null;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// Every note subscribes to the same static event, so the check below makes only the note
		// named in the event release the bonus.
		ScoreEmitter.ReleaseBonusNote += ReleaseBonusNote;
	}
	
	void ReleaseBonusNote(Note note, int score)
	{
		//fix fpor bonusnote when too many events per second are triggered
		if(!this.Equals(note))
			return;
		
		Piano.noteEmitterInstance.ReleaseBonusNote(parentTransform.localPosition, score);	
	}
	
	public bool InUse
    {
        get { return inUse; }
    }

    /// <summary>
    /// Fails for a note that is already in use. path selects a clip name from movePath, so only 0
    /// to 6 are valid.
    /// </summary>
    public virtual bool Use(int path)
    {
        if (inUse)
        {
            return false;
        }
        inUse = true;
        this.path = path;

        parentAnimation.Play(movePath[path]);

        noteAnimation.Play(slowRotation);

        return true;
    }
    
    /// <summary>
    /// Returns false if the note is not in use, so a second Drop, for example one scheduled after a
    /// catch, has no effect.
    /// </summary>
    public virtual bool Drop()
    {
        if (!inUse)
        {
            return false;
        }
        inUse = false;

        lanceFlareComponent.brightness = 0;
        lanceFlareComponent.color = lanceFlareColorDict[Enums.ScoreZone.Good];

        parentAnimation.Stop();
        
        noteAnimation.Stop();
        
        parentTransform.localPosition = parentOrginLPosition;
        noteTransform.localScale = noteOrginLScale;
        noteTransform.localEulerAngles = noteOrginLRotation;

        return true;
    }

    /// <summary>
    /// Counts the catch, stops the path movement and switches to the fast spin. Subclasses add
    /// scoring and cleanup on top of this.
    /// </summary>
    public virtual bool Catch()
    {
        if(!inUse)
        {
            return false;
        }

        NoteEmitter.gameUIInstance.IncreaseCaughtNoteAmount();

        parentAnimation.Stop();
		noteAnimation.CrossFade(fastRotation,0.2f);
        return true;
    }

    public virtual void Release()
    {
    }

    /// <summary>
    /// Sets the flare to full brightness and adds the note to its key's note list, which ExitKey
    /// later removes it from.
    /// </summary>
    public virtual void EnterKey_PreGood()
    {
        scoreZone = Enums.ScoreZone.Good;

        lanceFlareComponent.brightness = 10;
        lanceFlareComponent.color = lanceFlareColorDict[scoreZone];

        pianoInstance.keys[path].AddNote(this);
    }

    public void PreExcellent()
    {
        scoreZone = Enums.ScoreZone.Excellent;
        
        lanceFlareComponent.color = lanceFlareColorDict[scoreZone];
    }

    public void Perfect()
    {
        scoreZone = Enums.ScoreZone.Perfect;

        lanceFlareComponent.color = lanceFlareColorDict[scoreZone];
		
		if(PerfectZoneReached != null)
		{
			PerfectZoneReached();
		}

        // The bot simulates a tap on this path: it ends any earlier press and then begins a new
        // one.
        if (Piano.noteEmitterInstance.enableBot == true)
        {
            pianoInstance.Piano_Action(InputPhase.InputEnded, path);
            pianoInstance.Piano_Action(InputPhase.InputBegan, path);
        }
    }


    public void PostExcellent()
    {
        scoreZone = Enums.ScoreZone.Excellent;

        lanceFlareComponent.color = lanceFlareColorDict[scoreZone];
    }

    public void PostGood()
    {
        scoreZone = Enums.ScoreZone.Good;

        lanceFlareComponent.color = lanceFlareColorDict[scoreZone];
    }

    public virtual void ExitKey()
    {
        if (!inUse)
            return;
        lanceFlareComponent.brightness = 0;
        // The multiplier is reset only when the key reports that the note was still in its list
        // when it was removed.
        if (pianoInstance.keys[path].RemoveNote(this))
        {

            scoreEmitterInstance.ResetMultiplier();
        }
    }
}
