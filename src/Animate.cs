using UnityEngine;
using System.Collections.Generic;

public delegate void AnimateInvokeHandler(int id, object param);

public enum Ease
{
	Linear,
	EaseOutBounce,
	EaseInBack,
	EaseInOutBack
}

/// <summary>
/// One step of a tween. Start (re)sets it from the current state of its target; Update advances it
/// and returns true once it has finished.
/// </summary>
public interface IAnimateKeyFrame
{
	void Start();
	bool Update();
}

/// <summary>
/// The scene's tween runner. Every running keyframe is advanced once per frame until it finishes
/// or is stopped.
/// </summary>
public class Animate : MonoBehaviour
{
	private static Animate instance = null;
	public static Animate Instance
	{
		get
		{
			// Found on first use, so a script's Start may use it before Animate's own Start ran.
			if (instance == null)
			{
				instance = FindSceneObjectsOfType(typeof(Animate))[0] as Animate;
			}
			return instance;
		}
	}

	private List<IAnimateKeyFrame> running = new List<IAnimateKeyFrame>();

	/// <summary>
	/// A keyframe that is already running starts again from the beginning.
	/// </summary>
	public void StartKeyFrame(IAnimateKeyFrame keyFrame)
	{
		running.Remove(keyFrame);
		keyFrame.Start();
		running.Add(keyFrame);
	}

	/// <summary>
	/// Leaves its targets where they are.
	/// </summary>
	public void StopKeyFrame(IAnimateKeyFrame keyFrame)
	{
		running.Remove(keyFrame);
	}

	private void Update()
	{
		// A copy, because an invoked handler may start or stop keyframes.
		IAnimateKeyFrame[] current = running.ToArray();
		for (int i = 0; i < current.Length; i++)
		{
			if (running.Contains(current[i]) && current[i].Update())
			{
				running.Remove(current[i]);
			}
		}
	}

	/// <summary>
	/// Maps the elapsed fraction t (0 to 1) onto the eased fraction of the way.
	/// </summary>
	public static float Evaluate(Ease ease, float t)
	{
		const float back = 1.70158f;
		switch (ease)
		{
			case Ease.EaseOutBounce:
				if (t < 1f / 2.75f)
				{
					return 7.5625f * t * t;
				}
				if (t < 2f / 2.75f)
				{
					t -= 1.5f / 2.75f;
					return 7.5625f * t * t + 0.75f;
				}
				if (t < 2.5f / 2.75f)
				{
					t -= 2.25f / 2.75f;
					return 7.5625f * t * t + 0.9375f;
				}
				t -= 2.625f / 2.75f;
				return 7.5625f * t * t + 0.984375f;
			case Ease.EaseInBack:
				return t * t * ((back + 1f) * t - back);
			case Ease.EaseInOutBack:
				const float s = back * 1.525f;
				t *= 2f;
				if (t < 1f)
				{
					return 0.5f * (t * t * ((s + 1f) * t - s));
				}
				t -= 2f;
				return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
			default:
				return t;
		}
	}
}
