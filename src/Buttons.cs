/*
 * Handles the main menu's buttons. Most handlers do one of three things: slide UI transforms to
 * new local X positions through Animate keyframes; write "SceneToLoad" and "Difficulty" to
 * PlayerPrefs and load the LevelSelector scene; or forward to the ManagePoints, Multiplayer and
 * GCManager singletons. The loading flag is set by the difficulty and chapter handlers and makes
 * later presses of those buttons return early; nothing here clears it. Help screens are stepped
 * through inHelpPosition and HelpScreenSelector, which also slide the next and previous arrows.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class Buttons : MonoBehaviour {

    /// <summary>
    /// This is the duration passed to every MoveToLocalX started here.
    /// </summary>
    public float speed = 0.5f;
    public Transform OnePlayer;
    public Transform TwoPlayers;
    public Transform Continue;
    public Transform DiffNormal;
    public Transform DiffHard;
    public Transform DiffChopin;
    public Transform Credits;
    public Transform Competition;
    public Transform Help_;
    public Transform SetMail;
    public Transform Sync;
    public Transform TopScore;
    public Transform YourTop;
    public Transform EnterEmail;
	
	public Transform IPlabel;
	
	public Transform Create;
	public Transform Connect;
	public Transform Disconnect;
	public Transform PlayDuel;
	public Transform BackDuel;
	
	public Transform textPointsLevel1;
	public Transform textPointsLevel2;
	public Transform textPointsLevel3;
	public Transform textPointsLevel4;
	public Transform textPointsLevel5;
	public Transform textPointsLevel6;
	public Transform textPointsLevel7;
	public Transform textPointsLevel8;
	public Transform textPointsLevel9;
	public Transform textPointsLevel10;
	
    public Transform VersusFaceL1;
    public Transform VersusFaceL2;
    public Transform VersusFaceL3;
    public Transform VersusFaceL4;
    public Transform VersusFaceL5;
    public Transform VersusFaceL6;
    public Transform VersusFaceL7;
    public Transform VersusFaceL8;
    public Transform VersusFaceL9;
    public Transform VersusFaceL10;
    public Transform CreditsText;
    public Transform Back;
    public GameObject MainMenuAnim;
    public Transform stringMainMenu;
    public Transform stringCredits;
    public Transform stringCompetition;
    public Transform ChapterSelect;
    public Transform stringChapterSelect;
    public Transform stringOnePlayer;
    public Transform stringTwoPlayer;
    public Transform stringHelp;
	
	public Transform Level1;
	public Transform Level2;
	public Transform Level3;
	public Transform Level4;
	public Transform Level5;
	public Transform Level6;
	public Transform Level7;
	public Transform Level8;
	public Transform Level9;
	public Transform Level10;
	
	public Transform NewGame;
	
	public Transform BackDiff;
    public Animation CreditsAnimation;
    public Transform CreditsMask;
	
    public Transform MainMenuBackground;
    public Transform CompetitionBkg;
    public Transform TwitterBtn;
    public Transform FacebookBtn;
    public Transform Jewelry;
    public Animation Jewelry1;
    public Animation Jewelry2;

    public Animation Jewelry3;
    public Animation Jewelry4;
    public Animation PrezesFaceAnimation;
    public Animation JanuszFaceAnimation;
    public Animation MichalFaceAnimation;
    public Animation RadekFaceAnimation;

    public Animation DarekFaceAnimation;
    public Transform Pinezka1;
    public Transform Pinezka2;
    public Transform Pinezka3;

    public Transform Pinezka4;
    public Transform Pinezka5;
    public Transform Pinezka6;
    public Transform HelpGroup;
    public Transform HelpIPadBkg;

    public Transform HelpIPadEn;
    public BrodcastCollider pianoKey;
    public BrodcastCollider multiplier;
    public BrodcastCollider gameBar;

    public BrodcastCollider pianoString;
    public BrodcastCollider pause;
    public BrodcastCollider bonus;
    public BrodcastCollider score;
    public BrodcastCollider exitBtn1;

    public BrodcastCollider exitBtn2;
    public BrodcastCollider exitBtn3;
    public BrodcastCollider exitBtn4;
    public BrodcastCollider exitBtn5;
    public BrodcastCollider exitBtn6;

    public BrodcastCollider exitBtn7;
    public Transform popMessages;
    public Transform popMultiplier;
    public Transform popStrings;
    public Transform popPause;

    public Transform popPiano;
    public Transform popPower;
    public Transform popPoints;
    public Transform helpNext;
    public Transform helpPrevious;

    public Transform Help2IPadEn;
    public Transform help2a;
    public Transform help2b;
    public Transform help3;
    public BrodcastCollider GameCenter;
    public BrodcastCollider GameCenter2;
    public BrodcastCollider Shop;
    public BrodcastCollider FeLogo;

    public string lastMovedMenu;
    public string lastMovedSubmenu;
    public GameObject GCText;


    public void btnTweeter()
    {
    }

    public void btnFacebook()
    {
    }

    public void btnSetEmail()
    {
        moveEnterEmail(true);
    }

    /// <summary>
    /// True slides SetMail to x -60 and EnterEmail to x 0; false slides them to 60 and 120. Both
    /// moves share one SimultaneousKeyFrame, so they run together.
    /// </summary>
    public void moveEnterEmail(bool val)
    {
        int lsetMailPos = -60;
		int lEnterEmailPos = 0;
        if (!val)
        {
            lsetMailPos = 60;
            lEnterEmailPos = 120;
        }

        SequenceKeyFrame keyframe = new SequenceKeyFrame(0,
            new SimultaneousKeyFrame(0,
                new MoveToLocalX(0, SetMail, lsetMailPos, speed, Ease.EaseInOutBack),
                new MoveToLocalX(1, EnterEmail, lEnterEmailPos, speed, Ease.EaseInOutBack)));

        Animate.Instance.StartKeyFrame(keyframe);
    }


    public void testOnline(bool isOnline)
    {
        Debug.Log("Buttons :" + isOnline);
    }

    public void btnEnterEmail()
    {
    }

    public void btnTopScore()
    {
        // The handler is subscribed before the request so the reply can reach textLabel.
        // NetworkAccess receives 3 here, 4 from btnYourTop and 2 from btnSync.
        ManagePoints.labelTopScoreString += new ManagePoints.delegateTopScoreEvent(labelTopScoreString);
        ManagePoints.Instance.NetworkAccess(3);
    }

    /// <summary>
    /// This holds whichever of the top-score, your-top or sync replies arrived last; each handler
    /// overwrites it.
    /// </summary>
    public string textLabel = "";

    public void labelTopScoreString(string TopScoreString)
    {
        textLabel = TopScoreString;
    }

    public void btnYourTop()
    {
        ManagePoints.labelYourTopString += new ManagePoints.delegateYourTopEvent(labelYourTopString);
        ManagePoints.Instance.NetworkAccess(4);
    }

    public void labelYourTopString(string YourTopString)
    {
        textLabel = YourTopString;
    }

    public void btnSync()
    {
        ManagePoints.labelSyncString += new ManagePoints.delegateSyncEvent(labelSyncString);
        ManagePoints.Instance.NetworkAccess(2);
    }

    public void labelSyncString(string SyncString)
    {
        textLabel = SyncString;
    }

    /// <summary>
    /// Swaps the one-player panel for the difficulty selector and records it as the last moved
    /// submenu. Any live multiplayer connection is then dropped through btnDisconnect, which also
    /// shows the IP field again.
    /// </summary>
    public void btnNewGame()
    {
        ManagePoints.labelNewGameString += new ManagePoints.delegateNewGameEvent(labelNewGameString);
        MainMenu.Instance.moveOnePlayerEvent(false);
        MainMenu.Instance.moveDifficultyLevelSelector(true);
        lastMovedSubmenu = "moveDiff";
        lastMovedMenu = "";
		
		if (Multiplayer.Instance.isConnection())
		{
			btnDisconnect();
		}
    }

    public void btnContinue()
    {
        Debug.Log(ManagePoints.Instance.GetFinishedLevel());

        // Maps the finished level plus one to a Versus stage. For example, GetFinishedLevel
        // returning 2 gives case 3 and WildWestVersus. A sum of 0 or above 9 writes nothing, so
        // the earlier SceneToLoad stays, yet LevelSelector still loads.
        switch (ManagePoints.Instance.GetFinishedLevel() + 1)
        {
            case 0:
                break;
            case 1:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.FranceVersus);
                break;
            case 2:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.JamaicaVersus);
                break;
            case 3:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.WildWestVersus);
                break;
            case 4:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.NewYorkVersus);
                break;
            case 5:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.JapanVersus);
                break;
            case 6:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.MoscowVersus);
                break;
            case 7:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.IrelandVersus);
                break;
            case 8:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.WarsawVersus);
                break;
            case 9:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.Warsaw2Versus);
                break;
        }

        Application.LoadLevel((int)Enums.Index.LevelSelector);
    }

    /// <summary>
    /// All three difficulty buttons start at FranceVersus and differ only in the stored Difficulty.
    /// </summary>
    public void btnDiffNormal()
    {
		if(loading == true) return;
		
		loading = true;
		 
        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.FranceVersus);
        PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Normal);
        Application.LoadLevel((int)Enums.Index.LevelSelector);
    }

    public void btnDiffHard()
    {
		if(loading == true) return;
		
		loading = true;
        
        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.FranceVersus);
        PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Hard);
        Application.LoadLevel((int)Enums.Index.LevelSelector);
    }

    public void btnDiffChopin()
    {
		if(loading == true) return;
		
		loading = true;
		
        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.FranceVersus);
        PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Chopin);
        Application.LoadLevel((int)Enums.Index.LevelSelector);
    }

    
    
    public void labelNewGameString(string key)
    {
        Debug.Log(key);
    }

    public void btnCreate()
    {
		if(Multiplayer.Instance.CreateServer())
		{
			Debug.Log("create");
			// The IP field is hidden only when CreateServer reports success; btnDisconnect shows
			// it again.
			IPlabel.gameObject.SetActiveRecursively(false);
			
		}
    }

    public void btnConnect()
    {
		// Trim drops surrounding spaces before the check. The pattern accepts only a nonempty run
		// of digits and dots, so a host name or text with inner spaces shows the error message
		// instead of connecting.
		string val = ((UITextField)IPlabel.GetComponent(typeof(UITextField))).text.Trim();
		
		Match match = Regex.Match(val, @"^[\d\.]+$");
		
		if(match.Success)
		{
			Multiplayer.Instance.remoteIP = val;
			Multiplayer.Instance.ConnectToServer();
		}
		else
		{
			Multiplayer.Instance.MultiplayerLabel.Text = "Bad IP address!";	
		}
    }

    public void btnDisconnect()
    {   
		IPlabel.gameObject.SetActiveRecursively(true);
        Multiplayer.Instance.Disconnect();
    }

    /// <summary>
    /// When connected, the server also sends the stage to the client, and both sides store the
    /// stage value itself. Offline play stores the enum value one below the chosen stage.
    /// StartLevelSelector runs in every case.
    /// </summary>
    void ChapterSelector(Enums.Stage stage)
    {
		// Setting this here makes every btnChapter handler return early after the first pick.
		loading = true;
		
        if (Multiplayer.Instance.isConnection())
        {
            if (Multiplayer.Instance.isServer())
            {
                Multiplayer.Instance.SetClientSceneLoader((int)stage);
            }
                PlayerPrefs.SetInt("SceneToLoad", (int)stage);
        }
        else
        {
            PlayerPrefs.SetInt("SceneToLoad", ((int)stage) - 1);
        }
        Multiplayer.Instance.StartLevelSelector((int)Enums.Index.LevelSelector);
    }
    public void btnChapter1()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.France);
    }

    public void btnChapter2()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.Jamaica);
    }

    public void btnChapter3()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.WildWest);
    }

    public void btnChapter4()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.NewYork);
    }

    public void btnChapter5()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.Japan);
    }

    public void btnChapter6()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.Moscow);
    }

    public void btnChapter7()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.Ireland);
    }

    public void btnChapter8()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.Warsaw);
    }

    public void btnChapter9()
    {
		if(loading == true) return;
        ChapterSelector(Enums.Stage.Warsaw2);
    }
	
	public int inHelpPosition;
	
	public void ChangeHelpScreensForvard()
    {
		// Forward stepping works only below 6 and passes the already incremented value; from 1 it
		// shows case 2. The values 5 and 6 fall to the default case, so the screen does not
		// change.
		if (inHelpPosition < 6)
		HelpScreenSelector(inHelpPosition+=1);
    }
    public void ChangeHelpScreensBackward()
    {
		// Backward stepping stops at 1, so case 0 is never reached from here.
		if (inHelpPosition > 1)
		HelpScreenSelector(inHelpPosition-=1);
    }	

    /// <summary>
    /// Each case switches help2a, help2b and help3 so that at most one page is active. Case 2
    /// leaves helpNext where the previous step put it.
    /// </summary>
    public void HelpScreenSelector(int selector)
    {
        switch (selector)
        {
            case 0:
                moveNext(false);
                movePrevious(false);
                break;
            case 1:
                HelpIPadBkg.gameObject.SetActiveRecursively(true);
                help2b.gameObject.active = false;
                help2a.gameObject.active = false;
                help3.gameObject.active = false;
                moveNext(true);
                movePrevious(false);
                break;
            case 2:
                HelpIPadBkg.gameObject.SetActiveRecursively(false);
                help2a.gameObject.active = true;
                help2b.gameObject.active = false;
                help3.gameObject.active = false;
                movePrevious(true);
                break;
            case 3:
                moveNext(true);
                HelpIPadBkg.gameObject.SetActiveRecursively(false);
                help2b.gameObject.active = true;
                help2a.gameObject.active = false;
                help3.gameObject.active = false;
                break;
            case 4:
                moveNext(false);
                help2b.gameObject.active = false;
                help2a.gameObject.active = false;
                help3.gameObject.active = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// True slides helpNext to local x 30; false slides it to 100.
    /// </summary>
    void moveNext(bool val)
    {
        int lNextPos;
        if (val)
            lNextPos = 30;
        else
            lNextPos = 100;

        SequenceKeyFrame keyframe = new SequenceKeyFrame(0,
            new SimultaneousKeyFrame(0,
                new MoveToLocalX(0, helpNext, lNextPos, speed, Ease.EaseInOutBack)));

        Animate.Instance.StartKeyFrame(keyframe);
    }

    /// <summary>
    /// True slides helpPrevious to local x -18; false slides it to -100.
    /// </summary>
    void movePrevious(bool val)
    {
        int lPrevPos;
        if (val)
            lPrevPos = -18;
        else
            lPrevPos = -100;


        SequenceKeyFrame keyframe = new SequenceKeyFrame(0,
            new SimultaneousKeyFrame(0,
                new MoveToLocalX(0, helpPrevious, lPrevPos, speed, Ease.EaseInOutBack)));

        Animate.Instance.StartKeyFrame(keyframe);
    }
    public void btnGameCenter()
    {
        GCManager.Instance.showAchievementBoard();
    }
	
	
	/// <summary>
	/// Set by the difficulty and chapter handlers and checked by them to stop repeated loads.
	/// </summary>
	bool loading = false;
}
