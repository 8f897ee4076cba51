/*
 * Shifts this RectTransform's anchored position by anchoredOffset once at Start, only when the
 * screen is exactly 2436×1125 pixels.
 */
using UnityEngine;

public class UI_iPhoneXSpecificMove : MonoBehaviour {

	public Vector2 anchoredOffset = Vector2.zero;

	void Start () {
		if(bIsPhoneX()) {
			gameObject.GetComponent<RectTransform>().anchoredPosition = gameObject.GetComponent<RectTransform>().anchoredPosition + anchoredOffset;
		}
	}

	bool bIsPhoneX() {
		// Only that exact width and height match, so the same size in portrait does not.
		if(Screen.width == 2436 && Screen.height == 1125) return true;
		return false;
	}
}
