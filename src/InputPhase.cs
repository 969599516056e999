/// <summary>
/// The phases a BrodcastCollider raises. MouseDown and Pressed follow InputBegan on the same press.
/// </summary>
public enum InputPhase
{
	InputBegan,
	InputEnded,
	InputFocusOn,
	InputFocusOff,
	MouseDown,
	Pressed
}
