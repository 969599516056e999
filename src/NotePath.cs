/*
 * Holds references to a note path's curve points and zone boundaries, and plays its shake clip.
 * Looping works by LateUpdate restarting the clip whenever it has finished while the flag is set.
 * Stopping only clears the flag, so the current playthrough still runs to its end.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class NotePath : MonoBehaviour
{
    public LineRenderer lineRenderer;

    //Bezier-Path Points
    public Transform[] bezierPathPoints;
   
    //Key boundaries
    public Transform enterKey_PreGood;
    public Transform preExcellent;
    public Transform perfect;
	public Transform postExcellent;
	public Transform postGood;
	public Transform exitKey;
    public Transform endPath;
	
	public Animation animationComponent;
	
	private static readonly string shakeAnimation = "Shake";
	
	private bool loopAnimation = false;
	
	/// <summary>
	/// Passing false plays the clip once but does not clear a loop flag set by an earlier call.
	/// </summary>
	public void PlayShakeAnimation(bool loop)
	{
		if(loop)
		{
			loopAnimation = true;
		}
		
		animationComponent.Play(shakeAnimation);	
	}
	
	public void StopShakeAnimation()
	{
		loopAnimation = false;	
	}
	
	void LateUpdate()
    {
    	if(loopAnimation)
    	{
    		if(!animationComponent.isPlaying)
				animationComponent.Play(shakeAnimation);
    	}
    }
}
