/*
 * Lets a key act on this object's widget: pressing thisKeyCode flips an attached UICheckbox, or,
 * when none exists but a UIButton does, sends OnClick to the object.
 */
using UnityEngine;

public class NGUI_ToggleKeyShortcut : MonoBehaviour {
	private UICheckbox 	thisCheckbox;
	private UIButton 	thisButton;
	public KeyCode 		thisKeyCode;
	// Use this for initialization
	void Start () {
		thisCheckbox = GetComponent<UICheckbox>();
		thisButton = GetComponent<UIButton>();
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(thisKeyCode)) {
			if(thisCheckbox) {
				thisCheckbox.isChecked = !thisCheckbox.isChecked;
			} else if (thisButton) {
				gameObject.SendMessage("OnClick",gameObject,SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
