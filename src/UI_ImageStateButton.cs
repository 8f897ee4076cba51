/*
 * Shows buttonimg when the inherited state is on, and buttonOff when it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ImageStateButton : UI_StateButton
{
	public Image buttonOff;

    public override bool bState
	{
		get
		{
			return mState;
		}

		set
		{
			mState = value;
			buttonimg.gameObject.SetActive(value);
			buttonOff.gameObject.SetActive(!value);
		}
	}
}
