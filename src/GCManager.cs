/*
 * Keeps achievements and leaderboard scores in step between PlayerPrefs and GameCenterBinding.
 * Initialize makes a persistent singleton, subscribes to the GameCenterManager events and starts a
 * coroutine that tries to sign in after one second. A successful sign-in requests the achievement
 * list, and its arrival merges both sides and reports the stored best scores. sendAchievement and
 * sendScore report at once and also record locally: an int flag per achievement, and the best
 * score per leaderboard as a string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GCManager : MonoBehaviour
{
	public AudioClip[] animSfx;
	bool online;
	
	/// <summary>
	/// Ids are a prefix plus the enum's integer value, for example achievementPrefix plus id 3
	/// gives "fromhdca3". The same strings serve as PlayerPrefs keys.
	/// </summary>
	string achievementPrefix = "fromhdca";
	string leaderboardsPrefix = "fromhdcl";
	
	
	/// <summary>
	/// Empty achievement lists are ignored until the first non-empty list arrives; after that,
	/// later lists are processed even when empty.
	/// </summary>
	bool first = true;
	
	//==============================================================
	
	private static GCManager instance = null;
	public static GCManager Instance
	{
		get { return instance; }
    }

	public void Initialize()
    {
		Debug.Log("Init GCManager");
        // A second manager destroys its own GameObject, so only the first one survives scene
        // loads.
        if (Instance != null)
        {
            GameObject.Destroy(gameObject);
            return;
        }
        instance = this;

        DontDestroyOnLoad(this);
        GameCenterManager.playerAuthenticated += playerAuth;
        GameCenterManager.playerFailedToAuthenticate += playerFailAuth;
        GameCenterManager.playerLoggedOut += playerLogOut;
        GameCenterManager.achievementsLoaded += checkWithPlayerPrefs;
        StartCoroutine(checkStatus());

    }
	
	public void updateTextObject(GameObject obj)
	{
	}
	
	
	void Start()
	{
		Initialize();
	}
	
	//=============================================================
	
	// Gestione GameCenter
	public void showAchievementBoard()
	{
		// Inizializzazione di GC
        if(!online)
			tryConnect();
		
		// The sign-in attempt is not awaited, so the board is requested right away.
		GameCenterBinding.showAchievements();
	}
	
	// Gestione GameCenter
	public void showLeaderBoard()
	{
		// Inizializzazione di GC
        if(!online)
			tryConnect();
		
		GameCenterBinding.showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope.AllTime);
	}
	
	
	IEnumerator checkStatus()
	{
		Debug.Log("CheckStatus");
		
		yield return new WaitForSeconds(1);
		
		tryConnect();
	}
	
	void tryConnect()
	{
		Debug.Log("Try Connect");
		GameCenterBinding.authenticateLocalPlayer();
	}
	
	//------------------------------
	//	    Event Handlers
	//------------------------------
	
	// Dopo un Auth corretto
	void playerAuth()
	{
		Debug.Log("Player LogIn");
		
		// The sign-in event alone does not set online; both binding checks must pass.
		if(GameCenterBinding.isGameCenterAvailable() && GameCenterBinding.isPlayerAuthenticated())
		{
			online = true;
			// Sincronizza gli achievement
			offlineSyncro();
		} else
			online = false;
	}
	
	// Errore di auth
	void playerFailAuth(string error)
	{
		Debug.Log("Player LogIn Fail - " + error);
		online = false;
	}
	
	// Al logOut
	void playerLogOut()
	{
		Debug.Log("Player LogOut");
		online = false;
	}
	
	//--------------------------------
	//          Sync 
	//--------------------------------
	// Sincronizza l'ultimo achievement sbloccato andando online
	void offlineSyncro()
	{
		Debug.Log("OFFLINE SYNCHRO");
		
		if(!online)
			return;
		
		GameCenterBinding.getAchievements();
	}
	
	//--------------------------------
	//        Gestione achie
	//--------------------------------
	void checkWithPlayerPrefs(List<GameCenterAchievement> list)
	{
		if(first)
		{
			if(list.Count == 0)
				return;
			first = false;
		}
		
		// First pass: a completed remote achievement with no local key is stored locally as 1.
		foreach(GameCenterAchievement achie in list)
		{
			Debug.Log("check achie" + achie.identifier);
			if(!PlayerPrefs.HasKey(achie.identifier) && achie.completed == true)
			{
				Debug.Log("Achievement find in GC and add to prefs");
				PlayerPrefs.SetInt(achie.identifier, 1);
			}
		}
		
		// Second pass, over every enum id. A local achievement that is missing or incomplete
		// remotely is reported at 100, and one stored only remotely as completed is saved locally.
		foreach(AchievementsID id in System.Enum.GetValues(typeof(AchievementsID)))
		{
			string idString = achievementPrefix + (int)id;
			if(PlayerPrefs.HasKey(idString))
			{
				Debug.Log(idString + " Achie find in prefs");
				bool find = false;
				foreach(GameCenterAchievement achie in list)
				{
					if(achie.identifier.Equals(idString))
					{
						find = true;
						Debug.Log("Achievement find in GC");
						if(!achie.completed)
						{
							Debug.Log("Not complete add");
							GameCenterBinding.reportAchievement(achie.identifier, 100.0f);
						}
						break;
					}
				}
				if(!find)
				{
					Debug.Log("Not Find add");
					GameCenterBinding.reportAchievement(idString,100);	
				}
			} else {
				Debug.Log(idString+ " Achie not find in prefs");
				foreach(GameCenterAchievement achie in list)
				{
					if(achie.identifier.Equals(idString))
					{
						if(achie.completed)
						{
							Debug.Log("find in GC, add to prefs");
							PlayerPrefs.SetInt(idString, 1);
						}
						break;
					}
				}
			}
		}
		
		Debug.Log("ScoreLoad");
		// Re-reports the stored best score of each leaderboard that has one; long.Parse throws if
		// the stored string is not a number.
		foreach(LeaderboardsID id in System.Enum.GetValues(typeof(LeaderboardsID)))
		{
			string idString = leaderboardsPrefix + (int)id;
			if(PlayerPrefs.HasKey(idString))
			{
				GameCenterBinding.reportScore(long.Parse(PlayerPrefs.GetString(idString)),idString);
			}
		}
	}

	// Invia un achievement sbloccato
	// Torna true se l'achie era da sbloccare
	public bool sendAchievement(AchievementsID id)
	{
		Debug.Log("Send Achievement " + (int)id + " " + online);
		

		string idString = achievementPrefix + (int)id;
		
		Debug.Log(idString);
		
		// Reports whether online or not, and even if already unlocked. The result depends only on
		// PlayerPrefs: true on the first call for an id, false after that.
		GameCenterBinding.reportAchievement(idString, 100.0f);
		
		if(PlayerPrefs.HasKey(idString))
		{
			Debug.Log("Achievement already complete");
			return false;
		}
		
		PlayerPrefs.SetInt(idString,1);
		
		Debug.Log("New achievement");
		
		return true;
	}
	
	public void sendScore(long score, LeaderboardsID id)
	{
		Debug.Log("Send Score " + score + " leaderboard " + (int)id);
		
		string idString = leaderboardsPrefix + (int)id;
		
		// Always reported, but stored only when higher. Example: with 500 stored, 300 keeps 500,
		// 500 keeps 500 and 700 stores 700.
		GameCenterBinding.reportScore(score,idString);
		
		if(PlayerPrefs.HasKey(idString))
		{
			string val = PlayerPrefs.GetString(idString);
			long lVal = long.Parse(val);
			
			if(score > lVal)
			{
				PlayerPrefs.SetString(idString, score.ToString());
			} else
				return;
		} else
		{
			PlayerPrefs.SetString(idString, score.ToString());
		}
	}
}
