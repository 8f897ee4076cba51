/*
 * Repeats a message while the widget is held down. OnPress records the press state and the next
 * fire time, and Update calls Send each time that deadline passes, or every frame while pressed
 * when interval is zero.
 */
using UnityEngine;

public class NGUIRepeatButton : MonoBehaviour
{
	public float interval	= 0.25f;	// 0 for window resize
	public GameObject target;
	public string functionName;
	public bool includeChildren;

	private bool mIsPressed = false;
	private float mNextClick = 0;

	void OnPress (bool isPressed)
	{
		mIsPressed = isPressed;
		// Each press or release resets the deadline, so with interval 0.25 the first repeat comes
		// 0.25 s after the press, in unscaled real time.
		mNextClick = Time.realtimeSinceStartup + interval;
	}


	void Update()
	{
		if ( !Mathf.Approximately(interval, 0) )
		{
			if (mIsPressed && mNextClick < Time.realtimeSinceStartup)
			{
				mNextClick = Time.realtimeSinceStartup + interval;
				Send();
			}
		}
		else if (mIsPressed)
		{
			Send();
		}
	}

	void Send()
	{
		if (string.IsNullOrEmpty(functionName)) return;
		// With no target set, this object becomes the target and stays assigned for later sends.
		if (target == null) target = gameObject;

		if (includeChildren)
		{
			Transform[] transforms = target.GetComponentsInChildren<Transform>();

			for (int i = 0, imax = transforms.Length; i < imax; ++i)
			{
				Transform t = transforms[i];
				t.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}
