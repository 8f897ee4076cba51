/*
 * Copies targetTransform's size onto this RectTransform once at Start, only when the screen is
 * exactly 2436×1125 pixels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_iPhoneX_reframe : MonoBehaviour {
	public RectTransform targetTransform;

	void Start () {
		if(bIsPhoneX()) {
			gameObject.GetComponent<RectTransform>().sizeDelta = targetTransform.sizeDelta;
		}
	}

	bool bIsPhoneX() {
		if(Screen.width == 2436 && Screen.height == 1125) return true;
		return false;
	}
	
}
