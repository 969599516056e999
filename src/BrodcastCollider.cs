using UnityEngine;

/// <summary>
/// Sits on a collider object and turns Unity's mouse messages into Input events. Each listener
/// picks the phases it wants.
/// </summary>
public class BrodcastCollider : MonoBehaviour
{
	public delegate void InputEventHandler(InputPhase inputPhase, BrodcastCollider brodcastCollider);
	public event InputEventHandler Input;

	// OnMouseUp goes to the collider that got OnMouseDown, so that collider tells whether the
	// button is held while the pointer crosses other colliders.
	private static BrodcastCollider pressedCollider = null;

	private void Raise(InputPhase inputPhase)
	{
		if (Input != null)
		{
			Input(inputPhase, this);
		}
	}

	private void OnMouseDown()
	{
		pressedCollider = this;
		Raise(InputPhase.InputBegan);
		Raise(InputPhase.MouseDown);
		Raise(InputPhase.Pressed);
	}

	private void OnMouseUp()
	{
		pressedCollider = null;
		Raise(InputPhase.InputEnded);
	}

	private void OnDisable()
	{
		// A pressed collider that goes away (a scene load, say) gets no OnMouseUp.
		if (pressedCollider == this)
		{
			pressedCollider = null;
		}
	}

	private void OnMouseEnter()
	{
		if (pressedCollider != null)
		{
			Raise(InputPhase.InputFocusOn);
		}
	}

	private void OnMouseExit()
	{
		if (pressedCollider != null)
		{
			Raise(InputPhase.InputFocusOff);
		}
	}
}
