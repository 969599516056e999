// Stand-in for the EZ GUI plug-in's UIStateToggleBtn (not the real plug-in): a button cycling through its states that calls a script's method when clicked.
using UnityEngine;

public class UIStateToggleBtn : MonoBehaviour
{
	public int stateCount = 2;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";

	int state;

	public int StateNum
	{
		get { return state; }
	}

	public void SetState(int s)
	{
		state = s;
	}

	// Host-facing: a click moves to the next state, then calls the method.
	public void Click()
	{
		SetState((state + 1) % stateCount);
		UIButton.Call(scriptWithMethodToInvoke, methodToInvoke);
	}
}
