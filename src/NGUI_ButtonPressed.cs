using UnityEngine;

/// <summary>
/// Records whether NGUI currently reports this widget as held down, for polling.
/// </summary>
public class NGUI_ButtonPressed : MonoBehaviour 
{
	private bool buttonPressed;

	public bool bIsPressed()
	{
		return buttonPressed;

	} // end returnPressedValues

	/// <summary>
	/// Virtual so subclasses can react to the press and also keep the flag.
	/// </summary>
	public virtual void OnPress( bool isPressed )
	{
		buttonPressed = isPressed;

	} // end OnPress
	
} // end class
