/*
 * Keeps per-level best points and the highest finished level in PlayerPrefs, each saved with an
 * MD5 of its value plus a salt, so that an edited entry fails verification and is deleted. It
 * signs a score and submits it to the score server. If the server does not confirm, or there is no
 * connection, the score is kept locally as a 'key:score' record under the player's email, and a
 * later sync sends it. It also fetches the global and personal top lists and passes label texts to
 * the UI through static string events. mailEvent must lock an email first, which also sets key to
 * the MD5 of that email; until then NetworkAccess only fetches top scores.
 */
using UnityEngine;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

public class ManagePoints : MonoBehaviour
{
	public bool isInternet;
	/// <summary>
	/// UpdatePoints replaces each placeholder in braces; only the email is URL-escaped.
	/// </summary>
	private readonly string updateurl = "http://scores.example/scores/api/?score={%%score%%}&email={%%email%%}&t={%%time%%}&key={%%key%%}&sig={%%SIG%%}";
	private readonly string topscoreurl = "http://scores.example/scores/api/?bestscore=1";
	private readonly string yourscoreurl = "http://scores.example/scores/api/?yourscore=";
	private readonly string syncurl = "http://scores.example/scores/api/?email={%%email%%}&sync={%%sync%%}";
	/// <summary>
	/// Salt appended to every stored value before hashing; changing it makes all existing saved
	/// records fail verification.
	/// </summary>
	private readonly string hashString = "SCORE_HASH_SALT_PLACEHOLDER";
	/// <summary>
	/// The last submit URL built, cleared once the server echoes the signature.
	/// </summary>
	private string pingurl = string.Empty;
	/// <summary>
	/// True once an email is accepted or loaded; it gates network calls and the marking of the
	/// player's own entry.
	/// </summary>
	private bool MailBlocker;
	public string textMailString = "Enter email";

	public string textScorePoints = string.Empty;
	/// <summary>
	/// Static, so these cached label texts and key are shared by every instance.
	/// </summary>
	private static string textTopScore = string.Empty;
	private static string textYourTopScore = string.Empty;
	private static string textSyncLabel = string.Empty;
	private static string textSyncLabel2 = string.Empty;

	/// <summary>
	/// MD5 of the locked email, set by GenerateKey and empty until then; it is sent with
	/// submissions and is the first field of the local record.
	/// </summary>
	private static string key = string.Empty;

	/* Score storage and operations */

	int LevelNo = 10;

	//////////////////
	/// Events
	public delegate void delegateTopScoreEvent(string TopScoreString);
	public static event delegateTopScoreEvent labelTopScoreString;

	public delegate void delegateNewGameEvent(string NewGameString);
	public static event delegateNewGameEvent labelNewGameString;

	public delegate void delegateYourTopEvent(string YourTopString);
	public static event delegateYourTopEvent labelYourTopString;

	public delegate void delegateSyncEvent(string SyncString);
	public static event delegateSyncEvent labelSyncString;


	///////////////////

	private static ManagePoints instance = null;
	public static ManagePoints Instance { get { return instance; } }

	bool initialized;
	/// <summary>
	/// The first instance to call this becomes Instance; later callers leave it unchanged.
	/// </summary>
	public void Initialize() { if (initialized) return; if (Instance != null) return; instance = this; if (instance != null) { initialized = true; } }

	void Start()
	{
		Initialize();
	}

	void GenerateKey() {
		key = md5(textMailString);
	}

	public int[] GetLevelArray() {

		string levels = PlayerPrefs.GetString ("LevelSetPoints");
		// Group 1 takes everything through the last colon and group 2 the trailing hash, so the
		// check hashes exactly the 'p1:...:p10:' text that SetFinishedLevel hashed. An empty
		// string has no colon, so verification fails and every level reads as 0.
		Match m = Regex.Match(levels, @"^(.*:)(.*?)$");
		int[] levelResult = new int[LevelNo+1];
		if(!VerifyStorePoints(m.Groups[2].Value, m.Groups[1].Value)) {
			PlayerPrefs.DeleteKey ("LevelSetPoints");
			levels = string.Empty;
		}

		if (!string.IsNullOrEmpty(levels)) {
						// The split also yields the hash as the last element, and the LevelNo
						// break stops before parsing it; e.g. '5:0:...' gives levelResult[1] = 5.
						string[] levelSet = splitKey (levels);
						for (int i = 0; i < levelSet.Length; i++) {
								if (i >= LevelNo) {
										break;
								}
								levelResult [i + 1] = int.Parse (levelSet [i]);
						}
				} 

		return levelResult;
	}

	public int GetLevelPoints(int level) {
		int[] points = GetLevelArray();

		// Levels past LevelNo give 0; a negative level indexes out of range.
		if (level < points.Length) {
				return points[level];
		} else {
						return 0;
				}
	}

	public void SetFinishedLevel(int level, int points, float finished) {

		string levelString = string.Empty;
		int[] levelSet = GetLevelArray ();

		// Runs to LevelNo+1 so that the final pass appends the hash instead of a points field.
		for (int i = 1; i <= LevelNo + 1; i++) {

				// Only a higher score replaces the stored one; other levels are rewritten
				// unchanged.
				if(level == i) {
						if (points > levelSet[i]) {
								levelSet[i] = points;
						}
					}

				if (i == LevelNo + 1) {
						levelString += md5(levelString + hashString);
				} else {
						levelString = levelString + levelSet[i] + ":";
				}
		
		}

		PlayerPrefs.SetString ("LevelSetPoints", levelString);

		// A level counts as finished only above 0.5 and only if it raises the stored level; it is
		// saved as 'level:md5(level+salt)'.
		if (finished > 0.5f) {
			if(level > GetFinishedLevel()) {
				PlayerPrefs.SetString ("LevelSetFinished", level + ":" + md5(level + hashString));
				}
		}
	}

	public int GetFinishedLevel() {

		int returnlevel = 0;
		string levelval = PlayerPrefs.GetString ("LevelSetFinished");
		if (!string.IsNullOrEmpty (levelval)) {
		
			string[] levelkey = levelval.Split(new char[] { ':' });
			// levelkey[0] is the level and levelkey[1] its hash; a failed check wipes the level
			// points as well as the finished record.
			if(!VerifyStorePoints(levelkey[1], levelkey[0])) {
				PlayerPrefs.DeleteKey("LevelSetPoints");
				PlayerPrefs.DeleteKey("LevelSetFinished");
				} else {
					returnlevel = int.Parse(levelkey[0]);
					}
			}
		return returnlevel;
	}
	//////// ** Level controller ** //////////////////

	public void UpdatePoints()
	{
		// Zero or empty scores are never submitted or stored.
		if(textScorePoints == "0" || textScorePoints.Length == 0) {
			return;
		} 

		// One time read, so the URL carries the time that was signed.
		string time = unixTime().ToString();
		// The signature covers score, time, email and key in that order, and the server must echo
		// it back.
		string shash = md5(textScorePoints + time + textMailString + key);
		pingurl = updateurl.Replace("{%%score%%}", textScorePoints);
		pingurl = pingurl.Replace("{%%email%%}", System.Uri.EscapeDataString(textMailString));
		pingurl = pingurl.Replace("{%%time%%}", time);
		pingurl = pingurl.Replace("{%%key%%}", key);		
		pingurl = pingurl.Replace("{%%SIG%%}", shash);
		
		if(isInternet) {
			WWW www = new WWW(pingurl);
			while (!www.isDone) new WaitForSeconds(0.1f);
			// The expected reply is 'signature:flag'; a flag above 0 means the server recorded a
			// new top score.
			if(splitKey(www.text)[0] == shash) {
				if(int.Parse(splitKey(www.text)[1]) > 0) {
					Debug.Log("Yeah! Your new TopScore!");
				} else {
					Debug.Log("It wasn't your best score.");
				}
				pingurl = string.Empty;
			} else {
				// Unconfirmed submissions are kept locally for a later Sync.
				StorePoints(false);			
			}
		} else {
			StorePoints(false);
		}
	}

	public void Sync(string Surl) {
		try { 
			WWW www = new WWW(Surl);
			while (!www.isDone) new WaitForSeconds(0.1f);
			// Only a 'SYNC:<number>' reply removes the local record and its hash, so a failed sync
			// can be retried. A non-numeric number throws, and the catch reports it as no
			// connection.
			Match m = Regex.Match(www.text, @"^SYNC:(.+)$");
			if(m.Success) {
				textSyncLabel2 = int.Parse(m.Groups[1].Value) > 0 ? "Yeah! Your new TopScore!" : "It wasn't your best score.";
				PlayerPrefs.DeleteKey(textMailString);
				PlayerPrefs.DeleteKey(textMailString + "__!");
			} else {
				textSyncLabel2 = Comments(5);
			}
		} catch {
			textSyncLabel2 = Comments(1);
		 }
		if (labelSyncString != null) labelSyncString(textSyncLabel2);
	}

	/// <summary>
	/// With sync false, keeps the best unsent score under the email as 'key:score', with its hash
	/// under email+'__!'; with sync true, sends that record instead.
	/// </summary>
	public void StorePoints(bool sync) {

		if((textScorePoints == "0" || textScorePoints.Length == 0) && !sync) {
			return;
		}

		string candidate = PlayerPrefs.GetString(textMailString);
		string candidateHash = PlayerPrefs.GetString(textMailString + "__!");
		// The record is checked only when a 32-character hash and a value are both present; a
		// failed check deletes both keys.
		if(candidateHash.Length == 32 && !string.IsNullOrEmpty(candidate)) {
			if (!VerifyStorePoints(candidateHash, candidate)) {
				PlayerPrefs.DeleteKey(textMailString);
				PlayerPrefs.DeleteKey(textMailString + "__!");
				candidate = string.Empty;
			}
		}

		if (!sync) {
			if (!string.IsNullOrEmpty (candidate)) {
					// The record is replaced only by a higher score, e.g. stored 'k:80' with score
					// 120 becomes 'k:120'. A lower score keeps the old record, but the hash below
					// is still rewritten.
					if (int.Parse (splitKey (candidate) [1]) < int.Parse (textScorePoints)) {
				textSyncLabel = "Your best score!";
						candidate = key + ":" + textScorePoints;
					} else {
						
					}
			} else {
				candidate = key + ":" + textScorePoints;
			}

			candidateHash = md5(candidate + hashString);
			PlayerPrefs.SetString (textMailString, candidate);
			PlayerPrefs.SetString (textMailString + "__!", candidateHash);

		} else {
			if(candidate.Length == 0) {
				textSyncLabel = "Nothing to sync";
				textSyncLabel2 = string.Empty;
				if (labelSyncString != null) labelSyncString(textSyncLabel);
				return;
				}
			string curl = syncurl.Replace("{%%email%%}", System.Uri.EscapeDataString(textMailString));
			// The raw 'key:score' record becomes the sync parameter.
			curl = curl.Replace("{%%sync%%}", candidate);
			Sync(curl);

			}
	}

	string[] splitKey(string str) {
		return str.Split(new char[] { ':' });
		}
	
	bool VerifyStorePoints(string HK, string HV) {
		// HK is the expected hash and HV the stored value; the result is true only when md5(HV +
		// salt) matches exactly.
		return HK == md5(HV + hashString);
		}

	public string countStoredPoints() {
		// Returns empty until an email is locked; otherwise it also caches the label in
		// textSyncLabel.
		if(!MailBlocker) return string.Empty;
		string candidate = PlayerPrefs.GetString(textMailString);
		if(candidate.Length == 0) {
			textSyncLabel = Comments(4);
		} else if(candidate.Length > 0) {
			textSyncLabel = "Top Score to Sync - " + splitKey(candidate)[1] + " pts";
			}
		return textSyncLabel;
	}

	//////// ** Network management ** //////////////////
	public void GetPoints2()
	{
        try 
		{ 
			WWW www = new WWW(topscoreurl);
			while (!www.isDone) new WaitForSeconds(0.1f);
			// Reply format is 'TOP|' followed by ';'-separated 'id:score' entries, numbered in the
			// order received.
			Match m = Regex.Match(www.text, @"^TOP\|(.+)$");
			if(m.Success) {		
				string[] values = m.Groups[1].Value.Split(new char[] { ';' });
				string ranking = string.Empty;
				for(int i=0;i<values.Length;i++) {
					// Ranks below 10 get two spaces so the entries line up, e.g. '1.  300' and
					// '10. 150'.
					ranking += (i+1) + ((i+1)<10 ? ".  " : ". ") + values[i].Split(new char[] { ':' })[1];
					// An entry whose id equals the MD5 of the locked email is marked as the
					// player's.
					if(MailBlocker && values[i].Split(new char[] { ':' })[0] == md5(textMailString)) {
						ranking += " <- Your score!";
					}
					ranking += "\n";
				}
				textTopScore = ranking;
			} else {
				textTopScore = Comments(3);
			}
		}
		catch {
			// Any exception, including an entry without ':', is reported as no connection.
			textTopScore = Comments(1);
		   }
		if (labelTopScoreString != null) labelTopScoreString(textTopScore);
	}

	public void GetYourPoints2() {
		try {
			WWW www = new WWW(yourscoreurl + System.Uri.EscapeDataString(textMailString));
			while (!www.isDone) new WaitForSeconds(0.1f);
			Match m = Regex.Match(www.text, @"^YOUR:(.+)$");
			if(m.Success) {
				// Each ';' in the reply body starts a new line of the label.
				textYourTopScore = m.Groups[1].Value.Replace(";", "\n");
			} else {
				textYourTopScore = Comments(3);
			}
		} catch {
			textYourTopScore = Comments(1);
		}
		if (labelYourTopString != null) labelYourTopString(textYourTopScore);
	}

	/// <summary>
	/// Uses immediate-mode GUI calls, so it must run during an OnGUI pass. An email saved under
	/// 'MailString' is loaded and locked automatically.
	/// </summary>
	public void mailEvent() {
		if (!MailBlocker) {
			string candidatemail = PlayerPrefs.GetString("MailString");
			if(!string.IsNullOrEmpty(candidatemail)) {
				textMailString = candidatemail;
				MailBlocker = true;
			} else {
				textMailString = GUI.TextField(new Rect(25, 25, 200, 100), textMailString, 200);
			}
		} else {
			GUI.Label(new Rect(25, 25, 200, 30), textMailString);
		}

		// 'Change' unlocks the email and clears it, the key and the cached texts. 'Set' accepts
		// the trimmed text only if it has an '@' with a '.' after it; otherwise the field shows
		// the error message.
		if (GUI.Button(new Rect (250, 25, 80, 30), (MailBlocker ? "Change" : "Set") )) {
			if (MailBlocker) {
				textMailString = string.Empty;
				MailBlocker = false;
				key = string.Empty;
				textYourTopScore = string.Empty;
				textScorePoints = string.Empty;
				textTopScore = string.Empty;
				PlayerPrefs.DeleteKey("MailString");					
			} else {
				textMailString = textMailString.Trim();
				Match m = Regex.Match(textMailString, @"^.*\@.*\..*$");
				if(m.Success) {
					MailBlocker = true;
					PlayerPrefs.SetString("MailString", textMailString);
				} else {
					textMailString = Comments(2);
					}
				}
			}
		// The key is recomputed on every pass while locked, so it tracks the current email.
		if (MailBlocker) {
			GenerateKey();
		}
	}

	public void OnGUI()
	{
	}

	//////// 1 - GenerateKey, 2 - Sync, 
	public void NetworkAccess(int selector)
	{
		// Selectors: 1 key, 2 sync, 3 top scores, 4 own scores; only 3 runs without a locked
		// email.
		if(selector != 3 && !MailBlocker) { // 3 - Just top scores
				Debug.Log("No mail set -> no communication");
				return;
			}

		if(!isInternet) {
			// Offline, selector 1 still computes the key locally, and the others report no
			// connection through their events, with 4 using the own-scores event. Unknown
			// selectors do nothing.
			switch(selector) {
			case 1:
						GenerateKey();
						break;
			case 2:
					  textSyncLabel = Comments(1);
					  if (labelSyncString != null) labelSyncString(textSyncLabel);
				      break;
			case 3:
						textTopScore = Comments(1);
						if (labelTopScoreString != null) labelTopScoreString(textTopScore);
						break;
			case 4:
						textSyncLabel = Comments(1);
						if (labelYourTopString != null) labelYourTopString(textSyncLabel);
						break;
			}
		} else {
		switch(selector) {
		case 1:
				GenerateKey();
				break;
		case 2:
				StorePoints(true);
				break;

		case 3:
				GetPoints2();
				break;

		case 4:
				GetYourPoints2();
				break;
			}
		}
	}

	public string Comments(int i) {
		string returnstring = string.Empty;
		// Numbers outside 1 to 5 return an empty string.
		switch (i) {
						case 1:
								returnstring = "No internet connection";
								break;
						case 2:
								returnstring = "Bad email address!";
								break;
				case 3:
						returnstring = "No results";
						break;
				case 4:
						returnstring = "No saved points";
						break;
				case 5:
						returnstring = "Error, try again";
						break;
				}

		return returnstring;
	}

	public int unixTime()
	{
		// Seconds since the Unix epoch, truncated to int.
		System.TimeSpan phpTicks = (System.DateTime.UtcNow.ToUniversalTime() - new System.DateTime(1970, 1, 1));
		return (int) phpTicks.TotalSeconds;
	}

	public string md5(string strToEncrypt)
	{
        // The local hashString below shadows the salt field, so no salt is mixed in here; callers
        // append it themselves.
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);

        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);

        // Convert the hash bytes to a string (base 16)
        string hashString = string.Empty;

        for (int i = 0; i < hashBytes.Length; i++)
        {
		// Each of the 16 hash bytes becomes two lowercase hex digits, e.g. byte 10 gives 'a',
		// padded to '0a', so the result is always 32 characters.
		hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
		return hashString.PadLeft(32, '0');
	}
}
