using UnityEngine;

/// <summary>
/// Runs its keyframes one after another. A keyframe that finishes hands the rest of the frame to
/// the next one, so instant steps (invokes, zero delays) run in the same frame.
/// </summary>
public class SequenceKeyFrame : IAnimateKeyFrame
{
	protected int id;
	private IAnimateKeyFrame[] keyFrames;
	private int current;

	public SequenceKeyFrame(int id, params IAnimateKeyFrame[] keyFrames)
	{
		this.id = id;
		this.keyFrames = keyFrames;
	}

	public void Start()
	{
		current = 0;
		if (keyFrames.Length > 0)
		{
			keyFrames[0].Start();
		}
	}

	public bool Update()
	{
		while (current < keyFrames.Length)
		{
			if (!keyFrames[current].Update())
			{
				return false;
			}
			current++;
			if (current < keyFrames.Length)
			{
				keyFrames[current].Start();
			}
		}
		return true;
	}
}

/// <summary>
/// Runs its keyframes together and finishes with the last of them.
/// </summary>
public class SimultaneousKeyFrame : IAnimateKeyFrame
{
	protected int id;
	private IAnimateKeyFrame[] keyFrames;
	private bool[] finished;

	public SimultaneousKeyFrame(int id, params IAnimateKeyFrame[] keyFrames)
	{
		this.id = id;
		this.keyFrames = keyFrames;
		finished = new bool[keyFrames.Length];
	}

	public void Start()
	{
		for (int i = 0; i < keyFrames.Length; i++)
		{
			finished[i] = false;
			keyFrames[i].Start();
		}
	}

	public bool Update()
	{
		bool all = true;
		for (int i = 0; i < keyFrames.Length; i++)
		{
			if (!finished[i])
			{
				finished[i] = keyFrames[i].Update();
				all &= finished[i];
			}
		}
		return all;
	}
}

/// <summary>
/// Waits for the given seconds of game time.
/// </summary>
public class DelayKeyframe : IAnimateKeyFrame
{
	protected int id;
	private float seconds;
	private float startTime;

	public DelayKeyframe(int id, float seconds)
	{
		this.id = id;
		this.seconds = seconds;
	}

	public void Start()
	{
		startTime = Time.time;
	}

	public bool Update()
	{
		return Time.time - startTime >= seconds;
	}
}

/// <summary>
/// Calls the handler with its id and param, then finishes at once.
/// </summary>
public class InvokeDelagate : IAnimateKeyFrame
{
	protected int id;
	private AnimateInvokeHandler handler;
	private object param;

	public InvokeDelagate(int id, AnimateInvokeHandler handler, object param)
	{
		this.id = id;
		this.handler = handler;
		this.param = param;
	}

	public void Start()
	{
	}

	public bool Update()
	{
		if (handler != null)
		{
			handler(id, param);
		}
		return true;
	}
}

/// <summary>
/// Tweens one value from what it is when the keyframe starts to the target, over the given seconds
/// of game time (Time.time, which stands still while Time.timeScale is 0).
/// </summary>
public abstract class TweenKeyFrame : IAnimateKeyFrame
{
	protected int id;
	private float to;
	private float from;
	private float seconds;
	private Ease ease;
	private float startTime;

	protected TweenKeyFrame(int id, float to, float seconds, Ease ease)
	{
		this.id = id;
		this.to = to;
		this.seconds = seconds;
		this.ease = ease;
	}

	protected virtual float Now
	{
		get { return Time.time; }
	}

	protected abstract float Value { get; set; }

	public void Start()
	{
		from = Value;
		startTime = Now;
	}

	public bool Update()
	{
		float t = seconds > 0f ? Mathf.Clamp01((Now - startTime) / seconds) : 1f;
		Value = from + (to - from) * Animate.Evaluate(ease, t);
		return t >= 1f;
	}
}

public class MoveToLocalX : TweenKeyFrame
{
	private Transform transform;

	public MoveToLocalX(int id, Transform transform, float x, float seconds, Ease ease) : base(id, x, seconds, ease)
	{
		this.transform = transform;
	}

	protected override float Value
	{
		get { return transform.localPosition.x; }
		set
		{
			Vector3 position = transform.localPosition;
			position.x = value;
			transform.localPosition = position;
		}
	}
}

public class ScaleToLocalX : TweenKeyFrame
{
	private Transform transform;

	public ScaleToLocalX(int id, Transform transform, float x, float seconds, Ease ease) : base(id, x, seconds, ease)
	{
		this.transform = transform;
	}

	protected override float Value
	{
		get { return transform.localScale.x; }
		set
		{
			Vector3 scale = transform.localScale;
			scale.x = value;
			transform.localScale = scale;
		}
	}
}

public class ScaleToLocalY : TweenKeyFrame
{
	private Transform transform;

	public ScaleToLocalY(int id, Transform transform, float y, float seconds, Ease ease) : base(id, y, seconds, ease)
	{
		this.transform = transform;
	}

	protected override float Value
	{
		get { return transform.localScale.y; }
		set
		{
			Vector3 scale = transform.localScale;
			scale.y = value;
			transform.localScale = scale;
		}
	}
}

/// <summary>
/// ScaleToLocalX on unscaled time, so that it runs while the game is paused (Time.timeScale 0).
/// </summary>
public class NPScaleToLocalX : ScaleToLocalX
{
	public NPScaleToLocalX(int id, Transform transform, float x, float seconds, Ease ease) : base(id, transform, x, seconds, ease)
	{
	}

	protected override float Now
	{
		get { return Time.realtimeSinceStartup; }
	}
}

public class NPScaleToLocalY : ScaleToLocalY
{
	public NPScaleToLocalY(int id, Transform transform, float y, float seconds, Ease ease) : base(id, transform, y, seconds, ease)
	{
	}

	protected override float Now
	{
		get { return Time.realtimeSinceStartup; }
	}
}

/// <summary>
/// Tweens the alpha of the material's colour; the other channels stay.
/// </summary>
public class FadeInKeyFrame : TweenKeyFrame
{
	private Material material;

	public FadeInKeyFrame(int id, Material material, float alpha, float seconds, Ease ease) : base(id, alpha, seconds, ease)
	{
		this.material = material;
	}

	protected override float Value
	{
		get { return material.color.a; }
		set
		{
			Color color = material.color;
			color.a = value;
			material.color = color;
		}
	}
}
