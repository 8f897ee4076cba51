/*
 * Button with an optional label Text and a numeric tag; setLabel does nothing when no label is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ButtonWrapper : Button {
	
	public Text buttonLabel;
	public int buttonNumber = -1;

	public void setLabel( string thisText )
	{
		if ( buttonLabel ) {
			buttonLabel.text = thisText;
		}
	}
}
