/// <summary>
/// DOWN once when pressed, HELD every frame while pressed, UP once when released.
/// </summary>
public enum MouseButtonAction
{
	DOWN,
	HELD,
	UP
}
