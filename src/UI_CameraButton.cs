/*
 * Camera mode button: trigger switches CameraManager to camState when the toggle turns on, and the
 * text methods flash fadeableText, which then fades out each frame.
 */
using UnityEngine;
using UnityEngine.UI; 

public class UI_CameraButton : MonoBehaviour {

	public int camState = 1;

	public Text fadeableText;
	Color textCol = Color.white;
	float fadeSpeed = 2f;
	float alpha;

	void Start () {

		// Keeps the designer's colour so the fade only scales its alpha.
		if( fadeableText != null)
		 textCol = fadeableText.color;
	}
	
	public void trigger( bool state )
	{
		if (state && CameraManager.Instance != null) {
			{
				CameraManager.Instance.setCameraMode( camState );
			}
		}
	}

	public void triggerText(  )
	{
		alpha = 1f;
	}

	public void stateTriggerText( bool state )
	{
		if (state) {
			alpha = 1f;
		}
	}

	private void Update()
	{
		if ( fadeableText != null ) {
			alpha = Mathf.Lerp (alpha, 0f, Time.deltaTime * fadeSpeed);
			// alpha decays exponentially; multiplying by 5 keeps the text fully opaque until alpha
			// drops below 0.2.
			fadeableText.color = new Color (textCol [0], textCol [1], textCol [2], textCol [3] * Mathf.Clamp01(alpha * 5));
		}
	}
}
