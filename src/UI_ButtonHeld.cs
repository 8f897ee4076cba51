/*
 * Invokes callFunction once per frame for as long as the button is held, with pressed and
 * notpressed toggling the held flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MyIntEvent : UnityEvent<int> { };

public class UI_ButtonHeld : MonoBehaviour, IEventSystemHandler {

	bool  buttonHeld;
	
	public UnityEvent
		callFunction;

	public void pressed ( BaseEventData eventData)
	{
		buttonHeld = true;


	}
	public void notpressed ( BaseEventData eventData)
	{

		buttonHeld = false;

	}

	public void Update ()
	{
		if ( buttonHeld)
		{
			callFunction.Invoke();
		}
		else 
		{

		}
	}
}
