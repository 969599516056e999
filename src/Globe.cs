/*
 * Plays one of seven camera flights, chosen by the "MoveTo" value saved in PlayerPrefs, and then
 * loads the scene saved under "SceneToLoad" (1 if unset). Before each flight it mirrors karoca to
 * face the right way. It also starts the LRend trail at the flight's start pose.
 */
using System.Collections;
using UnityEngine;

public class Globe : MonoBehaviour
{
	public Animation camAnim;
	public Transform karoca;
	public LRend lrend;
	private AnimationClip[] trip;
	public bool AnimationFinished;
	private readonly int[] ObjectRotation = { 0, 0, 1, 0, 0, 0, 1 };

	private void Start()
	{
		Time.timeScale = 1.0f;
		trip = new AnimationClip[7];
		for (var i = 0; i < trip.Length; i++)
		{
			trip[i] = camAnim.animation.GetClip("trip_" + (i + 1) + "_Anim");
		}
		KarocaMove(MoveTo());
	}

	public static void MoveTo(int num)
	{
		PlayerPrefs.SetInt("MoveTo",num);
	}

	public static int MoveTo()
	{
		return PlayerPrefs.GetInt("MoveTo");
	}


	private IEnumerator PlayClip(int clipNum)
	{
		var v = karoca.localScale;


		// ObjectRotation 0 forces a positive x scale and 1 forces a negative one, so clips 2 and 6
		// (zero-based) mirror karoca.
		if (ObjectRotation[clipNum] == 0)
		{
			if (v.x < 0)
			{
				v.x *=  -1;
			}
		}
		else
		{
			if (v.x > 0)
			{
				v.x *= -1;
			}
		}
		karoca.localScale = v;

		camAnim.clip = trip[clipNum];
		camAnim.Play();
		// A brief play applies the clip's first pose, so LRend anchors its line there before the
		// one-second pause and the full playback.
		yield return new WaitForSeconds(0.00001f);
		lrend.StartLine();
		camAnim.Stop();
		yield return new WaitForSeconds(1);
		Camera.main.audio.Play();
		camAnim.Play();
		yield return new WaitForSeconds(camAnim.clip.length);
		AnimationFinished = true;
		Camera.main.audio.Stop();
        Application.LoadLevel(PlayerPrefs.GetInt("SceneToLoad", 1));
	}

	public void KarocaMove(int moveNum)
	{
		AnimationFinished = false;
		StartCoroutine(PlayClip(moveNum));
	}
}
