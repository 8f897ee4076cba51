/*
 * Maps touches onto InputManager's button and scroll events: one touch acts as button 0, two or
 * more as button 1, and a two-finger pinch is reported as a scroll value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InputManagerIOS : InputManager
{
	private float prevTouchesDistance = float.NaN;
	void Awake()
	{
		if(InputManager.instance)
		{
			Debug.Log ("Cannot spawn InputManagerIOS on "+gameObject.name+" due to another instance being on "+InputManager.instance.gameObject.name);
			Destroy(this);
            return;
        }
		else
            InputManager.instance = this;
		
		StartCoroutine(MouseButtonClickLoop());
	}

	protected override IEnumerator MouseButtonClickLoop()
	{
		while( true )
		{
		    // Input is ignored while over GUI, via the MouseOverGUI flag or a hovered object on
		    // the GUI layer.
		    if( MouseOverGUI || UICamera.hoveredObject != null && LayerMask.NameToLayer("GUI") == UICamera.hoveredObject.layer)
	        {
	            yield return null;
	            continue;
	        }

	        if(IsOneTouch())
			{
		        yield return StartCoroutine(IsClickedMB(0));
			}
	        else if(IsTwoTouches())
			{
				yield return StartCoroutine(IsClickedMB(1));
			}
			else
				yield return null;
		}
	}
	
	protected override IEnumerator IsClickedMB(int mb)
	{
		mbClickTime = doubleClickSecs;
		bool upDone = false;
		MouseButton(mb, MouseButtonAction.DOWN);
		// The gesture lasts while any touch remains; HELD is sent only on frames whose touch count
		// matches the starting button.
		while(IsOneTouch() || IsTwoTouches())
		{
			if(IsTwoTouches() && mb == 1)
			{
				MouseButton(1, MouseButtonAction.HELD);
			}
			else if(IsOneTouch() &&  mb == 0)
			{
				MouseButton(0, MouseButtonAction.HELD);
			}
			
			yield return null;
		}

		if(!upDone)
		{
			MouseButton(mb, MouseButtonAction.UP);
		}
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		int currentTouchCount = Input.touchCount;
		// Only exactly two touches pinch; with three or more, scroll is 0 and the stored distance
		// resets.
		if(currentTouchCount == 2 )
		{
			Touch touch1 = Input.touches[0];
			Touch touch2 = Input.touches[1];
			float zoomIn = PinchChange(touch1, touch2);
			
			foreach (KeyValuePair<InputOrder, MouseInputReceiver> pair in mouseInputReceivers)
			{
				if (pair.Value.ReceiveMouseScroll(zoomIn * 20))
					break;
			}
		}
		else
		{
			foreach (KeyValuePair<InputOrder, MouseInputReceiver> pair in mouseInputReceivers)
			{
				if (pair.Value.ReceiveMouseScroll(0))
					break;
			}
			
			prevTouchesDistance = float.NaN;
		}
	}
	
	float PinchChange(Touch touch1, Touch touch2)
	{
		float dist = Vector2.Distance(touch1.position, touch2.position);

		// Fingers moving from 300 to 350 apart on a 1000-wide screen give 0.05, sent as 1.0; a
		// pinch's first frame gives 0.
		float dScale = float.IsNaN(prevTouchesDistance) ? 0f : (dist - prevTouchesDistance) / Screen.width ;
		prevTouchesDistance = dist;
		return dScale;
	}
	
	bool IsOneTouch()
	{
		return (Input.touchCount==1)?true:false;
	}
	
	bool IsTwoTouches()
	{
		return (Input.touchCount>1)?true:false;
	}
}
