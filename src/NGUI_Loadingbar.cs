using UnityEngine;

/// <summary>
/// This Loading Bar does some special things to make itself look A little cooler,
/// makes it self appear and disappear over a period of time, and interpolatates between values by default.
/// </summary>
public class NGUI_Loadingbar : MonoBehaviour 
{
	public UISprite background;
	public UISprite fillbar;
	public UILabel loadingText;

	private float mFill = 0f;
	public float fill { get { return mFill; } set { mFill = value; } }

	public float lerpSpeed = 2;							// how quickly the loadingbar will shift to the next value
	public float holdTime = 0.5f;						// how long the bar will be displayed after it hits 100%
	public bool bHideWhenFull = true;

	private float actualFill = 0f;				// where should the bar be actually at - if lerping is on
	private float lastSetTime;
	private bool bFadeOut;
	private UIPanel ourPanel;

	/// <summary>
	/// Start runs after Awake, so ourPanel is set before setFillBar uses it.
	/// </summary>
	void Start ()
	{
		setFillBar( actualFill );

	} // end start

	void Awake()
	{
		ourPanel = gameObject.GetComponent<UIPanel>();

	} // end Awake

	void Update()
	{
		// With bHideWhenFull, fade-out is requested once the bar has settled and holdTime has passed
		// since the last movement.
		if ( bHideWhenFull && Time.time - lastSetTime > holdTime && Mathf.Abs( mFill - actualFill) < 0.001f )
		{
			bFadeOut = true;

		} // end check time spent

		// A lerpSpeed of zero jumps straight to the new value.
		if ( lerpSpeed == 0f )
		{
			if ( Mathf.Abs( mFill - actualFill ) > 0.001f  )
			{
				actualFill = mFill;
				setFillBar( actualFill );
				lastSetTime = Time.time;

			} // end if
		
		} // end no lerp
		else
		{
			if ( Mathf.Abs( mFill - actualFill ) > 0.001f  )
			{
				// Eases by deltaTime times lerpSpeed each frame; at speed 2 and 60 fps that is
				// about 3% of the remaining gap per frame.
				actualFill = Mathf.Lerp( actualFill, mFill, Time.deltaTime * lerpSpeed );
				setFillBar( actualFill );
				lastSetTime = Time.time;
				bFadeOut = false;

			} // end if
			
		} // end lerping

		
		// The panel alpha eases toward its target at four times deltaTime per frame.
		ourPanel.alpha = Mathf.Lerp( ourPanel.alpha, bFadeOut ? 0 : 1, Time.deltaTime  * 4f );

	} // end update
	
	/// <summary>
	/// Sets the fill without easing; with bFadeState true, the hold time is treated as already
	/// elapsed, else it starts now.
	/// </summary>
	public void hardSet(float value, bool bFadeState )
	{
		mFill = value;
		actualFill = value;
		
		setFillBar( value );

		if (bFadeState)
		{
			lastSetTime = Time.time - holdTime;

		}
		else
		{
			lastSetTime = Time.time;

		} // end holdTime

		// Set after setFillBar, which clears bFadeOut, so the requested fade state holds.
		bFadeOut = bFadeState;

	} // end hardSet

	private void setFillBar( float value )
	{
		Vector3 localScale = background.transform.localScale; 
		
		// Fill is a fraction of the background width, so 0.5 gives half the background's x scale.
		localScale.x *= value;

		fillbar.transform.localScale = localScale;

		// Make sure it's visible
		ourPanel.alpha = 1.0f;
		bFadeOut = false;
		
	} // end setFillBar

} // end LoadingBar component
