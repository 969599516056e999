// Stand-in for the SpriteManager / EZ GUI plug-in's Sprite (not the real plug-in): a sprite's frame, size and progress-bar values.
using UnityEngine;

public class Sprite : MonoBehaviour
{
	public enum ProgressDirection { Right = 1, Top = 2 }

	public struct SpriteFrame
	{
		public Rect textureRect;
	}

	public SpriteFrame frame;
	public float sizePercent = 1f;
	// The fill of the bar per direction, kept at index (int)direction.
	public float[] progressBar = new float[3];

	public void ProgressBar(ProgressDirection direction, float value)
	{
		progressBar[(int)direction] = value;
	}
}
