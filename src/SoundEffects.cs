using UnityEngine;

/// <summary>
/// Plays the wrong-note sounds of the piano on this object's AudioSource.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SoundEffects : MonoBehaviour
{
	// One clip per piano key, in key order.
	public AudioClip[] fakeSounds;

	private void Start()
	{
		Piano.soundEffectsInstance = this;
	}

	public void PlayFakeSound(int keyNr)
	{
		audio.PlayOneShot(fakeSounds[keyNr]);
	}
}
