using UnityEngine;

using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;


/// <summary>
/// Slider that eases toward the requested fill, then fades its CanvasGroup out once the fill has
/// stayed still for holdTime seconds.
/// </summary>
public class UI_LoadingBar : MonoBehaviour {

	private float		mFill;
	private float		actualFill = 0.0f;
	public float		lerpSpeed = 2.0f;
	public float		holdTime = 0.5f;
	public bool			bHideWhenFull = true;

	private float 		lastSetTime;
	private bool		bFadeOut = false;

	public Slider		loadingBar;
	public Text 		loadingText;


	private CanvasGroup ourPanel;

	public float fill {
		get { return mFill; }
		set { mFill = value; }
	}
	

	void Start () {

		setFillBar(actualFill);


	}

	void Awake(){


		ourPanel = gameObject.GetComponent<CanvasGroup>();

	}

	void Update () {


		// With bHideWhenFull, fades out only when the fill has reached its target and no step has
		// been made for holdTime seconds.
		if (bHideWhenFull && (Time.time - lastSetTime > holdTime) && (Mathf.Abs(mFill - actualFill) < 0.001f)){
			bFadeOut = true;
		}

		// A lerpSpeed of zero jumps straight to the target.
		if (lerpSpeed == 0.0f){

			if (Mathf.Abs(mFill - actualFill) > 0.001f){

				actualFill = mFill;
				
				setFillBar(actualFill);

				lastSetTime = Time.time;

			}



		}else {
			
			// Decreases are never animated and snap down at once; only increases ease in.
			if (actualFill > mFill){
				actualFill = mFill;
				setFillBar(actualFill);
			}
			
			if (Mathf.Abs(mFill - actualFill) > 0.001f)
			{
				
				// Exponential ease, so the bar approaches the target without landing on it. The
				// 0.001 threshold ends the easing.
				actualFill = Mathf.Lerp(actualFill, mFill, Time.deltaTime * lerpSpeed);
				
				setFillBar(actualFill);
				
				lastSetTime = Time.time;
				
				bFadeOut = false;

			}
			

		}
		
		// The panel alpha eases toward 0 or 1 at four times frame time, independent of lerpSpeed.
		ourPanel.alpha = Mathf.Lerp(ourPanel.alpha, bFadeOut ? 0 : 1, Time.deltaTime * 4 );

	}


	/// <summary>
	/// Sets the fill without easing. Passing true backdates lastSetTime so the fade starts at once;
	/// false starts the hold time now.
	/// setFillBar clears bFadeOut, so that flag must be set after it.
	/// </summary>
	public void	hardSet(float value, bool bFadeState){

		mFill = value;
		actualFill = value;
		setFillBar(value);

		if (bFadeState) lastSetTime = Time.time - holdTime;
		else lastSetTime = Time.time;
		
		bFadeOut = bFadeState;

	}

	/// <summary>
	/// Unlike hardSet, this leaves the panel alpha and fade state untouched.
	/// </summary>
	public void hardFill(float value){

		mFill = value;
		actualFill = value;
		loadingBar.value = value;

	}

	/// <summary>
	/// Every write makes the panel fully opaque and cancels any fade in progress.
	/// </summary>
	private void setFillBar(float value){


		loadingBar.value = value;

		ourPanel.alpha = 1.0f;
		bFadeOut = false;

	}

}
