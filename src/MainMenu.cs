/*
 * Runs the main menu screen. It wires the base class's tutorial and service buttons to handlers,
 * then slides whole boards of buttons in and out by building keyframe sequences for
 * Animate.Instance. Each move method takes a bool: true brings its board to its shown x positions,
 * false pushes it away. Most move methods store their own name from MainMenuBoardsMovement in
 * lastMovedMenu, which later open calls check and Start replays by name. Update and OnGUI refresh
 * the multiplayer controls and the competition label, and Start sets Instance and fills Pinezka.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenu : Buttons
{
	/// <summary>
	/// Set once Initialize has claimed the static instance, so later calls return at once.
	/// </summary>
	private bool initialized = false;	
	/// <summary>
	/// Replaced in Start by Pinezka1 to Pinezka6, so index 0 to 5 follows the order of those six
	/// fields for PinezkaSetActive and for callers outside this class.
	/// </summary>
	public Transform[] Pinezka 					= new Transform[6];
	
	
	/// <summary>
	/// Maps each board's TitleSelector index to the exact name of its move method. Start hands a
	/// stored name to StartCoroutine, which finds the method by that string, so renaming a move
	/// method means changing its entry here.
	/// </summary>
	Dictionary<int, string> MainMenuBoardsMovement = new Dictionary<int, string>
	{
        {0,"moveMainMenu"    },
        {1,"moveOnePlayerEvent"     },
        {2,"moveTwoPlayersEvent"      },
        {3,"moveChapterSelectEvent" },
        {4,"moveCreditsEvent"       },		
        {5,"moveCompetionEvent"     },
        {6,"moveHelpEvent"          }		
    };
		

	#region instance
	
	/// <summary>
	/// Holds the first MainMenu that ran Initialize; later ones leave it unchanged.
	/// </summary>
	private static MainMenu instance = null;
	
	
	public static MainMenu Instance
	{   
	    get
		{
			return instance;
		}
	}
	
	/// <summary>
	/// The first call on the first MainMenu claims the static instance. A second MainMenu finds
	/// Instance already set and returns without becoming initialized, so Instance keeps pointing at
	/// the first one.
	/// </summary>
	public void Initialize () 
	{  
		if( initialized )
			return;
	 
		if( Instance != null )
			return;
	 
		instance = this;
	 
		if( instance != null )
			initialized = true;
	}
	
	#endregion
	
	/// <summary>
	/// Subscribes with +=, and Start calls it once. A second call would add each handler again, so
	/// one release would run it twice.
	/// </summary>
	private void AddTutorialDelegates()
	{
		exitBtn1.Input += TutorialButtonAction;
		exitBtn2.Input += TutorialButtonAction;
		exitBtn3.Input += TutorialButtonAction;
		exitBtn4.Input += TutorialButtonAction;
		exitBtn5.Input += TutorialButtonAction;
		exitBtn6.Input += TutorialButtonAction;
		exitBtn7.Input += TutorialButtonAction;
		pianoKey.Input 	+= TutorialButtonAction;
		multiplier.Input+= TutorialButtonAction;
		gameBar.Input 	+= TutorialButtonAction;
		pause.Input 	+= TutorialButtonAction;
		bonus.Input 	+= TutorialButtonAction;
		pianoString.Input 	+= TutorialButtonAction;
		score.Input 		+= TutorialButtonAction;
		GameCenter.Input	+= GameCenterAction;
		GameCenter2.Input	+= GameCenter2Action;
		Shop.Input 			+= ShopAction;
		FeLogo.Input		+= FeLogoAction;
			
	}
	
	private void FeLogoAction(InputPhase inputPhase, BrodcastCollider brodcastCollider)
	{	
		switch (inputPhase)
		{
			
		case InputPhase.InputEnded:
		break;
		}
	}
	
	/// <summary>
	/// Acts only when input ends. It hides HelpIPadEn, then lets ShowPopup pick a popup from the
	/// collider's GameObject name, so the help image is gone before any popup shows.
	/// </summary>
	private void TutorialButtonAction(InputPhase inputPhase, BrodcastCollider brodcastCollider)
	{	
		switch (inputPhase)
		{
			
		case InputPhase.InputEnded:
			HelpIPadEn.gameObject.SetActiveRecursively(false);
			ShowPopup(brodcastCollider.name);
		break;
		}
	}
	
	/// <summary>
	/// Opens the achievement board when the press ends; other input phases are ignored.
	/// </summary>
	private void GameCenterAction(InputPhase inputPhase, BrodcastCollider brodcastCollider)
	{	
		switch (inputPhase)
		{		
		case InputPhase.InputEnded:
		GCManager.Instance.showAchievementBoard();
		break;
		}
	}
	
	private void ShopAction(InputPhase inputPhase, BrodcastCollider brodcastCollider)
	{	
		switch (inputPhase)
		{
		case InputPhase.InputEnded:
		break;
		}
	}
	
	
	
	/// <summary>
	/// Opens the leaderboard when the press ends; other input phases are ignored.
	/// </summary>
	private void GameCenter2Action(InputPhase inputPhase, BrodcastCollider brodcastCollider)
	{	
		switch (inputPhase)
		{		
		case InputPhase.InputEnded:
		GCManager.Instance.showLeaderBoard();
		break;
		}
	}
	
	
	/// <summary>
	/// Shows or hides the whole MainMenuAnim hierarchy, children included.
	/// </summary>
	private void MenuAnim(bool status)
	{
		MainMenuAnim.gameObject.SetActiveRecursively(status);
	}
	
	
	
	
	
	/// <summary>
	/// Matches the collider name against fixed image names and activates one popup hierarchy.
	/// "exit.png" and any unmatched name both only hide HelpIPadEn, which TutorialButtonAction has
	/// already done.
	/// </summary>
	private void ShowPopup(string bcName)
	{
		switch(bcName)
		{
		case "perfect.png":
			popMessages.gameObject.SetActiveRecursively(true);
			break;
		case "score.png":
			popPoints.gameObject.SetActiveRecursively(true);
			break;
		case "klawisz.png":
			popPiano.gameObject.SetActiveRecursively(true);
			break;
		case "pasek.png":
			popPower.gameObject.SetActiveRecursively(true);
			break;
		case "nutki.png":
			popMultiplier.gameObject.SetActiveRecursively(true);
			break;
		case "pauza.png":
			popPause.gameObject.SetActiveRecursively(true);
			break;
		case "struna.png":
			popStrings.gameObject.SetActiveRecursively(true);
			break;
		case "exit.png":
			HelpIPadEn.gameObject.SetActiveRecursively(false);
			break;
		default:
			HelpIPadEn.gameObject.SetActiveRecursively(false);
			break;
		}
	}
	
	void Start () 
	{    
		Initialize();
		AddTutorialDelegates();
		// GCManager may be absent, so the text object is only handed over when an instance exists.
		if(GCManager.Instance != null)
			GCManager.Instance.updateTextObject(GCText);
		
		
		// Must come before PinezkaSetActive, which loops over this array and dereferences every
		// entry.
		Pinezka = new Transform[]{Pinezka1,Pinezka2,Pinezka3,Pinezka4,Pinezka5,Pinezka6};
		PinezkaSetActive(false);
		moveMainMenu(true);
		MenuAnim(true);
		// A board name left in lastMovedMenu is run by name with false, which slides that board
		// away. The name is then cleared so open calls are no longer refused.
		if (!string.IsNullOrEmpty(lastMovedMenu))
		{
			StartCoroutine(lastMovedMenu, false);
			lastMovedMenu 	= string.Empty;
		}
		// Help starts at screen 0, and title 0 shows the main menu caption.
		inHelpPosition 	= 0;
		HelpScreenSelector(inHelpPosition);
		TitleSelector(0);
		// Level10, the masks, the competition background and Jewelry start hidden; the move
		// methods turn them on when their board opens.
		Level10.gameObject.SetActiveRecursively(false);
		CreditsMask.gameObject.active 			= false;
		CompetitionBkg.gameObject.active 		= false;
		Jewelry.gameObject.SetActiveRecursively(false);
		if(inHelpPosition == 0)
		{
			HelpIPadEn.gameObject.SetActiveRecursively(false);
			HelpIPadBkg.gameObject.SetActiveRecursively(false);
			Help2IPadEn.gameObject.SetActiveRecursively(false);
		}
		
		// Starts empty, so OnGUI draws no text until something assigns textLabel.
		textLabel = "";
	}
	
	/// <summary>
	/// Runs every frame: PlayDuel follows Multiplayer.Instance.PlayerActive, and Disconnect follows
	/// the connection state.
	/// </summary>
	void Update () 
	{
		bool connectionAny 	= Multiplayer.Instance.isConnection();
		
		PlayDuel.gameObject.SetActiveRecursively(Multiplayer.Instance.PlayerActive);
		Disconnect.gameObject.SetActiveRecursively(connectionAny);		
		Multiplayer.Instance.MultiplayerLabelText();
		
		// While lastMovedMenu is empty and there is no connection, the label is emptied after
		// MultiplayerLabelText ran in the same frame, so anything it wrote does not stay visible.
		if (!string.IsNullOrEmpty(lastMovedMenu) || connectionAny)
		{
			return;
		}
		else
		{
			Multiplayer.Instance.MultiplayerLabel.Text 	= string.Empty;
		}
	}

	
	
	/// <summary>
	/// Draws only while CompetitionBkg is active, which moveCompetionEvent(true) turns on. It then
	/// calls mailEvent and draws textLabel in a 300 by 200 rect at x 25, y 130 on every GUI event.
	/// </summary>
	void OnGUI()
	{
		
		if (!CompetitionBkg.gameObject.active)
			return;
		ManagePoints.Instance.mailEvent();
		GUI.Label(new Rect(25, 130, 300, 200), textLabel);
	}
	
	
	public void CreditsEvent()
	{
		MenuAnim(false);	
		moveMainMenu(false);
		moveCreditsEvent(true);
	}
	
	public void CompetitionEvent()
	{
		MenuAnim(false);	
		moveMainMenu(false);
		moveCompetionEvent(true);
	}
	
	/// <summary>
	/// Unlike CreditsEvent, CompetitionEvent and HelpEvent, this keeps MainMenuAnim shown;
	/// TwoPlayersEvent and ChapterSelectEvent leave it as it is.
	/// </summary>
	public void OnePlayerEvent()
	{
		MenuAnim(true);	
		moveMainMenu(false);
		moveOnePlayerEvent(true);
	}
	
	public void TwoPlayersEvent()
	{		
		moveMainMenu(false);
		moveTwoPlayersEvent(true);
	}
	
	/// <summary>
	/// Back from the duel chapter list. It slides the chapters out and the two-player board in.
	/// moveTwoPlayersEvent(true) returns early while lastMovedMenu is set, and opening the duel
	/// closed that board and set it, so it is cleared first.
	/// </summary>
	public void DuelChapterBackOff()
	{		
		moveDuelChapterSelectEvent(false);
		lastMovedMenu = string.Empty;
		moveTwoPlayersEvent(true);
	}
	
	/// <summary>
	/// Closes the difficulty list and reopens the one-player board, then clears lastMovedSubmenu so
	/// moveDifficultyLevelSelector(true) is accepted again. moveOnePlayerEvent(true) still returns
	/// early if lastMovedMenu is set.
	/// </summary>
	public void DifficultyBackOff()
	{		
		moveDifficultyLevelSelector(false);
		moveOnePlayerEvent(true);
		lastMovedSubmenu = string.Empty;
	}
	
	public void ChapterSelectEvent()
	{	
		moveMainMenu(false);
		moveChapterSelectEvent(true);
	}

	public void HelpEvent()
	{
		MenuAnim(false);	
		moveMainMenu(false);
		moveHelpEvent(true);
	}
	
	
	/// <summary>
	/// Turns on exactly the caption whose index equals title and turns off the other six. The order
	/// matches the MainMenuBoardsMovement keys, so TitleSelector(4) shows stringCredits; a title
	/// outside 0 to 6 hides them all.
	/// </summary>
	public void TitleSelector(int title)
	{		
		Transform[] stringsAll = new Transform[]{stringMainMenu,stringOnePlayer,stringTwoPlayer, stringChapterSelect,stringCredits, stringCompetition,stringHelp};
		for(int i = 0; i<stringsAll.Length;i++)
		{
			if(title == i)
			{
				stringsAll[i].gameObject.active 			= true;
			}
			else
			{
				stringsAll[i].gameObject.active 			= false;
			}
		}
	}
	
	/// <summary>
	/// Shows or hides every Pinezka hierarchy; Start calls it with false.
	/// </summary>
	private void PinezkaSetActive(bool stat)
	{
		for(int i = 0; i < Pinezka.Length; i++)
		{
			if(stat)
				Pinezka[i].gameObject.SetActiveRecursively(true);
			else
				Pinezka[i].gameObject.SetActiveRecursively(false);
		}
	}
	
	/// <summary>
	/// Does nothing when asked to open while lastMovedMenu holds a name; closing is never refused.
	/// Both directions end by showing the credits caption and storing moveCreditsEvent in
	/// lastMovedMenu.
	/// </summary>
	public void moveCreditsEvent(bool val)
	{
			
		if (!string.IsNullOrEmpty(lastMovedMenu) && val) return;
		
		float[] x = new float[3];
		Animation[] animations = new Animation[]{ CreditsAnimation, PrezesFaceAnimation, JanuszFaceAnimation, MichalFaceAnimation,RadekFaceAnimation,DarekFaceAnimation};
		// Closing rewinds and stops each of the six animations, then hides its object and restores
		// the main background.
		if(!val)
		{
			x[0]	= 60;
			x[1]	= 60;
			x[2]	= 29;
			for(int i=0; i<animations.Length; i++)
			{
				animations[i].Rewind();
				animations[i].Stop();
				animations[i].gameObject.SetActiveRecursively(false);	
			}
			CreditsMask.gameObject.active 	= false;
			MainMenuBackground.gameObject.SetActiveRecursively(true);
		}
		else
		{
			// Opening pulls CreditsText and Back to x 29 and pushes the logo to 130; closing moves
			// the text and Back to 60 and the logo back to 29.
			x[0]	= 29;		
			x[1]	= 29;
			x[2]	= 130;
			CreditsAnimation.gameObject.SetActiveRecursively(true);
						
			for(int i=0; i<animations.Length; i++)
			{
				animations[i].Play();
				animations[i].gameObject.SetActiveRecursively(true);
			}	
			MainMenuBackground.gameObject.SetActiveRecursively(false);
			CreditsMask.gameObject.active 	= true;
			
		}
		// All three moves run together in one simultaneous keyframe with the shared speed and
		// easing.
		SequenceKeyFrame sequence = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		               	new MoveToLocalX(0, CreditsText,x[0], speed, Ease.EaseInOutBack),
						new MoveToLocalX(1, Back,x[1], speed, Ease.EaseInOutBack),
		               	new MoveToLocalX(2, FeLogo.gameObject.transform,x[2], speed, Ease.EaseInOutBack)));
		Animate.Instance.StartKeyFrame(sequence);
		
        TitleSelector(4);
        lastMovedMenu = MainMenuBoardsMovement[4];
		
	}
	
	/// <summary>
	/// Refreshes the chapter buttons' states and point texts before they slide in or out.
	/// </summary>
	public void moveChapterSelectEvent(bool val)
	{		
		if (!string.IsNullOrEmpty(lastMovedMenu) && val) return;

		ChapterEnabledSelector();
		ChapterAnimate(val, false);
		
		TitleSelector(3);
        lastMovedMenu = MainMenuBoardsMovement[3];
	}
	
	/// <summary>
	/// Duel variant: it skips the lastMovedMenu check, writes neither lastMovedMenu nor the title,
	/// and ChapterAnimate moves BackDuel instead of Back.
	/// </summary>
	public void moveDuelChapterSelectEvent(bool val)
	{			
		ChapterEnabledSelector();
		ChapterAnimate(val, true);
	}
	
	/// <summary>
	/// Level i (counting from 0) is disabled when the finished count is below i. With
	/// GetFinishedLevel() returning 2, Level1 to Level3 keep their state and Level4 to Level10 are
	/// disabled. Points come from GetLevelPoints(i+1), so that call numbers levels from 1, and all
	/// three arrays must hold ten entries.
	/// </summary>
	private void ChapterEnabledSelector()
	{
		Transform[] levels = new Transform[]{Level1,Level2,Level3,Level4,Level5,Level6,Level7,Level8,Level9,Level10};
		Transform[] points = new Transform[]{textPointsLevel1,textPointsLevel2,textPointsLevel3,textPointsLevel4,textPointsLevel5,textPointsLevel6,textPointsLevel7,textPointsLevel8,textPointsLevel9,textPointsLevel10};
		Transform[] versusFaces = new Transform[]{VersusFaceL1,VersusFaceL2,VersusFaceL3,VersusFaceL4,VersusFaceL5,VersusFaceL6,VersusFaceL7,VersusFaceL8,VersusFaceL9,VersusFaceL10};
		int finishedLevels 		= ManagePoints.Instance.GetFinishedLevel();
		
		Debug.Log(Multiplayer.Instance.isConnection());
		
		for(int i = 0; i < levels.Length; i++)
		{
			// Versus faces show only while a multiplayer connection exists.
			versusFaces[i].gameObject.active				= Multiplayer.Instance.isConnection();
			if(finishedLevels < i)
			{
				(levels[i].GetComponent(typeof(UIButton)) as UIButton).SetControlState(UIButton.CONTROL_STATE.DISABLED);
			}
			
			(points[i].GetComponent(typeof(SpriteText)) as SpriteText).Text 				= ManagePoints.Instance.GetLevelPoints(i+1).ToString();
		}
	}
	
	private void ChapterAnimate(bool val, bool isDuel)
	{
		//x[0] - x[10]
		//x[11] logo
		float[] x = new float[12];
		// Opening lays the levels out as two rows of five at x -24, -12, 0, 12 and 24 (Level1 to
		// Level5, then Level6 to Level10), with Back at 29 and the logo at 130. Closing moves all
		// to 80 except the logo, which goes to 29.
		if(!val)
		{
			for(int i = 0; i < x.Length; i++)
			{
				x[i] = 80;
			}
			x[11] = 29;
		}
		else
		{
			x[0] = x[5] = -24;
			x[1] = x[6] = -12;
			x[2] = x[7] = 0;
			x[3] = x[8] = 12;
			x[4] = x[9] = 24;
			x[10] 		= 29;
			x[11] 		= 130;
		}
		
		SequenceKeyFrame seq = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		                        new MoveToLocalX(0, Level1, x[0], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(1, Level2, x[1], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(2, Level3, x[2], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(3, Level4, x[3], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(4, Level5, x[4], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(5, Level6, x[5], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(6, Level7, x[6], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(7, Level8, x[7], speed, Ease.EaseInOutBack),
								new MoveToLocalX(8, Level9, x[8], speed, Ease.EaseInOutBack),
								new MoveToLocalX(9, Level10, x[9], speed, Ease.EaseInOutBack),								
		                        new MoveToLocalX(10, isDuel?BackDuel:Back, x[10], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(11, FeLogo.gameObject.transform, x[11], speed, Ease.EaseInOutBack)));
		
		Animate.Instance.StartKeyFrame(seq);
	}
	
	
	/// <summary>
	/// Closing the two-player board stores its name in lastMovedMenu, and the duel chapter list
	/// leaves that value alone; DuelChapterBackOff relies on this.
	/// </summary>
	public void movePlayDuelEvent()
	{
		moveTwoPlayersEvent(false);
		moveDuelChapterSelectEvent(true);
	}
	
	/// <summary>
	/// Opening leaves x[0] to x[3] at 0, so Create, Connect, Disconnect and PlayDuel return to
	/// local x 0, while Back goes to 29, the logo to 130 and IPlabel to -18.
	/// </summary>
	public void moveTwoPlayersEvent(bool val)
	{	
		if (!string.IsNullOrEmpty(lastMovedMenu) && val) return;
		
		float[] x = new float[7];
		if(!val)
		{
			x[0]	= 80;
			x[1]	= 130;
			x[2]	= 160;
			x[3]	= 160;
			x[4]	= 60;
			x[5]	= 29;
			x[6]	= 130;
		}
		else
		{
			x[4]	= 29;
			x[5]	= 130;
			x[6]	= -18;
		}
		
		SequenceKeyFrame sequence = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		               	        new MoveToLocalX(6, IPlabel,x[6], speed, Ease.EaseInOutBack),
		               	        new MoveToLocalX(0, Create,x[0], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(1, Connect,x[1], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(2, Disconnect,x[2], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(3, PlayDuel,x[3], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(4, Back,x[4], speed, Ease.EaseInOutBack),
		                        new MoveToLocalX(5, FeLogo.gameObject.transform,x[5], speed, Ease.EaseInOutBack)));
		
		(IPlabel.GetComponent(typeof(UITextField)) as UITextField).Text = Multiplayer.Instance.getStoredIP();
		// The IP field text was just refreshed from Multiplayer's stored address, on opening and
		// closing alike.
		Animate.Instance.StartKeyFrame(sequence);
        TitleSelector(2);
        lastMovedMenu = MainMenuBoardsMovement[2];
	}
	
	/// <summary>
	/// Opening leaves NewGame at x 0 and moves Continue to 0 too, except when GetFinishedLevel() is
	/// below 1 or exactly 9. Then Continue stays at 130, the same x it takes when closed: with 0 or
	/// 9 it stays at 130, with 3 it moves to 0.
	/// </summary>
	public void moveOnePlayerEvent(bool val)
	{		
		if (!string.IsNullOrEmpty(lastMovedMenu) && val) return;
		
		float[] x = new float[4];
		if(!val)
		{
			x[0]	= 80;
			x[1]	= 130;
			x[2]    = 60;
			x[3]	= 29;
		}
		else
		{
			if(ManagePoints.Instance.GetFinishedLevel() < 1 || ManagePoints.Instance.GetFinishedLevel() == 9)
			{
				x[1]	= 130;
			}
			x[2]	= 29;
			x[3]	= 130;
		}
		
		SequenceKeyFrame sequence = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
						new MoveToLocalX(0, NewGame,x[0], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(1, Continue,x[1], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(2, Back,x[2], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(4, FeLogo.gameObject.transform,x[3], speed, Ease.EaseInOutBack)));
		
		Animate.Instance.StartKeyFrame(sequence);
		
        TitleSelector(1);
        lastMovedMenu = MainMenuBoardsMovement[1];
	}
	
	/// <summary>
	/// Gated by lastMovedSubmenu instead of lastMovedMenu, and it writes neither; DifficultyBackOff
	/// clears lastMovedSubmenu.
	/// </summary>
	public void moveDifficultyLevelSelector(bool val)
	{
		if (!string.IsNullOrEmpty(lastMovedSubmenu) && val) return;
		
		float[] x = new float[6];
		if(!val)
		{
			x[0]	= 110;
			x[1]	= 90;
			x[2]	= 60;
			x[3]	= 29;
			x[4]	= 60;
			x[5]	= 130;
		}
		else
		{
			// Opening lines up DiffNormal, DiffHard and DiffChopin at x 2, with Back at 60 and
			// BackDiff at 29; closing swaps Back and BackDiff between those two spots.
			x[0]	= 2;
			x[1]	= 2;
			x[2]	= 2;
			x[3]	= 60;
			x[4]	= 29;
			x[5]	= 130;
		}
		
		SequenceKeyFrame sequence = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		                new MoveToLocalX(0, DiffNormal,x[0], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(1, DiffHard,x[1], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(2, DiffChopin,x[2], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(3, Back,x[3], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(4, BackDiff,x[4], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(5, FeLogo.gameObject.transform,x[5], speed, Ease.EaseInOutBack)));
		
		Animate.Instance.StartKeyFrame(sequence);
	}
	
	/// <summary>
	/// Besides sliding Back, the logo and the two share buttons, this toggles CompetitionBkg, which
	/// gates OnGUI. It also swaps the main background for the Jewelry objects and plays or rewinds
	/// their animations.
	/// </summary>
	public void moveCompetionEvent(bool val)
	{		
		if (!string.IsNullOrEmpty(lastMovedMenu) && val ) return;
				
		float[] x = new float[5];
		if(!val)
		{
			x[0]	= 60;
			x[1]	= 29;
			x[2]	= 130;
			x[3]	= 110;
		}
		else
		{
			x[0]	= 29;
			x[1]	= 130;
			x[2]	= -17;
			x[3]	= -9;
		}	
		CompetitionBkg.gameObject.active = val;
		MainMenuBackground.gameObject.SetActiveRecursively(!val);
		Jewelry.gameObject.SetActiveRecursively(val);
		JevelryAnimation(val);
		
		SequenceKeyFrame sequence = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		                new MoveToLocalX(0, Back,x[0], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(1, FeLogo.gameObject.transform,x[1], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(2, TwitterBtn, x[2], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(3, FacebookBtn, x[3], speed, Ease.EaseInOutBack)));
		
		Animate.Instance.StartKeyFrame(sequence);
		
        TitleSelector(5);
        lastMovedMenu = MainMenuBoardsMovement[5];
		
		
	}
	
	
	/// <summary>
	/// Plays the four Jewelry animations, or rewinds and stops them.
	/// </summary>
	private void JevelryAnimation(bool stat)
	{
		Animation[] animations = new Animation[]{ Jewelry1,Jewelry2,Jewelry3,Jewelry4};
		for(int i=0; i<animations.Length; i++)
		{
			if(stat)
				animations[i].Play();
			else
			{
				animations[i].Rewind();
				animations[i].Stop();
			}
		}	
	}
	
	/// <summary>
	/// Help reuses CreditsMask as its overlay and hides the main background while open. It calls
	/// ChangeHelpScreensForvard on open and ChangeHelpScreensBackward on close, before the slide.
	/// </summary>
	public void moveHelpEvent(bool val)
	{
		if (!string.IsNullOrEmpty(lastMovedMenu) && val) return;

		float[] x = new float[3];
		if(!val)
		{
			x[0]	= 60;
			x[1]	= 29;
			x[2]	= 60;
			ChangeHelpScreensBackward();
		}
		else
		{
			x[0]	= 29;
			x[1]	= 130;
			x[2]	= 24;
			ChangeHelpScreensForvard();
		}
		CreditsMask.gameObject.active 			= val;
		MainMenuBackground.gameObject.SetActiveRecursively(!val);
		
		SequenceKeyFrame sequence 	= new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		                new MoveToLocalX(0, Back,x[0], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(1, FeLogo.gameObject.transform,x[1], speed, Ease.EaseInOutBack)));
						
		
		Animate.Instance.StartKeyFrame(sequence);
		
        TitleSelector(6);
        lastMovedMenu = MainMenuBoardsMovement[6];
	}
	
	/// <summary>
	/// Never gated and never writes lastMovedMenu. Closing sends the six board buttons to x between
	/// -120 and -60 and the three icon buttons to 100. Opening leaves the six at 0, since a new
	/// float array is zero-filled, and puts the icons at 23, 17 and 11.
	/// </summary>
	public void moveMainMenu(bool val)
	{
		float[] x = new float[9];
		if(!val)
		{
			x[0]	= -120;
			x[1]	= -110;
			x[2]	= -100;
			x[3]	= -80;
			x[4]	= -60;
			x[5]	= -80;
			x[6]	= 100;
			x[7]	= 100;
			x[8]	= 100;
		}
		else
		{
			x[6]	= 23;
			x[7]	= 17;
			x[8]	= 11;
		}
		
		SequenceKeyFrame sequence = new SequenceKeyFrame(0,
		                new SimultaneousKeyFrame(0,
		                new MoveToLocalX(0, OnePlayer,x[0], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(1, TwoPlayers,x[1], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(2, Competition,x[2], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(3, ChapterSelect,x[3], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(4, Credits,x[4], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(5, Help_,x[5], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(6, GameCenter.gameObject.transform,x[6], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(7, GameCenter2.gameObject.transform,x[7], speed, Ease.EaseInOutBack),
		                new MoveToLocalX(8, Shop.gameObject.transform,x[8], speed, Ease.EaseInOutBack)));
		
		Animate.Instance.StartKeyFrame(sequence);
	}

    
}
