// Stand-in for the SpriteManager / EZ GUI plug-in's SpriteText (not the real plug-in): a text label that keeps its string.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	string text = "";

	public string Text
	{
		get { return text; }
		set { text = value; }
	}
}
