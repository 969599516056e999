// Stand-in for the EZ GUI plug-in's UITextField (not the real plug-in): an input field that keeps its string.
using UnityEngine;

public class UITextField : MonoBehaviour
{
	string value = "";

	public string Text
	{
		get { return value; }
		set { this.value = value; }
	}

	public string text
	{
		get { return value; }
		set { this.value = value; }
	}
}
