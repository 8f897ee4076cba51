/*
 * Sets the text to one of two messages on trigger and fades it out. Update eases alpha toward 0 at
 * fadeSpeed and multiplies the original alpha by clamp01(alpha×5), so the text stays fully opaque
 * until alpha falls below 0.2.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ToggleButtonText : MonoBehaviour {
	public Text fadeableText;
	public string onMessage = "ButtonOn";
	public string offMessage = "ButtonOff";
	private float alpha, fadeSpeed = 2.0f;

	private Color textCol = Color.white;

	void Start() {
		// Keeps the colour from the inspector so the fade scales only its alpha.
		if(fadeableText!=null ) textCol = fadeableText.color;
	}

	public void trigger(bool state) {
		// Restarts the fade at full opacity on every call; fadeableText must be set.
		fadeableText.text = state ? onMessage : offMessage;
		alpha = 1.0f;
	}

	// Update is called once per frame
	void Update () {
		if(fadeableText!=null ) {
			alpha = Mathf.Lerp(alpha , 0.0f , Time.deltaTime * fadeSpeed);
			fadeableText.color = new Color(textCol[0],textCol[1],textCol[2],textCol[3]*Mathf.Clamp01(alpha*5.0f));

		}
	}
}
