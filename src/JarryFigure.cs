/*
 * Drives the pianist figure's hand, piano, head and front animations from three game events: a
 * caught note, a bonus score and a wrong key press. It also plays the attack and hit effects in
 * turn. Initialize makes the first instance the static Instance. Start hides every effect, and
 * ReleaseAttack or ReleaseHit shows the next one until its clip ends. LateUpdate keeps each hand
 * and the head on its Idle clip whenever nothing else is running.
 */
using UnityEngine;

public class JarryFigure : MonoBehaviour, IFigure
{
	private bool initialized;
	public Animation leftHandAnimation;
	public Animation rightHandAnimation;
	public Animation leftPianoAnimation;
	public Animation rightPianoAnimation;
	public Animation headAnimation;
	public Animation frontAnimation;
	public Special[] Attacks;
	public Special[] Hits;

	private readonly string[] handAnimationName = new[]
	{
		"Idle",
		"MoveNormalLow",
		"MoveNormalMedium",
		"MoveNormalHigh",
		"MoveSlideLow",
		"MoveSlideMedium",
		"MoveSlideHigh"
	};

	private readonly string[] pianoAnimationName = new[]
	{
		"Move",
	};

	private readonly string[] headAnimationName = new[]
	{
		"Idle",
		"Approval"
	};

	private readonly string[] frontAnimationName = new[]
	{
		"Disapproval"
	};

	private static JarryFigure instance;

	private int randomHand;
	private int randomHandAnimation;

	private int currentAttack;
	private int currentHit;

	public static JarryFigure Instance { get { return instance; } }

	public void Initialize()
	{
		// The first initialized figure wins; later ones leave Instance unchanged.
		if (initialized)
		{
			return;
		}
		if ((Instance != null))
		{
			return;
		}
		instance = this;
		if (instance != null)
		{
			initialized = true;
		}
	}

	private void Start()
	{
		Initialize();
		ConnectEvents();

		for (var i = 0; i < Attacks.Length; i++)
		{
			Attacks[i].gameObject.SetActiveRecursively(false);
		}

		for (var i = 0; i < Hits.Length; i++)
		{
			Hits[i].gameObject.SetActiveRecursively(false);
		}
	}

	private void ConnectEvents()
	{
		Note.PerfectZoneReached += NoteCaught;
		ScoreEmitter.BonusScore += ChopinBonusScore;
		Piano.KeyPressedIncorrectly += ChopinMissedNote;
	}

	private void NoteCaught()
	{
		// Random.Range with ints excludes the upper bound, so this picks 0, 1 or 2.
		randomHand = Random.Range(0, 3);

		switch (randomHand)
		{
			case 0:
				// Case 0 prefers the left hand, then the right if the left is busy, and finally
				// forces the left. Case 1 mirrors this. Case 2 forces both hands when neither is
				// idle.
				if (!PlayLeftHandRandomAnimation(false))
				{
					if (!PlayRightHandRandomAnimation(false))
					{
						PlayLeftHandRandomAnimation(true);
					}
				}
				break;
			case 1:
				if (!PlayRightHandRandomAnimation(false))
				{
					if (!PlayLeftHandRandomAnimation(false))
					{
						PlayRightHandRandomAnimation(true);
					}
				}
				break;
			case 2:
				if (!PlayLeftHandRandomAnimation(false))
				{
					if (!PlayRightHandRandomAnimation(false))
					{
						PlayLeftHandRandomAnimation(true);
						PlayRightHandRandomAnimation(true);
					}
				}
				break;
		}
	}

	private void ChopinMissedNote()
	{
		if (headAnimation.IsPlaying(headAnimationName[1]))
		{
			return;
		}
		headAnimation.Blend(headAnimationName[1]);
	}

	private void ChopinBonusScore()
	{
		if (frontAnimation.isPlaying)
		{
			return;
		}
		frontAnimation.Play(frontAnimationName[0]);
		if (rightPianoAnimation.isPlaying)
		{
			rightPianoAnimation.Stop();
		}
	}

	private bool PlayLeftHandRandomAnimation(bool force)
	{
		// Without force, a hand only takes a new move while it is idling, which avoids cutting off
		// a running move.
		if (!force && !leftHandAnimation.IsPlaying(handAnimationName[0]))
		{
			return false;
		}
		// The range starts at 1 so Idle is never chosen; it yields one of the six move clips.
		randomHandAnimation = Random.Range(1, handAnimationName.Length);
		leftHandAnimation.Play(handAnimationName[randomHandAnimation]);
		leftPianoAnimation.CrossFade(pianoAnimationName[0], 0.1f);
		return true;
	}

	private bool PlayRightHandRandomAnimation(bool force)
	{
		if (!force && !rightHandAnimation.IsPlaying(handAnimationName[0]))
		{
			return false;
		}
		randomHandAnimation = Random.Range(1, handAnimationName.Length);
		rightHandAnimation.Play(handAnimationName[randomHandAnimation]);
		// The right piano is left alone during the front animation, which ChopinBonusScore starts
		// while stopping the right piano.
		if (!frontAnimation.isPlaying)
		{
			rightPianoAnimation.CrossFade(pianoAnimationName[0], 0.1f);
		}
		return true;
	}

	public float ReleaseAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(true);
		Attacks[currentAttack].animation.Play();
		// The hide is timed to the clip's length, and the caller gets that same length back to
		// wait on.
		Invoke("HideCurrentAttack", Attacks[currentAttack].animation.clip.length);
		return Attacks[currentAttack].animation.clip.length;
	}

	public float ReleaseHit()
	{
		Hits[currentHit].gameObject.SetActiveRecursively(true);
		Hits[currentHit].animation.Play();
		Invoke("HideCurrentHit", Hits[currentHit].animation.clip.length);
		return Hits[currentHit].animation.clip.length;
	}

	private void HideCurrentAttack()
	{
		Attacks[currentAttack].gameObject.SetActiveRecursively(false);
		// Advancing and wrapping cycles through the effects; with three attacks the index goes 0,
		// 1, 2, 0.
		if (currentAttack < Attacks.Length - 1)
		{
			currentAttack++;
		}
		else
		{
			currentAttack = 0;
		}
	}

	private void HideCurrentHit()
	{
		Hits[currentHit].gameObject.SetActiveRecursively(false);
		if (currentHit < Hits.Length - 1)
		{
			currentHit++;
		}
		else
		{
			currentHit = 0;
		}
	}

	private void LateUpdate()
	{
		if (!leftHandAnimation.isPlaying)
		{
			leftHandAnimation.Play(handAnimationName[0]);
		}
		if (!rightHandAnimation.isPlaying)
		{
			rightHandAnimation.Play(handAnimationName[0]);
		}
		// Idle is restarted whenever it stops, so Approval from ChopinMissedNote is blended over
		// it.
		if (!headAnimation.IsPlaying(headAnimationName[0]))
		{
			headAnimation.Play(headAnimationName[0]);
		}
	}
}
