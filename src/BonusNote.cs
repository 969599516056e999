/*
 * A pooled bonus note built on Note. Use places it, starts its movement, particles and slow spin,
 * and picks a random key from the shared keyCodeList. ConnectDelegate then enables the collider,
 * shows that key's name and hooks Catch, so Use must run before ConnectDelegate for the text to
 * match. A catch comes from the collider's Input event or from pressing the shown key. It disables
 * input, plays spin and scale-down, reports the score, and calls Drop once the scale-down clip
 * ends. Drop restores the stored transforms and frees the note; inUse guards both Use and Drop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BonusNote : Note 
{  
	public BrodcastCollider noteBrodcastCollider = null;
	
	public BoxCollider boxCollider = null;
    public ParticleEmitter emitter = null;
    public SpriteText text = null;
	
	/// <summary>
	/// This list is shared by every bonus note and must hold at least one key before Use or
	/// ConnectDelegate reads it.
	/// </summary>
	public static List<KeyCode> keyCodeList = null;
	private int keyCodeIdx = 0;
	
	private int score = 0;

    private static Vector3 parentOrginLRotation = Vector3.zero;
    private static Vector3 noteOrginLScale = Vector3.one;
    private static Vector3 noteOrginLPosition = Vector3.zero;

	private readonly string bonusMove = "BonusMove";

	
	public void ConnectDelegate()
	{
		boxCollider.enabled = true;
		
		text.Text = keyCodeList[keyCodeIdx].ToString();
	
		noteBrodcastCollider.Input += new BrodcastCollider.InputEventHandler(Catch);
	}
		
	private void Catch(InputPhase phase, BrodcastCollider brodcatCollider)
	{
		// Disabling the collider first also stops LateUpdate from triggering a second Catch.
		boxCollider.enabled = false;
		
		noteBrodcastCollider.Input -= new BrodcastCollider.InputEventHandler(Catch);
		
		parentAnimation.Stop();
		noteAnimation.CrossFade(fastRotation, 0.2f);
		noteAnimation.Blend(scaleDown);
		
		text.Text = String.Empty;
		
		// Drop waits for the scale-down clip to finish so the reset is not visible.
		Invoke("Drop", noteAnimation[scaleDown].length);
		
		
		scoreEmitterInstance.ReleaseBonusSingleScore(this,
													 noteTransform.position,
													 score);

		scoreEmitterInstance.RemoveSingleScore(this); 
	} 
	
	public void Use(Vector3 lPosition, int score)
	{
		if(inUse == true) 
		{
			return;
	   	}
		
		inUse = true;
		
		this.score = score;
		parentTransform.localPosition = lPosition;
		
		emitter.emit = true;
		
		parentAnimation.Play(bonusMove);
		noteAnimation.Play(slowRotation);
		
		// An int Range excludes its maximum, so every index from 0 to Count-1 is possible.
		keyCodeIdx = UnityEngine.Random.Range(0, keyCodeList.Count);
   	}
 	  
	public void Drop()
    { 
		if (!inUse) 
		{
			return;
		}
		
		inUse = false;

		parentAnimation.Stop();
		noteAnimation.Stop();
		
		emitter.emit = false;
		
		boxCollider.enabled = false;
		// A missed note is still hooked; unhooking here keeps the next ConnectDelegate from adding a
		// second Catch.
		noteBrodcastCollider.Input -= new BrodcastCollider.InputEventHandler(Catch);
		
		noteTransform.localScale = noteOrginLScale;
		noteTransform.localPosition = noteOrginLPosition;
		noteTransform.localEulerAngles = Note.noteOrginLRotation;
		
		parentTransform.localPosition = Note.parentOrginLPosition;
		parentTransform.localEulerAngles = parentOrginLRotation;
		
		text.Text = String.Empty;
   	}

	private void LateUpdate()
	{
		// boxCollider.enabled marks the catchable window: it is true only between ConnectDelegate
		// and Catch or Drop.
		if(inUse && boxCollider.enabled && Input.GetKeyDown(keyCodeList[keyCodeIdx]))
		{
			Catch(InputPhase.InputBegan, noteBrodcastCollider);
		}
	}
}
