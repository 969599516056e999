// Stand-in for the EZ GUI plug-in's UIButton (not the real plug-in): a button with a control state that calls a script's method when clicked.
using System;
using System.Reflection;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";

	public CONTROL_STATE controlState { get; private set; }

	public void SetControlState(CONTROL_STATE state)
	{
		controlState = state;
	}

	// Host-facing: a click; a disabled button ignores it.
	public void Click()
	{
		if (controlState != CONTROL_STATE.DISABLED)
			Call(scriptWithMethodToInvoke, methodToInvoke);
	}

	// Calls the parameterless method by name on the script, private ones included.
	internal static void Call(MonoBehaviour script, string method)
	{
		if (script == null || string.IsNullOrEmpty(method))
			return;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		for (Type t = script.GetType(); t != null; t = t.BaseType)
		{
			MethodInfo m = t.GetMethod(method, flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m != null)
			{
				m.Invoke(script, null);
				return;
			}
		}
		Debug.LogError("UIButton: " + script.GetType().Name + " has no method " + method);
	}
}
