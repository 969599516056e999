/*
 * Runs a Unity main menu that shows one board and one background at a time, routes clicks from
 * BrodcastCollider buttons to per-board handlers, and starts gameplay by writing "SceneToLoad"
 * (and for new games "Difficulty") to PlayerPrefs and then loading the level selector scene. Start
 * must run first: it forces the main board on, subscribes every button group's Input event once,
 * sets which movie buttons are locked, and letterboxes the camera on narrow screens. Each board
 * follows the same chain: a Connect method subscribes, a Display method activates, an Input
 * handler turns the clicked collider's array position into that board's enum, and an Action method
 * plays a click and acts. The shared currentBoard field gates every handler, so buttons on hidden
 * boards do nothing, and movieChoosen blocks movie-board input while a movie plays.
 */
using UnityEngine;

public class GameMainMenu : MonoBehaviour {
    /// <summary>
    /// Indexed by MenuBackgrounds: DisplayBackground activates the entry whose position equals the
    /// enum value, so inspector order must follow the enum.
    /// </summary>
    public GameObject[] menuBackgrounds;
    /// <summary>
    /// Indexed by MenuBorads in the same way as menuBackgrounds, so inspector order must follow
    /// that enum.
    /// </summary>
    public GameObject[] menuBoards;

    /// <summary>
    /// Each button array is matched by position: its Input handler casts the clicked button's index
    /// to that board's button enum, so inspector order must follow the enum order.
    /// </summary>
    public BrodcastCollider[] mainButtons;
    public BrodcastCollider[] competitionButtons;
    public BrodcastCollider[] chapterSelectButtons;
    public BrodcastCollider[] creditsButtons;
    public BrodcastCollider[] helpButtons;
    public BrodcastCollider[] playButtons;
    public BrodcastCollider[] newGameDifficultyButtons;
    public BrodcastCollider[] movieSelectButtons;
    public BrodcastCollider[] inputOptionsButtons;

    /// <summary>
    /// Plays every click sound, and is paused while a movie plays and resumed when it stops or
    /// finishes.
    /// </summary>
    public AudioSource audioSource;
    public AudioSource movieAudioSource;
    /// <summary>
    /// inClip marks moving forward and outClip marks going back; most Action methods choose by
    /// whether the button is Back.
    /// </summary>
    public AudioClip inClip, outClip;
    
    /// <summary>
    /// Each value is also an index into menuBoards, and currentBoard holds one of them.
    /// </summary>
    private enum MenuBorads {
        Main,
        Competition,
        ChapterSelect,
        Credits,
        Help,
        Play,
        NewGameDifficulty,
        MovieSelect,
        InputOptions,
    }

    /// <summary>
    /// Each value is an index into menuBackgrounds.
    /// </summary>
    private enum MenuBackgrounds {
        Bkg0,
        Bkg1,
        Bkg2,
        Bkg3
    }
    
    /// <summary>
    /// Starts at the enum default, Main, which is why Start has to force the first DisplayBoard
    /// call.
    /// </summary>
    private MenuBorads currentBoard;
    private MenuBackgrounds currentBackground;

    /// <summary>
    /// Set once in Start; true when the screen is narrower than 1280:975 and the camera viewport is
    /// shrunk vertically.
    /// </summary>
    private bool needScissors;

    /// <summary>
    /// Logo, Music, iPad and iPhone only play the click sound in MainButtonAction.
    /// </summary>
    private enum MainBoardButtons {
        Play,
        Competition,
        ChapterSelect,
        Credits,
        Help,
        Exit,
        Logo,
        Music,
        iPad,
        iPhone,
        InputOptions,
    }

    /// <summary>
    /// Facebook and Twitter only play the click sound in CompetitionButtonAction.
    /// </summary>
    private enum CompetitionBoardButtons {
        Facebook,
        Twitter,
        Back,
    }

    private enum ChapterSelectBoardButtons {
        MovieSelection,
        Back,
    }

    private enum CreditsBoardButtons {
        Back,
    }

    private enum HelpBoardButtons {
        Previous,
        Next,
        Back,
    }

    // Chapter Select
    public ChapterButton[] chapterButtons;

    /// <summary>
    /// Serializable so the inspector can fill chapterButtons; the button's collider, lock cover and
    /// points label are updated together by SetChapterButtons.
    /// </summary>
    [System.Serializable]
    public class ChapterButton {
        public BrodcastCollider brodcastCollider;
        public GameObject cover;
        public SpriteText text;
    }

    /// <summary>
    /// Position i in chapterButtons maps to this enum, and SetChapterButtons unlocks entry i when i
    /// is at most the finished-level count.
    /// </summary>
    enum ChapterButtons
    {
        France,
        Jamaica,
        WildWest,
        NewYork,
        Japan,
        Moscow,
        Ireland,
        Warsaw1,
        Warsaw2,
    }

    // Credits

    public Animation creditsAnimation;

    // Help
    public GameObject[] singleHelpBoards;
    /// <summary>
    /// Six values, but SwitchSingleHelpBoard only steps between HelpBoard0 and HelpBoard3.
    /// </summary>
    private enum SingleHelpBoards
	{
        HelpBoard0,
        HelpBoard1,
        HelpBoard2,
        HelpBoard3,
        HelpBoard4,
        HelpBoard5,
    }
    /// <summary>
    /// Page of the help board currently shown; reset to HelpBoard0 each time the help board opens.
    /// </summary>
    private SingleHelpBoards currentSingleHelpBoard;

    /// <summary>
    /// singleHelp0Buttons and singleHelp0PopupButtons are both matched by position to
    /// SingleHelp0Buttons; the parent object of each popup button is the popup that gets shown or
    /// hidden.
    /// </summary>
    public BrodcastCollider[] singleHelp0Buttons;
    public BrodcastCollider[] singleHelp0PopupButtons;
    private enum SingleHelp0Buttons  
	{
        Messages,
        Multiplier,
        Pause,
        PianoKeys,
        PowerIndicator,
        Score,
        Strings,
        SuperAttacks
    }

    // Play
    private enum PlayBoradButtons {
        NewGame,
        Continue,
        Back,
    }

    /// <summary>
    /// Each of the first four values stores a difficulty and then starts the France stage; Back
    /// returns to the Play board.
    /// </summary>
    private enum NewGameDifficultyBoardButtons {
        Easy,
        Normal,
        Hard,
        Chopin,
        Back,
    }

    // Movie Select
    public GameObject[] movieSelectBoards;
    /// <summary>
    /// One entry per level; SetMoviesSelection reads the PlayerPrefs key levelName +
    /// "UnlockedMovies" to decide how many of that entry's buttons are unlocked.
    /// </summary>
    public MovieSelection[] movieSelection;
    [System.Serializable]
    public class MovieSelection {
        public string levelName;
        public MovieButton[] movieButtons;
    }
    [System.Serializable]
    public class MovieButton {
        public string movieName;
        public BrodcastCollider brodcastCollider;
        public MeshRenderer questionMark;
    }
    /// <summary>
    /// movieSelectButtons[0] is Previous and [1] is Next; both are hidden at the ends of the page
    /// range by SwitchMovieSelection.
    /// </summary>
    private enum MovieSelectBoardButtons {
        Previous,
        Next,
        Back,
    }
    /// <summary>
    /// True from PlayMovie until StopMovie or MovieFinishedPlaying; while true, movie-board input
    /// is ignored and Space stops playback.
    /// </summary>
    private bool movieChoosen;
    /// <summary>
    /// Index into movieSelectBoards for the visible page; reset to 0 each time the movie board
    /// opens.
    /// </summary>
    private int currentMovieSelectBoard;

    // Input Options
    private enum InputOptionsBoardButtons {
        Back,
    }

	// Use this for initialization
	void Start () {
        // force is required because currentBoard already equals Main by default, so a non-forced
        // call would return before activating anything.
        DisplayBoard(MenuBorads.Main, true);
        DisplayBackground(MenuBackgrounds.Bkg0, true);

        // Subscriptions happen only here; the Display methods never subscribe, so each handler is
        // attached once per button for the life of the menu.
        ConnectMainButtons();
        ConnectCompetitionButtons();
        ConnectChapterSelectButtons();
        ConnectChapterButtons();
        ConnectCreditsButtons();
        ConnectHelpButtons();
        ConnectPlayButtons();
        ConnectNewGameDifficultyButtons();
        ConnectSingleHelp0Buttons();
        ConnectSingleHelp0PopupButtons();
        ConnectMovieSelectButtons();
        ConnectMovieSelectionButtons();
        // Movie lock state is read from PlayerPrefs only at this point, not each time the movie
        // board opens.
        SetMoviesSelection();
        ConnectInputOptionsButtons();
        
        // 1280/975 is about 1.313, so 4:3 (1.333) keeps the full viewport while 5:4 (1.25) gets
        // letterboxed.
        needScissors = Camera.mainCamera.aspect < (1280.0f/975.0f);
        if(needScissors)
        {
            // h is the viewport height that gives a 4:3 view: for aspect 1.25, h = 1.25 / 1.3333 =
            // 0.9375, y = 0.0625, and the rect becomes (0, 0.03125, 1, 0.9375), centred vertically
            // with equal bands above and below.
            float h = 1.0f / (1.33333333f * (1.0f/Camera.mainCamera.aspect));
            float y = 1.0f - h;

            Rect r = new Rect(0, y*0.5f, 1, 1-y);
            Camera.mainCamera.rect = r;
        }
	}

    /// <summary>
    /// With force false, a call for the board already shown returns without touching any objects.
    /// </summary>
    void DisplayBoard(MenuBorads board, bool force)
    {
        if(!force)
        {
            if(currentBoard == board)
                return;
        }

        currentBoard = board;

        // Every board other than the chosen one is switched off recursively, so exactly one is
        // active when the enum value is within the array.
        for(int i=0; i<menuBoards.Length; ++i)
        {
            if(i == (int)board)
                menuBoards[i].SetActiveRecursively(true);
            else
                menuBoards[i].SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Same show-one-hide-the-rest logic as DisplayBoard, applied to menuBackgrounds.
    /// </summary>
    void DisplayBackground(MenuBackgrounds background, bool force)
    {
        if(!force)
        {
            if(currentBackground == background)
                return;
        }

        currentBackground = background;

        for(int i=0; i<menuBackgrounds.Length; ++i)
        {
            if(i == (int)background)
                menuBackgrounds[i].SetActiveRecursively(true);
            else
                menuBackgrounds[i].SetActiveRecursively(false);
        }
    }

    /// <summary>
    /// Space only stops a movie that PlayMovie started; StopMovie checks movieChoosen again.
    /// </summary>
    void LateUpdate()
    {
        if(movieChoosen)
        {
            if(Input.GetKeyDown(KeyCode.Space))
            {
                StopMovie();
            }
        }
    }

    void ConnectMainButtons()
    {
        for(int i=0; i<mainButtons.Length; ++i)
        {
            mainButtons[i].Input += MainButtonInput;
        }
    }

    void DisplayMainBoard()
    {
        DisplayBoard(MenuBorads.Main, false);
        DisplayBackground(MenuBackgrounds.Bkg0, false);
    }
    
    /// <summary>
    /// Only MouseDown acts; the clicked collider is found by a linear search and its position
    /// becomes the enum value, and a collider not in the array is ignored.
    /// </summary>
    void MainButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Main)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<mainButtons.Length; ++i)
            {
                if(mainButtons[i].Equals(brodcastCollider))
                {
                    // If mainButtons holds more entries than the enum has values, the cast yields
                    // an undefined value and MainButtonAction throws from its default case.
                    MainButtonAction((MainBoardButtons)i);
                    return;
                }
            }
        }

    }

    void MainButtonAction(MainBoardButtons button)
    {
        // The board check is repeated so the action cannot run if it is called while another board
        // is shown.
        if(currentBoard != MenuBorads.Main)
            return;

        // Plays before the switch, so the buttons with empty cases still give feedback.
        audioSource.PlayOneShot(inClip);
        
        switch(button)
        {

            case MainBoardButtons.Play:
                DisplayPlayBoard();
                break;
            case MainBoardButtons.Competition:
                DisplayCompetitionBoard();
                break;
            case MainBoardButtons.ChapterSelect:
                DisplayChapterSelectBoard();
                break;
            case MainBoardButtons.Credits:
                DisplayCreditsBoard();
                break;
            case MainBoardButtons.Help:
                DisplayHelpBoard();
                break;
            case MainBoardButtons.Exit:
                Application.Quit();
                break;
            case MainBoardButtons.Logo:
                break;
            case MainBoardButtons.Music:
                break;
            case MainBoardButtons.iPad:
                break;
            case MainBoardButtons.iPhone:
                break;
            case MainBoardButtons.InputOptions:
                DisplayInputOptionsBoard();
                break;

            default:
                // Reached only for an undefined enum value, such as an index past the enum's end.
                throw new UnityException("BUTTON IS MISSING");

        }
    }

    // Competition

    void ConnectCompetitionButtons()
    {
        for(int i=0; i<competitionButtons.Length; ++i)
        {
            competitionButtons[i].Input += CompetitionButtonInput;
        }
    }


    void DisplayCompetitionBoard()
    {
        DisplayBoard(MenuBorads.Competition, false);
        DisplayBackground(MenuBackgrounds.Bkg1, false);
    }

    void CompetitionButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Competition)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<competitionButtons.Length; ++i)
            {
                if(competitionButtons[i].Equals(brodcastCollider))
                {
                    CompetitionButtonAction((CompetitionBoardButtons)i);
                    return;
                }
            }
        }
    }

    void CompetitionButtonAction(CompetitionBoardButtons button)
    {
        if(currentBoard != MenuBorads.Competition)
            return;
        
        // Back plays outClip and the other buttons play inClip; the same pattern is used on the
        // Help, Play and difficulty boards.
        if(button != CompetitionBoardButtons.Back)
            audioSource.PlayOneShot(inClip);
        else
            audioSource.PlayOneShot(outClip);

        switch(button)
        {
            case CompetitionBoardButtons.Facebook:
                break;
            case CompetitionBoardButtons.Twitter:
                break;
            case CompetitionBoardButtons.Back:
                DisplayMainBoard();
                break;

            default:
                throw new UnityException("BUTTON IS MISSING");

        }
    }

    // Chapter Select

    void ConnectChapterSelectButtons()
    {
        for(int i=0; i<chapterSelectButtons.Length; ++i)
        {
            chapterSelectButtons[i].Input += ChapterSelectButtonInput;
        }
    }

    /// <summary>
    /// Background Bkg0 is shared with the main, play, difficulty, movie and input-option boards, so
    /// switching among them leaves the background unchanged.
    /// </summary>
    void DisplayChapterSelectBoard()
    {
        DisplayBoard(MenuBorads.ChapterSelect, false);
        DisplayBackground(MenuBackgrounds.Bkg0, false);

        // Lock state and points are refreshed from ManagePoints every time the board is shown, so
        // newly finished levels show up without reloading.
        SetChapterButtons();
    }

    void ChapterSelectButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.ChapterSelect)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<chapterSelectButtons.Length; ++i)
            {
                if(chapterSelectButtons[i].Equals(brodcastCollider))
                {
                    ChapterSelectButtonAction((ChapterSelectBoardButtons)i);
                    return;
                }
            }
        }
    }

    void ChapterSelectButtonAction(ChapterSelectBoardButtons button)
    {
        if(currentBoard != MenuBorads.ChapterSelect)
            return;

        // The sound is chosen per case here rather than before the switch.
        switch(button)
        {
            case ChapterSelectBoardButtons.MovieSelection:
                audioSource.PlayOneShot(inClip);
                DisplayMovieSelectBoard();
                break;
            case ChapterSelectBoardButtons.Back:
                audioSource.PlayOneShot(outClip);
                DisplayMainBoard();
                break;

            default:
                throw new UnityException("BUTTON IS MISSING");

        }
    }

    // Chapter Buttons

    void ConnectChapterButtons()
    {
        for(int i=0; i<chapterButtons.Length; ++i)
        {
            chapterButtons[i].brodcastCollider.Input += ChapterButtonInput;
        }
    }

    /// <summary>
    /// Uses the same board gate as the chapter-select board buttons; locked chapters also have
    /// their colliders disabled by SetChapterButtons, so they never raise Input.
    /// </summary>
    void ChapterButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.ChapterSelect)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<chapterButtons.Length; ++i)
            {
                if(chapterButtons[i].brodcastCollider.Equals(brodcastCollider))
                {
                    ChapterButtonAction((ChapterButtons)i);
                    return;
                }
            }
        }
    }

    void ChapterButtonAction(ChapterButtons button)
    {
        if(currentBoard != MenuBorads.ChapterSelect)
            return;

        // The chosen stage is handed over through PlayerPrefs, and the level selector scene at
        // index Enums.Index.LevelSelector is then loaded.
        audioSource.PlayOneShot(inClip);

        switch(button)
        {
            
            case ChapterButtons.France:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.FranceVersus);
                break;
            case ChapterButtons.Jamaica:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.JamaicaVersus);
                break;
            case ChapterButtons.WildWest:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.WildWestVersus);
                break;
            case ChapterButtons.NewYork:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.NewYorkVersus);
                break;
            case ChapterButtons.Japan:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.JapanVersus);
                break;
            case ChapterButtons.Moscow:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.MoscowVersus);
                break;
            case ChapterButtons.Ireland:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.IrelandVersus);
                break;
            case ChapterButtons.Warsaw1:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.WarsawVersus);
                break;
            case ChapterButtons.Warsaw2:
                PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.Warsaw2Versus);

                break;
            default:
                throw new UnityException("BUTTON IS MISSING");

        }

        // Runs after every valid case; an undefined button throws before reaching this, so no
        // scene loads.
        Application.LoadLevel((int)Enums.Index.LevelSelector);
    }

    /// <summary>
    /// Outside demo mode, chapter i is unlocked when i is at most the finished-level count; in demo
    /// mode, chapters 0 and 1 at most. Example: finished count 3 unlocks France to NewYork, or only
    /// France and Jamaica in demo.
    /// </summary>
    void SetChapterButtons()
	{
		for(int i=0; i<chapterButtons.Length; ++i)
		{
	        // && binds tighter than ||, so this reads as (not demo and i <= finished) or (demo and
	        // i <= finished and i < 2).
	        if(!SceneLoader.isDemo && i <= ManagePoints.Instance.GetFinishedLevel() || SceneLoader.isDemo && i <= ManagePoints.Instance.GetFinishedLevel() && i < 2)
	        {
	            chapterButtons[i].brodcastCollider.collider.enabled = true;
				chapterButtons[i].cover.active = false;
				// Points are looked up with i + 1, so the points store is numbered from 1 while
				// the buttons are numbered from 0.
				chapterButtons[i].text.Text = ManagePoints.Instance.GetLevelPoints(i+1).ToString();
	        }
	        else
	        {
				chapterButtons[i].brodcastCollider.collider.enabled = false;
				chapterButtons[i].cover.active = true;
                // In demo mode locked chapters always show "0"; otherwise they still show their
                // stored points.
                if (SceneLoader.isDemo)
                {
                    chapterButtons[i].text.Text = "0";
                }
                else
                {
                    chapterButtons[i].text.Text = ManagePoints.Instance.GetLevelPoints(i + 1).ToString();
                }
	        }
        }
    }

    // Credits

    void ConnectCreditsButtons()
    {
        for(int i=0; i<creditsButtons.Length; ++i)
        {
            creditsButtons[i].Input += CreditsButtonInput;
        }
    }

    void DisplayCreditsBoard()
    {
        DisplayBoard(MenuBorads.Credits, false);
        DisplayBackground(MenuBackgrounds.Bkg2, false);

		// The return to the main board is scheduled by method name for when the "Credits" clip
		// ends, so renaming DisplayMainBoard breaks that return silently.
		creditsAnimation.Play ("Credits");
		Invoke("DisplayMainBoard", creditsAnimation["Credits"].clip.length);
	}

    void CreditsButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Credits)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<creditsButtons.Length; ++i)
            {
                if(creditsButtons[i].Equals(brodcastCollider))
                {
                    CreditsButtonAction((CreditsBoardButtons)i);
                    return;
                }
            }
        }
    }

    void CreditsButtonAction(CreditsBoardButtons button)
    {
        if(currentBoard != MenuBorads.Credits)
            return;

        audioSource.PlayOneShot(outClip);

        switch(button)
        {
            case CreditsBoardButtons.Back:
				// Cancelling first stops the scheduled call from later pulling the menu back to
				// the main board from whatever board is then open.
				CancelInvoke("DisplayMainBoard");
                DisplayMainBoard();
                break;

            default:
                throw new UnityException("BUTTON IS MISSING");

        }
    }

    // Help

    void ConnectHelpButtons()
    {
        for(int i=0; i<helpButtons.Length; ++i)
        {
            helpButtons[i].Input += HelpButtonInput;
        }
    }

    /// <summary>
    /// Always opens on HelpBoard0 with Previous hidden and all page-0 popups closed; pages from
    /// index 1 up are turned off, while page 0 is not explicitly activated here.
    /// </summary>
    void DisplayHelpBoard()
    {
        DisplayBoard(MenuBorads.Help, false);
        DisplayBackground(MenuBackgrounds.Bkg3, false);
        
        currentSingleHelpBoard = SingleHelpBoards.HelpBoard0;
        for(int i=1; i<singleHelpBoards.Length; ++i)
        {
            singleHelpBoards[i].SetActiveRecursively(false);
        }

        helpButtons[0].gameObject.SetActiveRecursively(false);

        for(int i=0; i<singleHelp0PopupButtons.Length; ++i)
        {
            // Hiding the popup button's parent hides the whole popup, not just its close button.
            singleHelp0PopupButtons[i].transform.parent.gameObject.SetActiveRecursively(false);
        }
    }

    void HelpButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Help)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<helpButtons.Length; ++i)
            {
                if(helpButtons[i].Equals(brodcastCollider))
                {
                    HelpButtonAction((HelpBoardButtons)i);
                    return;
                }
            }
        }
    }

    void HelpButtonAction(HelpBoardButtons button)
    {
        if(currentBoard != MenuBorads.Help)
            return;

        // Back plays outClip and Previous and Next play inClip.
        if(button != HelpBoardButtons.Back)
            audioSource.PlayOneShot(inClip);
        else
            audioSource.PlayOneShot(outClip);

        switch(button)
        {
            case HelpBoardButtons.Previous:
                SwitchSingleHelpBoard(HelpBoardButtons.Previous);
                break;

            case HelpBoardButtons.Next:
                SwitchSingleHelpBoard(HelpBoardButtons.Next);
                break;

            case HelpBoardButtons.Back:
                DisplayMainBoard();
                break;

            default:
                throw new UnityException("BUTTON IS MISSING");

        }
    }

    // Help 0
    
    void ConnectSingleHelp0Buttons()
    {
        for(int i=0; i<singleHelp0Buttons.Length; ++i)
        {
            singleHelp0Buttons[i].Input += SingleHelp0ButtonInput;
        }
    }

    /// <summary>
    /// Active only while page 0 of the help board is shown, because these buttons live on that
    /// page.
    /// </summary>
    void SingleHelp0ButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Help || currentSingleHelpBoard != SingleHelpBoards.HelpBoard0)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<singleHelp0Buttons.Length; ++i)
            {
                if(singleHelp0Buttons[i].Equals(brodcastCollider))
                {
                    SingleHelp0ButtonAction((SingleHelp0Buttons)i);
                    return;
                }
            }
        }
    }

    void SingleHelp0ButtonAction(SingleHelp0Buttons button)
    {
        if(currentBoard != MenuBorads.Help || currentSingleHelpBoard != SingleHelpBoards.HelpBoard0)
            return;

        audioSource.PlayOneShot(inClip);
        
        // Opening one popup hides every other, so at most one page-0 popup is visible.
        DisplayHelp0Popup(button);
    }

    // Help 0 Popup

    void ConnectSingleHelp0PopupButtons()
    {
        // The loop length comes from singleHelp0Buttons while singleHelp0PopupButtons is indexed,
        // so the two arrays need the same length.
        for(int i=0; i<singleHelp0Buttons.Length; ++i)
        {
            singleHelp0PopupButtons[i].Input += SingleHelp0PopupButtonInput;
        }
    }

    void SingleHelp0PopupButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Help || currentSingleHelpBoard != SingleHelpBoards.HelpBoard0)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<singleHelp0PopupButtons.Length; ++i)
            {
                if(singleHelp0PopupButtons[i].Equals(brodcastCollider))
                {
                    SingleHelp0PopupButtonAction((SingleHelp0Buttons)i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Closing a popup plays outClip and hides the popup's parent object, found by the button's
    /// position.
    /// </summary>
    void SingleHelp0PopupButtonAction(SingleHelp0Buttons button)
    {
        if(currentBoard != MenuBorads.Help || currentSingleHelpBoard != SingleHelpBoards.HelpBoard0)
            return;

        audioSource.PlayOneShot(outClip);

        singleHelp0PopupButtons[(int)button].transform.parent.gameObject.SetActiveRecursively(false);
    }

    /// <summary>
    /// Hides the current page, steps once in the requested direction within HelpBoard0 to
    /// HelpBoard3, and shows the result; at an end the same page is hidden and shown again.
    /// </summary>
    void SwitchSingleHelpBoard(HelpBoardButtons direction)
    {
        singleHelpBoards[(int)currentSingleHelpBoard].SetActiveRecursively(false);

        switch(direction)
        {
            case HelpBoardButtons.Next:
                if((int)currentSingleHelpBoard < (int)SingleHelpBoards.HelpBoard3)
                    currentSingleHelpBoard = currentSingleHelpBoard + 1;
                break;
            case HelpBoardButtons.Previous:
                if((int)currentSingleHelpBoard > (int)SingleHelpBoards.HelpBoard0)
                    currentSingleHelpBoard = currentSingleHelpBoard - 1;
                break;
        }

        singleHelpBoards[(int)currentSingleHelpBoard].SetActiveRecursively(true);

        // Next is hidden on HelpBoard3, the last page this navigation reaches.
        if (currentSingleHelpBoard == SingleHelpBoards.HelpBoard3)
        {
            helpButtons[1].gameObject.SetActiveRecursively(false);
        }
        else
        {
            // Reactivates only when inactive, to avoid an unnecessary recursive activation.
            if (helpButtons[1].gameObject.active == false)
                helpButtons[1].gameObject.SetActiveRecursively(true);
        }

        if (currentSingleHelpBoard == SingleHelpBoards.HelpBoard0)
        {
            helpButtons[0].gameObject.SetActiveRecursively(false);
        }
        else
        {
            if (helpButtons[0].gameObject.active == false)
                helpButtons[0].gameObject.SetActiveRecursively(true);
        }

        // Coming back to page 0 closes any popup left open there.
        if(currentSingleHelpBoard == SingleHelpBoards.HelpBoard0)
        {
            for(int i=0; i<singleHelp0PopupButtons.Length; ++i)
            {
                singleHelp0PopupButtons[i].transform.parent.gameObject.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Shows the popup at the requested position and hides the rest; the loop runs over
    /// singleHelp0Buttons.Length, so both arrays must match in size.
    /// </summary>
    void DisplayHelp0Popup(SingleHelp0Buttons popup)
    {
        for(int i=0; i<singleHelp0Buttons.Length; ++i)
        {
            if((int)popup == i)
                singleHelp0PopupButtons[i].transform.parent.gameObject.SetActiveRecursively(true);
            else
                singleHelp0PopupButtons[i].transform.parent.gameObject.SetActiveRecursively(false);
        }
    }

    // Play

    void ConnectPlayButtons()
    {
        for(int i=0; i<playButtons.Length; ++i)
        {
            playButtons[i].Input += PlayButtonInput;
        }
    }

    /// <summary>
    /// Continue (playButtons[1]) is hidden when the finished-level count is 0 or 9, that is when
    /// nothing or all nine chapters are finished.
    /// </summary>
    void DisplayPlayBoard()
    {
        DisplayBoard(MenuBorads.Play, false);
        DisplayBackground(MenuBackgrounds.Bkg0, false);
        if (ManagePoints.Instance.GetFinishedLevel() == 0 || ManagePoints.Instance.GetFinishedLevel() == 9)
        {
            playButtons[1].gameObject.SetActiveRecursively(false);
        }
    }

    void PlayButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.Play)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<playButtons.Length; ++i)
            {
                if(playButtons[i].Equals(brodcastCollider))
                {
                    PlayButtonAction((PlayBoradButtons)i);
                    return;
                }
            }
        }
    }

    void PlayButtonAction(PlayBoradButtons button)
    {
        if(currentBoard != MenuBorads.Play)
            return;
        
        if(button != PlayBoradButtons.Back)
            audioSource.PlayOneShot(inClip);
        else
            audioSource.PlayOneShot(outClip);

        switch(button)
        {
            case PlayBoradButtons.NewGame:
                DisplayNewGameDifficultyBoard();
                break;
            case PlayBoradButtons.Continue:
                // The finished-level count selects the next stage: 1 finished leads to Jamaica, 8
                // finished leads to Warsaw2. In demo mode the count is clamped to 0..1, so a count
                // of 5 still loads Jamaica.
                int levelToLoad = ManagePoints.Instance.GetFinishedLevel();
                if (SceneLoader.isDemo)
                {
                    levelToLoad = Mathf.Clamp(levelToLoad, 0, 1);
                }
                Debug.Log("Finished " + levelToLoad);
                // Counts with no case, such as 0 or 9, leave "SceneToLoad" at whatever value was
                // stored before, and the level selector still loads.
                switch (levelToLoad)
                {
                    case 1:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.JamaicaVersus);
                        break;
                    case 2:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.WildWestVersus);
                        break;
                    case 3:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.NewYorkVersus);
                        break;
                    case 4:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.JapanVersus);
                        break;
                    case 5:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.MoscowVersus);
                        break;
                    case 6:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.IrelandVersus);
                        break;
                    case 7:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.WarsawVersus);
                        break;
                    case 8:
                        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.Warsaw2Versus);
                        break;
                }
                Application.LoadLevel((int)Enums.Index.LevelSelector);
                break;
            case PlayBoradButtons.Back:
                DisplayMainBoard();
                break;

            default:
                throw new UnityException("BUTTON IS MISSING");

        }
    }
    
    // New Game Difficulty

    void ConnectNewGameDifficultyButtons()
    {
        for(int i=0; i<newGameDifficultyButtons.Length; ++i)
        {
            newGameDifficultyButtons[i].Input += NewGameDifficultyButtonInput;
        }
    }

    void DisplayNewGameDifficultyBoard()
    {
        DisplayBoard(MenuBorads.NewGameDifficulty, false);
        DisplayBackground(MenuBackgrounds.Bkg0, false);
    }

    void NewGameDifficultyButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.NewGameDifficulty)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<newGameDifficultyButtons.Length; ++i)
            {
                if(newGameDifficultyButtons[i].Equals(brodcastCollider))
                {
                    NewGameDifficultyButtonAction((NewGameDifficultyBoardButtons)i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Every difficulty starts a new game at the France stage; only Back avoids the scene load.
    /// </summary>
    void NewGameDifficultyButtonAction(NewGameDifficultyBoardButtons button)
    {
        if(currentBoard != MenuBorads.NewGameDifficulty)
            return;

        if(button != NewGameDifficultyBoardButtons.Back)
            audioSource.PlayOneShot(inClip);
        else
            audioSource.PlayOneShot(outClip);

        switch(button)
        {
            case NewGameDifficultyBoardButtons.Easy:
                PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Easy);
                break;
            case NewGameDifficultyBoardButtons.Normal:
                PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Normal);
                break;
            case NewGameDifficultyBoardButtons.Hard:
                PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Hard);
                break;
            case NewGameDifficultyBoardButtons.Chopin:
                PlayerPrefs.SetInt("Difficulty", (int)Enums.Difficulty.Chopin);
                break;
            case NewGameDifficultyBoardButtons.Back:
                // return rather than break, so the stage write and scene load below are skipped.
                DisplayPlayBoard();
                return;

            default:
                throw new UnityException("BUTTON IS MISSING");

        }

        PlayerPrefs.SetInt("SceneToLoad", (int)Enums.Stage.FranceVersus);
        Application.LoadLevel((int)Enums.Index.LevelSelector);
    }

    // Movie Select

    void ConnectMovieSelectButtons()
    {
        for(int i=0; i<movieSelectButtons.Length; ++i) 
        {
            movieSelectButtons[i].Input += MovieSelectButtonInput;
        }
    }

    /// <summary>
    /// Always opens on page 0 with Previous hidden; in demo mode Next is hidden as well, leaving
    /// only the first page reachable.
    /// </summary>
    void DisplayMovieSelectBoard()
    {
        DisplayBoard(MenuBorads.MovieSelect, false);
        DisplayBackground(MenuBackgrounds.Bkg0, false);

        currentMovieSelectBoard = 0;
        for(int i=1; i<movieSelectBoards.Length; ++i)
        {
            movieSelectBoards[i].SetActiveRecursively(false);
        }

        movieSelectButtons[0].gameObject.SetActiveRecursively(false);
        if (SceneLoader.isDemo)
        {
            movieSelectButtons[1].gameObject.SetActiveRecursively(false);
        }
    }

    void MovieSelectButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        // Checked before the board gate so no navigation happens while a movie is playing.
        if(movieChoosen)
            return;

        if(currentBoard != MenuBorads.MovieSelect)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<movieSelectButtons.Length; ++i)
            {
                if(movieSelectButtons[i].Equals(brodcastCollider))
                {
                    MovieSelectButtonAction((MovieSelectBoardButtons)i);
                    return;
                }
            }
        }
    }

    void MovieSelectButtonAction(MovieSelectBoardButtons button)
    {
        if(movieChoosen)
            return;

        if(currentBoard != MenuBorads.MovieSelect)
            return;


        // No default case, so an undefined button value is ignored here instead of throwing.
        switch(button)
        {
            case MovieSelectBoardButtons.Back:
                audioSource.PlayOneShot(outClip);
                DisplayChapterSelectBoard();
                break;
            case MovieSelectBoardButtons.Next:
                audioSource.PlayOneShot(inClip);
                SwitchMovieSelection(MovieSelectBoardButtons.Next);
                break;
            case MovieSelectBoardButtons.Previous:
                audioSource.PlayOneShot(inClip);
                SwitchMovieSelection(MovieSelectBoardButtons.Previous);
                break;
        }
    }

    /// <summary>
    /// Subscribes the buttons of every level's entry, not only those on the visible page; locked
    /// ones cannot fire because their colliders are disabled.
    /// </summary>
    void ConnectMovieSelectionButtons()
    {
        for(int i=0; i<movieSelection.Length; ++i)
        {
            for(int j=0; j<movieSelection[i].movieButtons.Length; ++j)
            {
                movieSelection[i].movieButtons[j].brodcastCollider.Input += MovieSelectionButtonInput;
            }
        }
    }

    void DisconnectMovieSelectionButtons() {
        for (int i = 0; i < movieSelection.Length; ++i) {
            for (int j = 0; j < movieSelection[i].movieButtons.Length; ++j) {
                movieSelection[i].movieButtons[j].brodcastCollider.Input -= MovieSelectionButtonInput;
            }
        }
        movieChoosen = false;
    }
    
    /// <summary>
    /// Button j of a level is unlocked when j + 1 is at most the stored count, which defaults to 0.
    /// A count of 2 unlocks buttons 0 and 1 and leaves the rest locked.
    /// </summary>
    void SetMoviesSelection()
    {
        for(int i=0; i<movieSelection.Length; ++i)
        {
            for(int j=0; j<movieSelection[i].movieButtons.Length; ++j)
            {
                if (j+1 <= PlayerPrefs.GetInt(movieSelection[i].levelName + "UnlockedMovies", 0))
                {
                    // An unlocked button gets its collider and its own MeshRenderer on and the
                    // question mark off; a locked one gets the reverse.
                    movieSelection[i].movieButtons[j].brodcastCollider.collider.enabled = true;
                    (movieSelection[i].movieButtons[j].brodcastCollider.GetComponent(typeof(MeshRenderer)) as MeshRenderer).enabled = true;
                    movieSelection[i].movieButtons[j].questionMark.enabled = false;
                }
                else
                {
                    movieSelection[i].movieButtons[j].brodcastCollider.collider.enabled = false;
                    (movieSelection[i].movieButtons[j].brodcastCollider.GetComponent(typeof(MeshRenderer)) as MeshRenderer).enabled = false;
                    movieSelection[i].movieButtons[j].questionMark.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Searches every level's buttons, since the clicked one may be on any page.
    /// </summary>
    void MovieSelectionButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(movieChoosen)
            return;

        if(currentBoard != MenuBorads.MovieSelect)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<movieSelection.Length; ++i)
            {
                for(int j=0; j<movieSelection[i].movieButtons.Length; ++j)
                {
                    if(movieSelection[i].movieButtons[j].brodcastCollider.Equals(brodcastCollider))
                    {
                        PlayMovie(movieSelection[i].movieButtons[j].movieName);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The flag is set before playback so repeated clicks or a second call are ignored; the
    /// finished handler is subscribed before the movie starts so its end is caught.
    /// </summary>
    void PlayMovie(string movieName)
    {
        if(movieChoosen)
            return;
        movieChoosen = true;

        TexturePlayback.Instance.FinishedPlaying += MovieFinishedPlaying;

        // Menu audio is paused here and resumed by StopMovie or MovieFinishedPlaying.
        audioSource.Pause();
        TexturePlayback.Instance.PlayMovie(movieName);
    }

    /// <summary>
    /// Called from LateUpdate on Space; unsubscribing keeps a later end-of-movie event from
    /// resuming audio a second time.
    /// </summary>
    void StopMovie()
    {
        if(!movieChoosen)
            return;

        movieChoosen = false;

        audioSource.Play();
        TexturePlayback.Instance.StopMovie();

        TexturePlayback.Instance.FinishedPlaying -= MovieFinishedPlaying;
    }

    /// <summary>
    /// Unsubscribes so the next PlayMovie's subscription does not stack with this one.
    /// </summary>
    void MovieFinishedPlaying()
    {
        movieChoosen = false;

        audioSource.Play();

        TexturePlayback.Instance.FinishedPlaying -= MovieFinishedPlaying;
    }

    /// <summary>
    /// Steps one page within 0 to movieSelectBoards.Length - 1, then hides Previous on the first
    /// page and Next on the last. Example: with three pages, Next from page 1 shows page 2 and
    /// hides Next.
    /// </summary>
    void SwitchMovieSelection(MovieSelectBoardButtons button)
    {
        if(currentBoard != MenuBorads.MovieSelect)
            return;

        switch(button)
        {
            case MovieSelectBoardButtons.Previous:
                if(currentMovieSelectBoard > 0)
                {
                    movieSelectBoards[currentMovieSelectBoard].SetActiveRecursively(false);
                    currentMovieSelectBoard--;
                    movieSelectBoards[currentMovieSelectBoard].SetActiveRecursively(true);
                }
                break;
            case MovieSelectBoardButtons.Next:
                if(currentMovieSelectBoard < (movieSelectBoards.Length -1))
                {
                    movieSelectBoards[currentMovieSelectBoard].SetActiveRecursively(false);
                    currentMovieSelectBoard++;
                    movieSelectBoards[currentMovieSelectBoard].SetActiveRecursively(true);
                }
                break;
        }

        if(currentMovieSelectBoard == 0)
        {
            movieSelectButtons[0].gameObject.SetActiveRecursively(false);
        }
        else
        {
            // Reactivates only when inactive, matching the help-board navigation.
            if(movieSelectButtons[0].gameObject.active == false)
                movieSelectButtons[0].gameObject.SetActiveRecursively(true);
        }

        if(currentMovieSelectBoard == (movieSelectBoards.Length -1))
        {
            movieSelectButtons[1].gameObject.SetActiveRecursively(false);
        }
        else
        {
            if(movieSelectButtons[1].gameObject.active == false)
                movieSelectButtons[1].gameObject.SetActiveRecursively(true);
        }
    }

    // Input Options

    void ConnectInputOptionsButtons()
    {
        for(int i=0; i<inputOptionsButtons.Length; ++i)
        {
            inputOptionsButtons[i].Input += InputOptionsButtonInput;
        }
    }

    void DisplayInputOptionsBoard()
    {
        DisplayBoard(MenuBorads.InputOptions, false);
        DisplayBackground(MenuBackgrounds.Bkg0, false);
    }

    void InputOptionsButtonInput(InputPhase inputPhase, BrodcastCollider brodcastCollider)
    {
        if(currentBoard != MenuBorads.InputOptions)
            return;

        if(inputPhase == InputPhase.MouseDown)
        {
            for(int i=0; i<inputOptionsButtons.Length; ++i)
            {
                if(inputOptionsButtons[i].Equals(brodcastCollider))
                {
                    InputOptionsButtonAction((InputOptionsBoardButtons)i);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// No default case, so undefined values are ignored; Back also plays inClip rather than
    /// outClip.
    /// </summary>
    void InputOptionsButtonAction(InputOptionsBoardButtons button)
    {
        if(currentBoard != MenuBorads.InputOptions)
            return;

        audioSource.PlayOneShot(inClip);

        switch(button)
        {
            case InputOptionsBoardButtons.Back:
                // The input settings are saved through MenuPiano before leaving, so the main board
                // is shown only after the save call returns.
                MenuPiano.Instance.SaveInput();
                DisplayMainBoard();
                break;

        }
    }
}
