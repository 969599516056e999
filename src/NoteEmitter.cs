/*
 * Schedules and releases pooled notes for one song. Start chooses a music-event animation from the
 * stored difficulty and plays it a second later. ChangeReleaseNotePath queues paths; each
 * Release*Note call reads the oldest queued path, picks white or black from it, gives it to the
 * first free note of that type and colour, and then removes it from the queue. Bonus notes skip
 * the queue and use a position passed in by the caller. The instance is also published through
 * Piano.noteEmitterInstance, where notes read enableBot.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Animation))]
public class NoteEmitter : MonoBehaviour
{
	#region Singleton
	private static NoteEmitter instance=null;
 	public static NoteEmitter Instance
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
	
    //Statics used to prevent creation of multiple instances
    public static GameGUI gameUIInstance;

    //Start/Stop Methods for bot control
    public bool enableBot = false;
    
    //Attributes used to define travel speed of the note (Normal/Special)
    public float noteBezierTime = 2f;
    public float noteEventTime = 1f;
    
    //Singleton GameObjects
    public UnityEngine.Animation sceneAnimation;
    
    private Enums.Difficulty difficulty = Enums.Difficulty.Default;
    
    public AudioSource musicAudioSource;
    public float musicStartDelay;
    //How long does it take to read (Note)animationTime
    public float releaseNoteDelay;
    private List<int> releaseNotePathList = new List<int>();

    public NotePath[] notePaths;
    
    //List of Note-Gameobjects
    public NormalNote[] normalWhiteNotes;
    public NormalNote[] normalBlackNotes;
    
    public LongNote[] longWhiteNotes;
    public LongNote[] longBlackNotes;
    
    public SlideNote[] slideWhiteNote;
    public SlideNote[] slideBlackNote;

    public BonusNote[] bonusNotes;

    //Schedule names
    private string animationName;


	// Use this for initialization
	void Start () 
	{
		Initialize();
        FillPianoStaticFields();
        // Easy and Normal share one animation, and Hard and Chopin share the other. A stored value
        // that matches none of the four cases leaves animationName unset.
        switch ((Enums.Difficulty)PlayerPrefs.GetInt("Difficulty"))
        {
            case Enums.Difficulty.Easy:
            case Enums.Difficulty.Normal:
                animationName = "NormalMusicEvents";
                break;
            case Enums.Difficulty.Hard:
            case Enums.Difficulty.Chopin:
                animationName = "HardMusicEvents";
                break;
        }
        // StartGame runs one second later and plays the chosen animation, passing its name to
        // Synchronizer.
        Invoke("StartGame", 1f);
	}
    private void StartGame()
    {
        animation.Play(animationName);
        Synchronizer.Instance.noteEmitterAnimationName = animationName;
        if (sceneAnimation != null)
            sceneAnimation.Play();
    }
	private void FillPianoStaticFields()
	{
		Piano.noteEmitterInstance = instance;
	}	
	
    /// <summary>
    /// Adds the path to the end of the queue and counts the note as released in the GUI.
    /// </summary>
    public void ChangeReleaseNotePath(int path)
    {
        releaseNotePathList.Add(path);
        gameUIInstance.IncreaseReleasedNoteAmount();
    }

    /// <summary>
    /// Even paths 0, 2, 4 and 6 are white and odd paths 1, 3 and 5 are black; for example, path 3
    /// gives Black. Any other value is treated as white.
    /// </summary>
    public Enums.NoteColor GetReleaseNoteColor(int path)
    {
        switch (path)
        {
            case 0:
            case 2:
            case 4:
            case 6:
                return Enums.NoteColor.White;
            case 1:
            case 3:
            case 5:
                return Enums.NoteColor.Black;
            default:
                return Enums.NoteColor.White;
        }
    }


    /// <summary>
    /// Requires at least one queued path; on an empty list, the index access throws.
    /// </summary>
    public void ReleaseNormalNote()
    {
        switch (GetReleaseNoteColor(releaseNotePathList[0]))
        {
            case Enums.NoteColor.Black:
                for (int black = 0; black < normalBlackNotes.Length; black++)
                {
                    if (!normalBlackNotes[black].InUse)
                    {
                        normalBlackNotes[black].Use(releaseNotePathList[0]);
                        break;
                    }
                    else if (black == normalBlackNotes.Length - 1)
                    {
                        return;
                    }
                }
                break;

            case Enums.NoteColor.White:

                for (int white = 0; white < normalWhiteNotes.Length; white++)
                {
                    if (!normalWhiteNotes[white].InUse)
                    {
                        normalWhiteNotes[white].Use(releaseNotePathList[0]);
                        break;
                    }
                    else if (white == normalWhiteNotes.Length - 1)
                    {
                        return;
                    }
                }
                break;
        }
		releaseNotePathList.RemoveAt(0);
    }



    public void ReleaseLongNote(float lenght)
    {
        switch (GetReleaseNoteColor(releaseNotePathList[0]))
        {
            case Enums.NoteColor.Black:
                for (int black = 0; black < longBlackNotes.Length; black++)
                {
                    if (!longBlackNotes[black].InUse)
                    {
                        // The length is divided by 1000 before it is passed on: 1500 becomes 1.5.
                        longBlackNotes[black].Use(releaseNotePathList[0], lenght/1000);
                        break;
                    }
                    else if (black == longBlackNotes.Length - 1)
                    {
                        return;
                    }
                }
                break;

            case Enums.NoteColor.White:

                for (int white = 0; white < longWhiteNotes.Length; white++)
                {
                    if (!longWhiteNotes[white].InUse)
                    {
                        longWhiteNotes[white].Use(releaseNotePathList[0], lenght/1000);
                        break;
                    }
                    else if (white == longWhiteNotes.Length - 1)
                    {
                        return;
                    }
                }
                break;
        }
		releaseNotePathList.RemoveAt(0);
    }

    public void ReleaseSlideNote(int side)
    {
        switch (GetReleaseNoteColor(releaseNotePathList[0]))
        {
            case Enums.NoteColor.Black:
                for (int black = 0; black < slideBlackNote.Length; black++)
                {
                    if (!slideBlackNote[black].InUse)
                    {
                        // side is cast directly to NoteSlideDirection, so the caller must pass a
                        // value defined in that enum.
                        slideBlackNote[black].Use(releaseNotePathList[0], (Enums.NoteSlideDirection)side);
                        break;
                    }
                    else if (black == slideBlackNote.Length - 1)
                    {
                        return;
                    }
                }
                break;

            case Enums.NoteColor.White:

                for (int white = 0; white < slideWhiteNote.Length; white++)
                {
                    if (!slideWhiteNote[white].InUse)
                    {
                        slideWhiteNote[white].Use(releaseNotePathList[0], (Enums.NoteSlideDirection)side);
                        break;
                    }
                    else if (white == slideWhiteNote.Length - 1)
                    {
                        return;
                    }

                }
                break;
        }
		releaseNotePathList.RemoveAt(0);
    }

	public void ReleaseSpecialAttack()
	{
		gameUIInstance.GenerateEvent();
	}

	/// <summary>
	/// If every bonus note is busy, the bonus is dropped; nothing is queued for it.
	/// </summary>
	public void ReleaseBonusNote(Vector3 lPosition,int score)
	{
		for (int bonusNote = 0; bonusNote < bonusNotes.Length; bonusNote++)
        {
            if (!bonusNotes[bonusNote].InUse)
            {								
                bonusNotes[bonusNote].Use(lPosition,score);
                break;
            }
            else if (bonusNote == bonusNotes.Length - 1)
            {
                return;
            }
        }
	}
    #region Schedule Methods

    public void StartMusic()
    {
        musicAudioSource.Play();

    }

    public void EndOfMusic()
    {
        gameUIInstance.ShowStatistics();
    }

    #endregion

    #region PathMethods

    /// <summary>
    /// pathNr indexes notePaths directly and must be within its bounds.
    /// </summary>
    public void PlayPathShakeAnimation(int pathNr, bool loop)
     {
     	notePaths[pathNr].PlayShakeAnimation(loop);
     }
     
	public void StopPathShakeAnimation(int pathNr)
	{
		notePaths[pathNr].StopShakeAnimation();
	}
    #endregion
}
