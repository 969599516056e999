/*
 * Runs the in-level HUD of a note-catching game. Other components report caught, released and
 * bonus notes and score through the public Increase* and Release* methods. These update counters,
 * a streak multiplier and an advantage value between 0 and 1, while LateUpdate eases the
 * multiplier bar, advantage bar and pointer toward them every frame. Start registers a single
 * static instance and hands it to NoteEmitter; pausing freezes Time.timeScale and music until the
 * pause popup's close animation ends. At level end ShowStatistics reports the scaled score and
 * takes the win path (fade, finisher movie, win popup) when advantage is at least 0.5, otherwise
 * the lose popup, after which the button handlers load the next scene, a replay or the level
 * selector.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameGUI : MonoBehaviour
{
	/// <summary>
	/// End is set by ShowStatistics and DisplayLosePopup, and NextButtonAction only continues while
	/// the state is End.
	/// </summary>
	public enum GameState
	{
		Play,
		Pause,
		End
	}
	
	/// <summary>
	/// The play/pause toggle switches displayedPopup between None and Pause and decides which way
	/// to animate from it.
	/// </summary>
	private enum GameGUIPopups
	{
		None,
		Pause,
		Win,
		Lose
	}
	
	private bool initialized = false;
	public GameState gameState;
	
	public GameObject figure1;
	public GameObject figure2;
	
	/// <summary>
	/// Used round-robin by FigureSpecialCoroutine through currentSpecialBackground, one background
	/// per figure special.
	/// </summary>
	public Special[] specialBackgroungs;
	private int currentSpecialBackground = 0;
	
	private int totalScore = 0;
	
	/// <summary>
	/// Length of the current streak toward the next multiplier step; every tenth call to
	/// IncreaseQueueNoteCount raises the multiplier and restarts it, and ResetMultiplier clears it.
	/// </summary>
	private int        queueNoteCount;
	private readonly int queueNoteLimit = 10;
	
	public Animation totalScoreAnimationComponent;
	public SpriteText totalScoreSpriteText;
	public Animation bonusScoreAnimationComponent;
	public SpriteText bonusScoreSpriteText;
	public Animation perfectBounsAnimationComponent;
	public Animation excellentBonusAnimationComponent;

	
	public  Sprite     advantageGreenBar;
	public  Transform  advantagePointer;
	/// <summary>
	/// Fraction from 0 to 1 starting at 0.5; ending at 0.5 or more counts as a win, and a value
	/// above 0.5 lets GenerateEvent show the special prompt.
	/// </summary>
	public float advantagePercent = 0.5f;
	/// <summary>
	/// Both step sizes are defaults that Start may overwrite from the difficulty and the note
	/// counts.
	/// </summary>
	private float advantageUpPercent = 0.01f;
	private float advantageDownPercent = 0.02f;
	/// <summary>
	/// Only x is animated in LateUpdate; y and z keep these values.
	/// </summary>
	private Vector3    advantagePointerLPosition = new Vector3(0, 0, -0.25f);
	/// <summary>
	/// Advantage 0 maps to x -13.45, 1 to 13.45 and 0.5 to 0.
	/// </summary>
	private float      advantagePointerMinX = -13.45f;
	private float      advantagePointerMaxX  =  13.45f;
	/// <summary>
	/// Multiplied by Time.deltaTime to give the fraction of the remaining distance covered each
	/// frame.
	/// </summary>
	private float      advantageLerpSpeed    =  1.0f;      //Animation Time
	
	public Sprite multiplierOrangeBar;
	/// <summary>
	/// Entry value-2 lights up when the multiplier reaches value, so multipliers 2 to 5 need at
	/// least four entries.
	/// </summary>
	public MeshRenderer[] multiplierXOnArray;
	public int multiplierValue = 1;
	private readonly int multiplierMaxValue = 5;
	/// <summary>
	/// Target fill of the orange bar per multiplier value; the keys must cover every value from 1
	/// to multiplierMaxValue or the lookup in LateUpdate throws.
	/// </summary>
	private readonly Dictionary<int, float> multiplierProgressDict = new Dictionary<int, float>()
	{
		{1,0.2f},
		{2,0.4f},
		{3,0.6f},
		{4,0.8f},
		{5,1.0f}
	};
	private float   multiplierLerpSpeed          = 1.0f;       // Animation Time
	
	public UIStateToggleBtn playPauseButton;
	public Transform        pausePopup;
	
	public MeshRenderer winChopin;
	public MeshRenderer winNotification;
	public Transform    winPopup;
	public MeshRenderer[] winPopupStars;
	public SpriteText   winTotalScoreSprite;
	public SpriteText   winAccuracy;
	public SpriteText   winComboAmount;
	
	public MeshRenderer loseChopin;
	public MeshRenderer loseNotification;
	public Transform    losePopup;
	public MeshRenderer[] losePopupStars;
	public SpriteText   loseTotalScoreSprite;
	public SpriteText   loseAccuracy;
	public SpriteText   loseComboAmount;
	
	private int releasedNoteAmount = 0;
	private int caughtNoteAmount   = 0;
	private int bonusAmount        = 0;
	
	/// <summary>
	/// The max scores are the denominators for star ranks and the note counts divide the advantage
	/// steps in Start.
	/// </summary>
	public int maxNormalScore = 300000;
	public int normalNoteCount;
	
	public int maxHardScore = 400000;
	public int hardNoteCount;
	
	public Transform[] specialsEvents;
	public Material fadePlaneMaterial;
	public GameObject   fadePlaneObject;
	
	/// <summary>
	/// One-shot latch shared by the Next, Play Again and Main Menu handlers; nothing here resets
	/// it, so only the first of these presses in a scene takes effect.
	/// </summary>
	private bool actionChoosen = false;
	
	private GameGUIPopups displayedPopup = GameGUIPopups.None;
	
	private SequenceKeyFrame pausePopupSeqKeyFrame;
	private SequenceKeyFrame nextButtonKeyFrame;
	/// <summary>
	/// ShowStatistics looks up the loaded scene name here, so a scene not listed makes that lookup
	/// throw KeyNotFoundException.
	/// </summary>
	private Dictionary<String, int> levelDict = new Dictionary<String, int>()
	{
		{"France", 1},
		{"Jamaica", 2},
		{"WildWest", 3},
		{"NewYork", 4},
		{"Japan", 5},
		{"Moscow", 6},
		{"Ireland", 7},
		{"Warsaw", 8},
		{"Warsaw2", 9}
	};
	/// <summary>
	/// Applied only when the final score is reported or shown; star ranks use the raw totalScore.
	/// Example: raw 10000 on Hard is shown as 12000.
	/// </summary>
	private Dictionary<Enums.Difficulty, float> totalScoreMultiplier = new Dictionary<Enums.Difficulty, float>()
	{
		{Enums.Difficulty.Easy, 0.8f},
		{Enums.Difficulty.Normal, 1.0f},
		{Enums.Difficulty.Hard, 1.2f},
		{Enums.Difficulty.Chopin, 1.4f}
	};
	
	private SequenceKeyFrame winKeyFrame;
	private SequenceKeyFrame winLosePopupSeqKeyFrame;
	
	/// <summary>
	/// Star index to the minimum percent of the max score. Example: raw 200000 against 300000 is
	/// 66.7%, which lights stars 0 and 1 but not 2.
	/// </summary>
	private Dictionary<int, int> rankPercent = new Dictionary<int, int>()
	{
		{0, 30},
		{1, 60},
		{2, 90}
	};
	
	public GameObject[]	achievementsIcon;
	
	//Event emiting
	private SequenceKeyFrame specialEventSeqKeyFrame;
	/// <summary>
	/// True while the special prompt is on screen, which is the only time LateUpdate accepts Space
	/// as an answer.
	/// </summary>
	private bool              specialEventGenerated = false;
	
	/// <summary>
	/// Seconds the special prompt stays before it times out; GenerateEvent resets it per difficulty
	/// each time.
	/// </summary>
	private float eventDisplayTime = 3.0f;
	
	/// <summary>
	/// Set once by Initialize; a second GameGUI finds it already set and neither replaces it nor
	/// marks itself initialized.
	/// </summary>
	private static GameGUI instance = null;
	public  static GameGUI Instance
	{
		get { return GameGUI.instance; }
	}
	
	//--
	//Constructor
	//---------------------------------------------------------
	public GameGUI ()
	{
	}
	
	/// <summary>
	/// Registers this component as the shared instance on the first call only; later calls or other
	/// instances return without change.
	/// </summary>
	public void Initialize ()
	{
		if(initialized) return;
		if(Instance != null) return;
		GameGUI.instance = this;
		
		if(instance != null)
		{ 
			initialized = true;
		}
	}

	/// <summary>
	/// Initialize must run before NoteEmitter receives the instance, otherwise it would be handed
	/// null on a first run.
	/// </summary>
	private void Start()
	{
		Initialize();
		
		NoteEmitter.gameUIInstance = GameGUI.instance;
		
		Vector3 scaleVector = new Vector3(0,0,1);
		// Popups start at zero scale in x and y so the keyframe animations can grow them into
		// view.
		pausePopup.localScale = scaleVector;
		winPopup.localScale = scaleVector;
		losePopup.localScale = scaleVector;
		
		winChopin.enabled = false;
		winNotification.enabled = false;
		loseChopin.enabled = false;
		loseNotification.enabled = false;
		
		for (int i = 0; i < winPopupStars.Length; i++)
		{
			winPopupStars[i].enabled = false;
		}
		
		for (int i = 0; i < losePopupStars.Length; i++)
		{
			losePopupStars[i].enabled = false;
		}
		
		for (int i = 0; i < specialBackgroungs.Length; i++)
		{
			specialBackgroungs[i].gameObject.SetActiveRecursively(false);	
		}

		initAchievement();
		
		// Defaults the scene to load to 1; the Next and Play Again handlers overwrite it.
		PlayerPrefs.SetInt("SceneToLoad",1);
		
		// Fully transparent black, so the fade plane stays invisible until a fade animates its
		// alpha up.
		fadePlaneMaterial.color = new Color(0, 0, 0, 0);
		
		// Steps scale with the starting advantage and note count. Example: advantage 0.5 and
		// normalNoteCount 100 give up 0.01 on Easy and Normal, with down 0.005 on Easy; Normal,
		// Hard and Chopin keep down at 0.02, and Chopin's up step is half of Hard's.
		switch ((Enums.Difficulty)PlayerPrefs.GetInt("Difficulty"))
		{
			case Enums.Difficulty.Easy:
				advantageUpPercent = advantagePercent / normalNoteCount * 2.0f;
				advantageDownPercent = advantagePercent / normalNoteCount;
				break;
				
			case Enums.Difficulty.Normal:
				advantageUpPercent = advantagePercent / normalNoteCount * 2.0f;
				break;
				
			case Enums.Difficulty.Hard:
				advantageUpPercent = advantagePercent / hardNoteCount * 2.0f;
				break;
			case Enums.Difficulty.Chopin:
				advantageUpPercent = advantagePercent / hardNoteCount;
				break;
		}
		
		// Places HUD items from the GUI camera's visible half-width; without a camera named
		// GUICamera they keep their scene positions.
		GameObject GUICameraObject = GameObject.Find("GUICamera");
		if(GUICameraObject != null)
		{
			Camera guiCamera = GUICameraObject.camera;
			
			// Aspect is clamped to 1.5. Example: size 10 at 16:9 gives boundX 15, so the
			// multiplier goes to x -14, the score to -14.8 and the pause button to 13.
			float boundX = guiCamera.orthographicSize * Mathf.Clamp(guiCamera.aspect, 0f, 1.5f);
			
			Vector3 tempPos = multiplierXOnArray[0].transform.parent.localPosition;
			tempPos.x = -boundX + 1f;
			multiplierXOnArray[0].transform.parent.localPosition = tempPos;
			
			tempPos = totalScoreSpriteText.transform.parent.localPosition;
			tempPos.x = -boundX + 0.2f;
			totalScoreSpriteText.transform.parent.localPosition = tempPos;
			
			tempPos = playPauseButton.transform.localPosition;
			tempPos.x = boundX - 2f;
			playPauseButton.transform.localPosition = tempPos;
		}
	}
	
	public void IncreaseReleasedNoteAmount()
	{
		releasedNoteAmount++;
	}
	
	public void IncreaseCaughtNoteAmount()
	{
		caughtNoteAmount++;
	}
	
	public void IncreaseBonusAmount()
	{
		bonusAmount++;
	}
	
	/// <summary>
	/// Adds raw points; the difficulty factor is applied only at the end of the level.
	/// </summary>
	public void IncreaseTotalScore(int additionalScore)
	{
		totalScore += additionalScore;
		totalScoreSpriteText.Text = totalScore.ToString();
		totalScoreAnimationComponent.Play();
	}
	
	/// <summary>
	/// A step that would pass 1 is skipped entirely rather than clamped. Example: 0.995 plus 0.01
	/// would be 1.005, so the value stays 0.995.
	/// </summary>
	public void IncreaseAdvantage()
	{
		if (this.advantagePercent + this.advantageUpPercent <= 1)
		{
			this.advantagePercent += this.advantageUpPercent;
		}
	}
	
	/// <summary>
	/// Same rule at the bottom: a step that would go below 0 is skipped and the value stays where
	/// it is.
	/// </summary>
	public void DecreaseAdvantage()
	{
		if (this.advantagePercent - this.advantageDownPercent >= 0)
		{
			this.advantagePercent -= this.advantageDownPercent;
		}
	}
	
	public void IncreaseMultiplier()
	{
		if (multiplierValue == multiplierMaxValue) return;
		
		this.multiplierValue++;
		// Index is value minus 2: reaching 2 lights entry 0 and reaching 5 lights entry 3.
		this.multiplierXOnArray[this.multiplierValue - 2].enabled = true;
	}
	
	/// <summary>
	/// Breaking a streak drops the multiplier to 1, clears the streak count, hides every indicator
	/// and lowers advantage once.
	/// </summary>
	public void ResetMultiplier()
	{
		this.multiplierValue = 1;
		this.queueNoteCount  = 0;
		for (int i = 0; i < this.multiplierXOnArray.Length; i++)
		{
			this.multiplierXOnArray[i].enabled = false;
		}
		this.DecreaseAdvantage();
	}
	
	/// <summary>
	/// Advantage rises on every call, while the multiplier rises only on the tenth consecutive
	/// call.
	/// </summary>
	public void IncreaseQueueNoteCount()
	{
		this.queueNoteCount++;
		if (this.queueNoteCount == queueNoteLimit)
		{
			this.IncreaseMultiplier();
			this.queueNoteCount = 0;
		}
		this.IncreaseAdvantage();
	}
	
	/// <summary>
	/// Returns the bonus animation length so the caller can wait for it; the excellent variant
	/// below differs only in which badge animation plays.
	/// </summary>
	public float ReleasePerfectBonusScore(int score)
	{
		IncreaseBonusAmount();
		
		bonusScoreSpriteText.Text = score.ToString();
		
		perfectBounsAnimationComponent.Play();
		bonusScoreAnimationComponent.Play();
		
		return bonusScoreAnimationComponent.clip.length;
	}
	
	public float ReleaseExcellentBonusScore(int score)
	{
		IncreaseBonusAmount();

		bonusScoreSpriteText.Text = score.ToString();
		
		excellentBonusAnimationComponent.Play();
		bonusScoreAnimationComponent.Play();
		
		return bonusScoreAnimationComponent.clip.length;
	}
	
	#region play/pause
	private void PlayPauseButtonAction()
	{
		PlayPauseButtonActionInit();
		// Toggles locally first, then tells the peer only when a network session is active.
		if(Network.peerType != NetworkPeerType.Disconnected) Multiplayer.Instance.NetworkPlayPauseButton();
	}
	
	/// <summary>
	/// Flips the two-state button to mirror a toggle made by the peer: state 0 becomes 1 and 1
	/// becomes 0.
	/// </summary>
	public void PlayPauseButtonRemoteState()
	{
		int[] remoteStateOrder = {1,0};
		playPauseButton.SetState(remoteStateOrder[playPauseButton.StateNum]);
	}
	
	/// <summary>
	/// Each branch stops any running pause animation before starting its own, so opening and
	/// closing tweens never run on the popup's scale together.
	/// </summary>
	public void PlayPauseButtonActionInit()
	{
		switch(displayedPopup)
		{
			case GameGUIPopups.None:
				gameState = GameState.Pause;
				displayedPopup = GameGUIPopups.Pause;
				if(pausePopupSeqKeyFrame != null) Animate.Instance.StopKeyFrame(pausePopupSeqKeyFrame);
				NoteEmitter.Instance.musicAudioSource.Pause();
				// Freezes scaled time while the popup grows; time and music resume only in
				// PausePopupAnimationFinished.
				Time.timeScale = 0;
				pausePopupSeqKeyFrame = new SequenceKeyFrame(0,
				                                             	new IAnimateKeyFrame[]
				                                             	{
																	new SimultaneousKeyFrame(1,
				                                             			new IAnimateKeyFrame[]
				                                             			{
				                                             				new NPScaleToLocalX(2, pausePopup, 1.0f, 0.5f, Ease.EaseOutBounce),
				                                             				new NPScaleToLocalY(3, pausePopup, 1.0f, 0.5f, Ease.EaseOutBounce)
																		})
				                                             	});
				Animate.Instance.StartKeyFrame(pausePopupSeqKeyFrame);
			break;
			
			// Game state returns to Play at once, but time and music stay frozen until the
			// InvokeDelagate step at the end of the shrink sequence.
			case GameGUIPopups.Pause:
				gameState = GameState.Play;
				displayedPopup = GameGUIPopups.None;
				if(pausePopupSeqKeyFrame != null) Animate.Instance.StopKeyFrame(pausePopupSeqKeyFrame);
				pausePopupSeqKeyFrame = new SequenceKeyFrame(0, 
				                                             	new IAnimateKeyFrame[]
				                                             	{
																	new SimultaneousKeyFrame(1,
			                                                    		new IAnimateKeyFrame[]
				                                             			{
				                                             				new NPScaleToLocalX(2, pausePopup, 0.0f, 0.5f, Ease.EaseInBack),
				                                             				new NPScaleToLocalY(3, pausePopup, 0.0f, 0.5f, Ease.EaseInBack)
																		}),
																	new InvokeDelagate(4, PausePopupAnimationFinished, null)
				                                             	});
				Animate.Instance.StartKeyFrame(pausePopupSeqKeyFrame);
			break;
		}
	}
	
	/// <summary>
	/// Runs last in the close sequence, so play resumes only after the popup has shrunk away.
	/// </summary>
	private void PausePopupAnimationFinished(int id, object param)
	{
        Time.timeScale = 1f;
        NoteEmitter.Instance.musicAudioSource.Play();
	}
	
	/// <summary>
	/// The latch is set even when the condition fails, so pressing Next after a loss also blocks
	/// Play Again and Main Menu.
	/// </summary>
	private void NextButtonAction()
	{
		if(actionChoosen) return;
		actionChoosen = true;
		
		if(gameState == GameState.End && advantagePercent >= 0.5f)
		{
			StartCoroutine("NextButtonCoroutine");
		}
	}
	
	private IEnumerator NextButtonCoroutine()
	{
		// && binds tighter than ||, so this reads (full game and before Warsaw2) or (demo and
		// before scene 5); otherwise the next scene wraps back to 1.
		if (!SceneLoader.isDemo && Application.loadedLevel < (int)Enums.Stage.Warsaw2 || SceneLoader.isDemo && Application.loadedLevel < 5)
		{
			PlayerPrefs.SetInt("SceneToLoad",Application.loadedLevel+1);
		}
		else
		{
			PlayerPrefs.SetInt("SceneToLoad",1);
		}
		
		// Movie unlock stage 2, set after a win in ShowStatisticsCoroutine, advances to 3 here;
		// any other stage is left alone.
		if (PlayerPrefs.GetInt(Application.loadedLevelName + "UnlockedMovies", 0) == 2)
        {
            PlayerPrefs.SetInt(Application.loadedLevelName + "UnlockedMovies", 3);
		}
		
		fadePlaneObject.SetActiveRecursively(true);
		//fade in & wait for finish
		nextButtonKeyFrame = new SequenceKeyFrame(0, 
		                                          new IAnimateKeyFrame[]
		                                          {
		                                          	new FadeInKeyFrame(1, fadePlaneMaterial, 1.0f, 1.0f, Ease.Linear),
		                                            new DelayKeyframe(2, 0.5f)
		                                          });
		Animate.Instance.StartKeyFrame(nextButtonKeyFrame);
		// 1.5 seconds covers the 1 second fade plus the 0.5 second delay of the sequence above.
		yield return new WaitForSeconds(1.5f);

		TexturePlayback.Instance.PlayMovie(Application.loadedLevelName + "Outro");
		// The outro ends on its own or when Space is pressed.
		while (TexturePlayback.Instance.PlayingMovie && !Input.GetKeyDown(KeyCode.Space))
		{
			yield return 0;
		}
		
		TexturePlayback.Instance.StopMovie();
		// Waits one frame and records whether Space is still held, so the press that skipped the
		// outro cannot also skip the credits: the loop below keeps running until Space is released
		// and pressed again.
		yield return 0;
		bool isSpacePressed = Input.GetKey(KeyCode.Space);
		
		//Display credits if last level is finished;
		if (!SceneLoader.isDemo && Application.loadedLevel == (int)Enums.Stage.Warsaw2 || SceneLoader.isDemo && Application.loadedLevel == 5)
		{
			TexturePlayback.Instance.PlayMovie(SceneLoader.isDemo ? "Buy" : "Credits");
			while (TexturePlayback.Instance.PlayingMovie && (!Input.GetKeyDown(KeyCode.Space) || isSpacePressed))
			{
				isSpacePressed = Input.GetKey(KeyCode.Space);
				yield return 0;
			}
		
			TexturePlayback.Instance.StopMovie();
		}
		
		NextButtonChangeLevel();
	}
	
	/// <summary>
	/// Unlike the checks above, this compares against Warsaw, not Warsaw2. Earlier levels move the
	/// globe to the slot of the current scene name, with unknown names falling back to 0, and load
	/// the fixed scene index; the rest go to the level selector.
	/// </summary>
	private void NextButtonChangeLevel()
	{
		if (!SceneLoader.isDemo && Application.loadedLevel < (int)Enums.Stage.Warsaw || SceneLoader.isDemo && Application.loadedLevel < 5)
		{
			Debug.Log ("NEXT LEVEL"); 
			switch(Application.loadedLevelName)
			{
				case "France":
					Globe.MoveTo(0);
					break;
				case "Jamaica":
					Globe.MoveTo(1);
					break;
				case "WildWest":
					Globe.MoveTo(2);
					break;
				case "NewYork":
					Globe.MoveTo(3);
					break;
				case "Japan":
					Globe.MoveTo(4);
					break;
				case "Moscow":
					Globe.MoveTo(5);
					break;
				case "Ireland":
					Globe.MoveTo(6);
					break;
				default:
					Globe.MoveTo(0);
					break;
			}
			Application.LoadLevel(SceneLoader.isDemo ? 6 : 20);
		}
		else
		{
			Debug.Log ("BACK TO MENU");
			Application.LoadLevel((int)Enums.Index.LevelSelector);
		}
	}
	
	/// <summary>
	/// Stores the current scene as the one to load, then leaves through the level selector.
	/// </summary>
	private void PlayAgainButtonAction()
	{
		if(actionChoosen) return;
		actionChoosen = true;
		
		PlayerPrefs.SetInt("SceneToLoad",Application.loadedLevel);
		Application.LoadLevel((int)Enums.Index.LevelSelector);
	}
	
	private void MainMenuButtonAction()
	{
		if(actionChoosen) return;
		actionChoosen = true;
		
		Application.LoadLevel((int)Enums.Index.LevelSelector);
	}
	#endregion
	
	#region communication with MainMenu
	/// <summary>
	/// Reports the difficulty-scaled score and the advantage before choosing the win or lose path.
	/// </summary>
	public void ShowStatistics()
	{
		playPauseButton.gameObject.SetActiveRecursively(false);
		
		ManagePoints.Instance.SetFinishedLevel(
		    levelDict[Application.loadedLevelName],
			Mathf.RoundToInt(totalScore * totalScoreMultiplier[(Enums.Difficulty)PlayerPrefs.GetInt("Difficulty")]),
			advantagePercent);
		
		gameState = GameState.End;

		// Winning needs advantage of at least 0.5 inclusive; exactly 0.5 wins.
		if(advantagePercent >= 0.5f)
		{
			StartCoroutine("ShowStatisticsCoroutine");
			NoteEmitter.Instance.musicAudioSource.Stop();
		}
		else
		{
			DisplayLosePopup();
		}
	}

	private void PlayFinisher()
	{
	}

	
	/// <summary>
	/// Advances movie unlock stage 1 to 2. It then fades in and shows the Chopin figure at the end
	/// of that fade, plays the finisher movie (Space skips it) and fades back before the win popup.
	/// </summary>
	private IEnumerator ShowStatisticsCoroutine()
	{
		if (PlayerPrefs.GetInt(Application.loadedLevelName + "UnlockedMovies", 0) == 1)
        {
            PlayerPrefs.SetInt(Application.loadedLevelName + "UnlockedMovies", 2);
		}
		
		fadePlaneObject.SetActiveRecursively(true);
		//fade in & wait for finish
		winKeyFrame = new SequenceKeyFrame(0, 
		                                   new IAnimateKeyFrame[]
		                                   {
		                                   	new FadeInKeyFrame(1, fadePlaneMaterial, 1.0f, 1.0f, Ease.Linear),
							                new DelayKeyframe(2, 0.5f),
							                new InvokeDelagate(4, DisplayWinChopin, null)
		                                   });
		Animate.Instance.StartKeyFrame(winKeyFrame);
		// Matches the 1 second fade plus 0.5 second delay of the first sequence.
		yield return new WaitForSeconds(1.5f);
		
		//play movie
		TexturePlayback.Instance.PlayMovie(Application.loadedLevelName + "Finisher");
		while (TexturePlayback.Instance.PlayingMovie && !Input.GetKeyDown(KeyCode.Space))
		{
			yield return 0;
		}
		
		//display win popup
		TexturePlayback.Instance.StopMovie();
		winKeyFrame = new SequenceKeyFrame(0, 
		                                   new IAnimateKeyFrame[]
		                                   {
		                                   	new FadeInKeyFrame(1, fadePlaneMaterial, 0.0f, 1.0f, Ease.Linear),
							                new InvokeDelagate(2, DisplayWinPopup, null)
		                                   });
		Animate.Instance.StartKeyFrame(winKeyFrame);
	}
	
	private void DisplayWinChopin(int id, object param)
	{
		// The Warsaw stage shows neither the Chopin figure nor the notification, and
		// DisplayWinPopup skips its sound there too.
		if (Application.loadedLevel != (int)Enums.Stage.Warsaw)
		{
			winChopin.enabled = true;
			winNotification.enabled = true;
		}
	}
	
	private void initAchievement()
	{
		foreach (GameObject achiev in achievementsIcon)
		{
			achiev.renderer.enabled = false;
		}
	}
	
	private void DisplayWinPopup(int id, object param)
	{
		NoteEmitter.Instance.musicAudioSource.Stop();
		// Accuracy is caught over released notes as a rounded percent. Example: 180 of 200 gives
		// 90.
		winTotalScoreSprite.Text = "Total Score: " + (Mathf.RoundToInt(totalScore * totalScoreMultiplier[(Enums.Difficulty)PlayerPrefs.GetInt("Difficulty")])).ToString();
		winAccuracy.Text = "Accuracy: " + Mathf.RoundToInt(((float)caughtNoteAmount/releasedNoteAmount)*100f).ToString();
		winComboAmount.Text = "Combo Amount: " + bonusAmount.ToString();
		
		switch ((Enums.Difficulty)PlayerPrefs.GetInt("Difficulty"))
		{
			case Enums.Difficulty.Easy:
			case Enums.Difficulty.Normal:
				// Loops by losePopupStars.Length while indexing winPopupStars and rankPercent, so
				// winPopupStars needs at least as many entries and the count may not exceed the
				// three rankPercent keys.
				for (int i = 0; i < losePopupStars.Length; i++)
				{
					if ((((float)totalScore)/maxNormalScore)*100f >= rankPercent[i])
					{
						winPopupStars[i].enabled = true;
					}
				}
				break;
			// Chopin and any other value fall to default and are ranked against maxHardScore.
			case Enums.Difficulty.Hard:
			default:
				for (int i = 0; i < losePopupStars.Length; i++)
				{
					if ((((float)totalScore)/maxHardScore)*100f >= rankPercent[i])
					{
						winPopupStars[i].enabled = true;
					}
				}
				break;
		}
		if (Application.loadedLevel != (int)Enums.Stage.Warsaw)
		{
			NoteEmitter.Instance.musicAudioSource.PlayOneShot((Resources.Load("Sounds/SFX/Musicality",typeof(AudioClip))as AudioClip));
		}
		// The popup waits 3 seconds, then grows to 0.8 scale.
		winLosePopupSeqKeyFrame = new SequenceKeyFrame(0, 
		                                               new IAnimateKeyFrame[]
		                                               {
		                                               	new DelayKeyframe(1, 3.0f),
														new SimultaneousKeyFrame(2,
		                                                  		new IAnimateKeyFrame[]
				                                                {
				                                                 	new NPScaleToLocalX(3, winPopup, 0.8f, 0.5f, Ease.EaseOutBounce),
				                                                   	new NPScaleToLocalY(4, winPopup, 0.8f, 0.5f, Ease.EaseOutBounce)
																}),
		                                               });
		Animate.Instance.StartKeyFrame(winLosePopupSeqKeyFrame);
	}
	
	/// <summary>
	/// Sets End and hides the pause button itself, so it gives the same result whether
	/// ShowStatistics ran first or not; the star rule matches DisplayWinPopup.
	/// </summary>
	public void DisplayLosePopup()
	{
		gameState = GameState.End;
		playPauseButton.gameObject.SetActiveRecursively(false);
		
		loseTotalScoreSprite.Text = "Total Score: " + (Mathf.RoundToInt(totalScore * totalScoreMultiplier[(Enums.Difficulty)PlayerPrefs.GetInt("Difficulty")])).ToString();
		loseAccuracy.Text = "Accuracy: " + Mathf.RoundToInt(((float)caughtNoteAmount/releasedNoteAmount)*100f).ToString();
		loseComboAmount.Text = "Combo Amount: " + bonusAmount.ToString();

		switch ((Enums.Difficulty)PlayerPrefs.GetInt("Difficulty"))
		{
			case Enums.Difficulty.Easy:
			case Enums.Difficulty.Normal:
				for (int i = 0; i < losePopupStars.Length; i++)
				{
					if ((((float)totalScore)/maxNormalScore)*100f >= rankPercent[i])
					{
						losePopupStars[i].enabled = true;
					}
				}
				break;
			case Enums.Difficulty.Hard:
			default:
				for (int i = 0; i < losePopupStars.Length; i++)
				{
					if ((((float)totalScore)/maxHardScore)*100f >= rankPercent[i])
					{
						losePopupStars[i].enabled = true;
					}
				}
				break;
		}
		
		winLosePopupSeqKeyFrame = new SequenceKeyFrame(0, 
		                                               new IAnimateKeyFrame[]
		                                               {
		                                               	new DelayKeyframe(1, 3.0f),
														new SimultaneousKeyFrame(2,
			                                                new IAnimateKeyFrame[]
			                                                {
			                                                 	new NPScaleToLocalX(3, losePopup, 0.8f, 0.5f, Ease.EaseOutBounce),
			                                                   	new NPScaleToLocalY(4, losePopup, 0.8f, 0.5f, Ease.EaseOutBounce)
															}),
		                                               });
		Animate.Instance.StartKeyFrame(winLosePopupSeqKeyFrame);
	}
	#endregion

	/// <summary>
	/// Above 0.5 advantage (strict) it shows the special prompt for 3, 2 or 1 seconds by
	/// difficulty; otherwise, when both figures exist, figure2 attacks figure1 at once.
	/// </summary>
	public void GenerateEvent()
	{
		if (this.advantagePercent > 0.5f)
		{
			switch ((Enums.Difficulty)PlayerPrefs.GetInt("Difficulty"))
			{
				case Enums.Difficulty.Hard:
					eventDisplayTime = 2.0f;
					break;
				case Enums.Difficulty.Chopin:
					eventDisplayTime = 1.0f;
					break;
				default:
					eventDisplayTime = 3.0f;
					break;
			}
			//Show special event
			specialEventSeqKeyFrame = new SequenceKeyFrame(0, 
			                                               new IAnimateKeyFrame[]
			                                               {
															   new SimultaneousKeyFrame(1,
			                                                       new IAnimateKeyFrame[]
			                                                       {
				                                                  new ScaleToLocalX(2, specialsEvents[0], 1.0f, 0.5f, Ease.EaseOutBounce),
				                                                  new ScaleToLocalY(3, specialsEvents[0], 1.0f, 0.5f, Ease.EaseOutBounce)
																   }),
				                                               new DelayKeyframe(4, eventDisplayTime),
				                                               new InvokeDelagate(5, HideEvent, false)
			                                               });
			// The final step calls HideEvent with false, so a prompt that times out gives no
			// points and no attack; LateUpdate stops this sequence when Space answers it first.
			Animate.Instance.StartKeyFrame(specialEventSeqKeyFrame);
			specialEventGenerated = true;
		}
		else if (!(figure1 == null) && !(figure2 == null))
		{
			StartCoroutine(FigureSpecialCoroutine(figure2.GetComponent(typeof(IFigure))as IFigure, figure1.GetComponent(typeof(IFigure))as IFigure));
		}
	}
	
	/// <summary>
	/// Hides the event.
	/// If I have special event generated waiting for it place and i had enought score to release it, release it;
	/// </summary>
	/// <param name='id'>
	/// Identifier.
	/// </param>
	/// <param name='releaseSpecial'>
	/// Release special.
	/// </param>
	private void HideEvent(int id, object releaseSpecial)
	{
		specialEventGenerated = false;
		specialsEvents[0].localScale = new Vector3(0, 0, 1);
		
		// The 1000 points go with an answered prompt only.
		if ((bool)releaseSpecial) ScoreEmitter.Instance.IncreaseTotalScore(1000);
		// An answered prompt makes figure1 attack figure2, the reverse of the unanswered case in
		// GenerateEvent.
		if ((bool)releaseSpecial && !(figure1 == null) && !(figure2 == null))
		{
			StartCoroutine(FigureSpecialCoroutine(figure1.GetComponent(typeof(IFigure))as IFigure, figure2.GetComponent(typeof(IFigure))as IFigure));
		}
	}
	
	/// <summary>
	/// Generate a par of figures in an active spot (methods ReleaseAttack and ReleaseHit - called from IFigure Interface)
	/// </summary>
	/// <param name='attacker'>
	/// Attacker.
	/// </param>
	/// <param name='victim'>
	/// Victim.
	/// </param>
	private IEnumerator FigureSpecialCoroutine(IFigure attacker, IFigure victim)
	{
		specialBackgroungs[currentSpecialBackground].gameObject.SetActiveRecursively(true);
		specialBackgroungs[currentSpecialBackground].animation.Play();
		yield return new WaitForSeconds(attacker.ReleaseAttack());
		yield return new WaitForSeconds(victim.ReleaseHit());
		specialBackgroungs[currentSpecialBackground].animation.Stop();
		specialBackgroungs[currentSpecialBackground].gameObject.SetActiveRecursively(false);
		
		// Advances and wraps the background index. Example: with three backgrounds it goes 0, 1,
		// 2, 0.
		if (currentSpecialBackground < specialBackgroungs.Length - 1)
		{
			currentSpecialBackground++;
		}
		else
		{
			currentSpecialBackground = 0;
		}
	}
	
	void LateUpdate()
	{
		// Answering the prompt with space hides it early and releases the attack; the scheduled
		// InvokeDelagate with false is stopped so that it does not hide it again.
		if (specialEventGenerated && Input.GetKeyDown(KeyCode.Space))
		{
			Animate.Instance.StopKeyFrame(specialEventSeqKeyFrame);
			HideEvent(5, true);
		}
		
		{ //-- Animate advantage and multiplier bars
			// Reads the bar's current fill and moves it a fraction Time.deltaTime times speed
			// toward the target, so it eases rather than jumps. Example: at 60 fps, from 0.2
			// toward 0.4, the first frame reaches about 0.2033.
			multiplierOrangeBar.ProgressBar(Sprite.ProgressDirection.Top, Mathf.Lerp(multiplierOrangeBar.progressBar[2], multiplierProgressDict[multiplierValue], Time.deltaTime * multiplierLerpSpeed));
			
			advantageGreenBar.ProgressBar(Sprite.ProgressDirection.Right, Mathf.Lerp(advantageGreenBar.progressBar[1], advantagePercent, Time.deltaTime * advantageLerpSpeed));
			
			// Target x is -13.45 plus 26.9 times advantage. Example: advantage 0.75 gives 6.725,
			// and the pointer eases toward it at the same rate as the green bar.
			advantagePointerLPosition.x = Mathf.Lerp(advantagePointerLPosition.x, advantagePointerMinX + (advantagePointerMaxX - advantagePointerMinX) * advantagePercent, Time.deltaTime * advantageLerpSpeed);
			advantagePointer.localPosition = advantagePointerLPosition;
		}
	}

}
