/*
 * Plays one animSfx clip by index on the music source, ignoring out-of-range indices.
 */
using UnityEngine;

public class AnimationSFXPlayer : MonoBehaviour 
{
	public void playSound(int id)
	{
		if(id<0 || id >= GCManager.Instance.animSfx.Length)
		{
			return;
		}
		NoteEmitter.Instance.musicAudioSource.PlayOneShot(GCManager.Instance.animSfx[id],1.0f);
		
	}
}
