using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A caught slide note runs along the keyboard from its path's key in its direction, one key a
/// tenth of a second, and scores every key it reaches. It ends at the last key that way, or when
/// its key is let go.
/// </summary>
public class SlideNote : Note
{
	// True while a caught slide note slides; Piano then counts every press as correct.
	public static bool Moving = false;

	// Filled by Piano: each key's collider to its index and to its position.
	public static Dictionary<BrodcastCollider, int> pianoKeysBrodcastColliderDict;
	public static Dictionary<BrodcastCollider, Vector3> pianoKeysPositionDict;

	private Enums.NoteSlideDirection direction;
	private bool sliding = false;
	private readonly float keyTime = 0.1f;
	private readonly string slideCoroutineName = "SlideCoroutine";

	public bool Use(int path, Enums.NoteSlideDirection direction)
	{
		if (!base.Use(path))
		{
			return false;
		}
		this.direction = direction;
		return true;
	}

	public override bool Catch()
	{
		if (!base.Catch())
		{
			return false;
		}

		scoreEmitterInstance.ReleaseSingleScore(this, parentTransform.position, scoreZone);

		sliding = true;
		Moving = true;
		StartCoroutine(slideCoroutineName);
		return true;
	}

	private IEnumerator SlideCoroutine()
	{
		int step = direction == Enums.NoteSlideDirection.Left ? -1 : 1;
		int lastKey = pianoKeysBrodcastColliderDict.Count - 1;
		int key = path;

		while ((step < 0 && key > 0) || (step > 0 && key < lastKey))
		{
			yield return new WaitForSeconds(keyTime);
			key += step;

			parentTransform.position = KeyPosition(key);

			scoreEmitterInstance.GetNoteSingleScore(this).IncreaseScore(scoreEmitterInstance.oneTenthSecondValue);
		}

		// As at the end of a long note: the key lets the note go without a release callback, so a
		// later key-up cannot take the next note with it. In bot mode the key is let go too.
		pianoInstance.keys[path].MarkRelease();

		if (Piano.noteEmitterInstance.enableBot)
		{
			pianoInstance.Piano_Action(InputPhase.InputEnded, path);
		}
		EndSlide();
	}

	private Vector3 KeyPosition(int key)
	{
		foreach (KeyValuePair<BrodcastCollider, int> pair in pianoKeysBrodcastColliderDict)
		{
			if (pair.Value == key)
			{
				return pianoKeysPositionDict[pair.Key];
			}
		}
		return parentTransform.position;
	}

	/// <summary>
	/// The key was let go: the slide stops where it is.
	/// </summary>
	public override void Release()
	{
		if (!sliding)
		{
			return;
		}
		StopCoroutine(slideCoroutineName);
		EndSlide();
	}

	private void EndSlide()
	{
		if (!sliding)
		{
			return;
		}
		sliding = false;
		Moving = false;
		scoreEmitterInstance.RemoveSingleScore(this);
		Drop();
	}

	private void OnDestroy()
	{
		// A scene left mid-slide must not leave Moving set for the next one.
		if (sliding)
		{
			Moving = false;
		}
	}
}
