/*
 * A held note whose trail lasts the note length. Catching it adds score every tenth of a second
 * until the trail time has passed, then it releases itself. The catch, release and drop coroutines
 * each measure time against the same total, so the note disappears when the trail's full duration
 * has run out. Each coroutine runs only once per use, and the drop coroutine clears those guards
 * before handing back to Note.Drop.
 */
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class LongNote : Note
{
	public TrailRenderer trail;
	private float catchTime;
	private float catchCountdown;
	private float releaseTime;
	private float releaseCountdown;
	private float dropTime;
	private float trailTime;
	private readonly float trailAdditionalTime;
	private bool released;
	private int catchSecond;
	private bool trailCatchCoroutineStarted;
	private bool trailReleaseCoroutineStarted;
	private bool trailDropCoroutineStarted;
	private readonly string trailCatchCoroutineName = "TrailCatchCoroutine";
	private readonly string trailReleaseCoroutineName = "TrailReleaseCoroutine";
	private readonly string trailDropCoroutineName = "TrailDropCoroutine";

	public void Use(int path, float lenght)
	{
		// Call base function
		if (!base.Use(path))
		{
			return;
		}

		released = false;
		trailTime = lenght;
		trail.enabled = true;
		// The trail's visible lifetime equals the note length, so a longer note leaves a longer
		// streak.
		trail.time = trailTime;
		catchTime = 0;
		catchCountdown = 0;
		releaseTime = 0;
		releaseCountdown = 0;
		dropTime = 0;
	}

	public override bool Drop()
	{
		if (!inUse)
		{
			return false;
		}

		// The base drop waits until the drop coroutine has let the remaining trail time run out.
		StartCoroutine(trailDropCoroutineName);

		return true;
	}

	private void CallBaseDrop()
	{
		base.Drop();
	}

	public override bool Catch()
	{
		// Call base function
		if (!base.Catch())
		{
			return false;
		}

		scoreEmitterInstance.ReleaseSingleScore(this, parentTransform.position, scoreZone);

		StartCoroutine(trailCatchCoroutineName);

		return true;
	}

	private IEnumerator TrailCatchCoroutine()
	{
		if (trailCatchCoroutineStarted)
		{
			yield break;
		}
		trailCatchCoroutineStarted = true;
		
		catchTime = Time.time;
		catchSecond = 0;

		// catchCountdown keeps the elapsed hold time, which the release and drop loops add to
		// their own elapsed times.
		while ((catchCountdown = Time.time - catchTime) <= trailTime + trailAdditionalTime)
		{
			if (catchCountdown <= trailTime)
			{
				// At catchCountdown 0.26 the rounded value is 3, which is above catchSecond 0, so
				// the score is increased once and catchSecond becomes 3. This gives at most one
				// increase per frame.
				if (catchSecond < Mathf.RoundToInt(catchCountdown * 10)) // A tenth of second passed
				{
					scoreEmitterInstance.GetNoteSingleScore(this).IncreaseScore(scoreEmitterInstance.oneTenthSecondValue);
					catchSecond = Mathf.RoundToInt(catchCountdown * 10);
				}
			}
			yield return 0;
		}

		pianoInstance.keys[path].MarkRelease();

		if (Piano.noteEmitterInstance.enableBot)
		{
			// In bot mode nothing lifts the key, so the end of input is sent here.
			pianoInstance.Piano_Action(InputPhase.InputEnded, path);
		}

		Release();
	}

	private IEnumerator TrailReleaseCoroutine()
	{
		if (trailReleaseCoroutineStarted)
		{
			yield break;
		}
		trailReleaseCoroutineStarted = true;

		releaseTime = Time.time;

		noteAnimation.Blend(scaleDown);
		yield return new WaitForSeconds(noteAnimation[scaleDown].length);

		// The wait continues from where the catch ended: the hold time plus the time since release
		// must reach the trail time.
		while ((releaseCountdown = Time.time - releaseTime + catchCountdown) <= trailTime + trailAdditionalTime)
		{
			yield return 0;
		}

		Drop();
	}

	private IEnumerator TrailDropCoroutine()
	{
		if (trailDropCoroutineStarted)
		{
			yield break;
		}
		trailDropCoroutineStarted = true;

		dropTime = Time.time;
		while (Time.time - dropTime + catchCountdown + releaseCountdown <= trailTime + trailAdditionalTime)
		{
			yield return 0;
		}

		trail.enabled = false;
		trail.time = 0;
		// Clearing the guards lets the coroutines run again when the note is reused.
		trailCatchCoroutineStarted = false;
		trailReleaseCoroutineStarted = false;
		trailDropCoroutineStarted = false;
		CallBaseDrop();
	}

	public override void Release()
	{
		if (!inUse || released)
		{
			return;
		}

		released = true;
		// Stopping by name works only because the coroutine was started by its string name.
		StopCoroutine(trailCatchCoroutineName);
		scoreEmitterInstance.RemoveSingleScore(this);

		StartCoroutine(trailReleaseCoroutineName);
	}

	public override void EnterKey_PreGood()
	{
		base.EnterKey_PreGood();
	}

	public override void ExitKey()
	{
		base.ExitKey();
	}
}
