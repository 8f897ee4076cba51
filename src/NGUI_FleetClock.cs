/*
 * Draws FleetClock's clockText and reacts to its fade value each frame. In Fade mode it sets the
 * whole panel's alpha. In Collapse mode the backing squashes horizontally, the label fades over a
 * narrower band, and the logo is pinned to the backing's first corner.
 */
using UnityEngine;

public class NGUI_FleetClock : FleetClock
{
	public UILabel clockLabel;
	public UIWidget clockLogo;
	public UIWidget clockBacking;
	public UIPanel panelController;

	public enum enClockOut
	{
		Fade,
		Collapse
	} // clock out method

	public enClockOut clockOutMethod;

	private float priorFade = -1;
	private Vector3 backingBaseScale = Vector3.one;
	private Vector3 backingCollapsedScale = Vector3.one;

	// Use this for initialization
	void Start () 
	{
		// Captures the editor scale; the collapsed scale keeps y and z and squashes x to 0.001.
		backingBaseScale = clockBacking.transform.localScale;
		backingCollapsedScale = new Vector3( 0.001f, backingBaseScale.y, backingBaseScale.z);

	} // end start
	
	// Update is called once per frame
	void LateUpdate () 
	{
		if (clockOutMethod == enClockOut.Fade )
		{
			if ( panelController )
			{
				panelController.alpha = fade;

			} // end if

		} // end check
		else if ( clockOutMethod == enClockOut.Collapse )
		{
			Vector3[] backingCorners = NGUIMath.CalculateWidgetCorners(clockBacking);

			// The label shows only in the top third: a ratio of 0.66 gives 0, 0.83 gives about
			// 0.51, and 1.0 clamps to 1.
			float fadeLabel = Mathf.Clamp01( ( fade / fadeMax - 0.66f) * 3f );
			// The backing is fully open from two thirds up: a ratio of 0.5 gives 0.75.
			float fadeBacking = Mathf.Clamp01( fade / fadeMax * 3f/2f );

			if ( clockLabel ) clockLabel.color = Color.Lerp( Color.clear, Color.white, fadeLabel );
			clockBacking.transform.localScale = Vector3.Lerp( backingCollapsedScale, backingBaseScale, fadeBacking );
			clockBacking.enabled = !Mathf.Approximately( fadeBacking, 0);
			clockLogo.transform.position = backingCorners[ 0 ];

		} // end

		if ( clockLabel )
		{
			clockLabel.text = clockText;

		} // end if

	} // end late update

} // end class
