using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Turns caught notes into score. Each caught note gets one score entry, which a held note keeps
/// increasing until RemoveSingleScore. Runs of Perfect (or Excellent-or-better) catches earn a
/// bonus, which a bonus note then carries.
/// </summary>
public class ScoreEmitter : MonoBehaviour
{
	#region Events
	public delegate void ReleaseBonusNoteEventHandler(Note note, int score);
	public static event ReleaseBonusNoteEventHandler ReleaseBonusNote;

	public delegate void BonusScoreEventHandler();
	public static event BonusScoreEventHandler BonusScore;
	#endregion

	#region Singleton
	private static ScoreEmitter instance = null;
	public static ScoreEmitter Instance
	{
		get { return instance; }
	}

	private bool initialized = false;
	public void Initialize()
	{
		if (initialized)
		{
			return;
		}
		if (Instance != null)
		{
			return;
		}
		instance = this;
		if (instance != null)
		{
			initialized = true;
		}
	}
	#endregion

	/// <summary>
	/// One caught note's score.
	/// </summary>
	public class SingleScore
	{
		public Note note;
		public Vector3 position;
		public int score;

		public SingleScore(Note note, Vector3 position, int score)
		{
			this.note = note;
			this.position = position;
			this.score = score;
		}

		public void IncreaseScore(int additionalScore)
		{
			score += additionalScore;
			ScoreEmitter.Instance.IncreaseTotalScore(additionalScore);
		}
	}

	//Score per zone, multiplied by the GUI's multiplier
	public int goodValue = 50;
	public int excellentValue = 100;
	public int perfectValue = 150;
	//Score per tenth of a second that a long or slide note is held
	public int oneTenthSecondValue = 5;

	//Bonus: a run of perfectBonusLength Perfect catches, or of excellentBonusLength catches that are
	//Excellent or better, earns that bonus' value
	public int perfectBonusLength = 10;
	public int perfectBonusValue = 5000;
	public int excellentBonusLength = 10;
	public int excellentBonusValue = 2500;

	private int perfectStreak = 0;
	private int excellentStreak = 0;

	private Dictionary<Note, SingleScore> singleScores = new Dictionary<Note, SingleScore>();

	/// <summary>
	/// The static events outlive the scene, so they are cleared before this scene's notes and
	/// figures subscribe in Start.
	/// </summary>
	private void Awake()
	{
		ReleaseBonusNote = null;
		BonusScore = null;
	}

	private void Start()
	{
		Initialize();
		Note.scoreEmitterInstance = instance;
		Piano.scoreEmitterInstance = instance;
	}

	private int ZoneValue(Enums.ScoreZone scoreZone)
	{
		switch (scoreZone)
		{
			case Enums.ScoreZone.Good:
				return goodValue;
			case Enums.ScoreZone.Excellent:
				return excellentValue;
			case Enums.ScoreZone.Perfect:
				return perfectValue;
			default:
				return 0;
		}
	}

	public void ReleaseSingleScore(Note note, Vector3 position, Enums.ScoreZone scoreZone)
	{
		int score = ZoneValue(scoreZone) * NoteEmitter.gameUIInstance.multiplierValue;
		singleScores[note] = new SingleScore(note, position, score);
		IncreaseTotalScore(score);
		NoteEmitter.gameUIInstance.IncreaseQueueNoteCount();
		CountStreaks(note, scoreZone);
	}

	public SingleScore GetNoteSingleScore(Note note)
	{
		SingleScore singleScore;
		singleScores.TryGetValue(note, out singleScore);
		return singleScore;
	}

	public void RemoveSingleScore(Note note)
	{
		singleScores.Remove(note);
	}

	public void ReleaseBonusSingleScore(BonusNote note, Vector3 position, int score)
	{
		singleScores[note] = new SingleScore(note, position, score);
		IncreaseTotalScore(score);
		if (BonusScore != null)
		{
			BonusScore();
		}
	}

	public void ResetMultiplier()
	{
		NoteEmitter.gameUIInstance.ResetMultiplier();
		perfectStreak = 0;
		excellentStreak = 0;
	}

	public void IncreaseTotalScore(int additionalScore)
	{
		NoteEmitter.gameUIInstance.IncreaseTotalScore(additionalScore);
	}

	/// <summary>
	/// At most one bonus per catch: a Perfect run wins over an Excellent one, and either bonus
	/// starts both runs again.
	/// </summary>
	private void CountStreaks(Note note, Enums.ScoreZone scoreZone)
	{
		perfectStreak = scoreZone == Enums.ScoreZone.Perfect ? perfectStreak + 1 : 0;
		excellentStreak = scoreZone >= Enums.ScoreZone.Excellent ? excellentStreak + 1 : 0;

		if (perfectStreak >= perfectBonusLength)
		{
			perfectStreak = excellentStreak = 0;
			StartCoroutine(ReleaseBonusNoteCoroutine(note, perfectBonusValue, NoteEmitter.gameUIInstance.ReleasePerfectBonusScore(perfectBonusValue)));
		}
		else if (excellentStreak >= excellentBonusLength)
		{
			perfectStreak = excellentStreak = 0;
			StartCoroutine(ReleaseBonusNoteCoroutine(note, excellentBonusValue, NoteEmitter.gameUIInstance.ReleaseExcellentBonusScore(excellentBonusValue)));
		}
	}

	/// <summary>
	/// Waits until the GUI has shown the bonus, then lets the note that ended the run release a
	/// bonus note worth it.
	/// </summary>
	private IEnumerator ReleaseBonusNoteCoroutine(Note note, int score, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (ReleaseBonusNote != null)
		{
			ReleaseBonusNote(note, score);
		}
	}
}
