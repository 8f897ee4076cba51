// Stand-in for the NGUI UI asset: event camera, buttons, checkbox, popup list, slider, input and tooltip.
// Not NGUI's code; only the members the viewer's scripts call, plus the entry points through which a host
// acts as the user (UICamera.Press/Click/Hover, setting selection/isChecked/sliderValue, UIInput.Submit).
using System.Collections.Generic;
using UnityEngine;

// Delivers NGUI's input events to an object's MonoBehaviours with SendMessage, as NGUI does on a hit.
public class UICamera : MonoBehaviour
{
	public static GameObject hoveredObject;

	static GameObject mPressed, mLastClicked;
	static float mLastClickTime;

	static bool Hit(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		UIButton b = go.GetComponent<UIButton>();
		return b == null || b.isEnabled;
	}

	static void Notify(GameObject go, string msg, object arg)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(msg, arg, SendMessageOptions.DontRequireReceiver);
	}

	// Moving the pointer onto an object: the old one loses its tooltip, the new one is asked to show its own.
	public static void Hover(GameObject go)
	{
		if (hoveredObject == go) return;
		Notify(hoveredObject, "OnTooltip", false);
		hoveredObject = go;
		if (Hit(go)) Notify(go, "OnTooltip", true);
	}

	// Pressing sends OnPress(true); releasing (over go) sends OnPress(false) to the pressed object, then OnClick
	// if that is go, and OnDoubleClick too when it is the second click on it within 0.25 s.
	public static void Press(GameObject go, bool isPressed)
	{
		if (isPressed)
		{
			if (!Hit(go)) return;
			mPressed = go;
			Notify(go, "OnPress", true);
			return;
		}
		GameObject pressed = mPressed;
		mPressed = null;
		if (pressed == null) return;
		Notify(pressed, "OnPress", false);
		if (pressed != go || !Hit(go)) return;
		Notify(go, "OnClick", null);
		float now = Time.realtimeSinceStartup;
		if (mLastClicked == go && now - mLastClickTime < 0.25f) Notify(go, "OnDoubleClick", null);
		mLastClicked = go;
		mLastClickTime = now;
	}

	public static void Click(GameObject go)
	{
		Press(go, true);
		Press(go, false);
	}
}

// A disabled button no longer receives events.
public class UIButton : MonoBehaviour
{
	bool mEnabled = true;
	public bool isEnabled { get { return mEnabled; } set { mEnabled = value; } }
}

// The scene's wiring of a button: a click calls functionName on target (this object if none is set).
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (enabled) (target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

// Clicking toggles it; any change of isChecked calls functionName(bool) on eventReceiver.
public class UICheckbox : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName;
	bool mChecked;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (mChecked == value) return;
			mChecked = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnClick()
	{
		if (enabled) isChecked = !isChecked;
	}
}

// Choosing an entry sets selection, which calls functionName(string selection) on eventReceiver.
public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName;
	string mSelected;

	public string selection
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, mSelected, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UISlider : MonoBehaviour
{
	float mValue = 1f;
	public float sliderValue { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

// Submitting (Enter) sends functionName(string text) to eventReceiver, or to this object if none is set.
public class UIInput : MonoBehaviour
{
	public string text = "";
	public GameObject eventReceiver;
	public string functionName;

	public void Submit()
	{
		GameObject target = eventReceiver != null ? eventReceiver : gameObject;
		target.SendMessage(functionName, text, SendMessageOptions.DontRequireReceiver);
	}
}

// The one tooltip in the scene: ShowText(s) shows s in its label; null or empty hides it.
public class UITooltip : MonoBehaviour
{
	public UILabel text;
	static UITooltip current;

	void Awake() { current = this; }
	void OnDestroy() { if (current == this) current = null; }

	public static void ShowText(string tooltipText)
	{
		if (current == null || current.text == null) return;
		bool show = !string.IsNullOrEmpty(tooltipText);
		if (show) current.text.text = tooltipText;
		current.text.enabled = show;
	}
}
