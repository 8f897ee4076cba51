/*
 * Drives a fleet clock's on-screen parts in LateUpdate from the inherited fade value and clock
 * text, using one of three hiding styles. Fade sets the panel alpha, Collapse fades the label,
 * squashes the backing and slides the logo, and MainTime cross-fades the label to the race's
 * elapsed time. Start captures the original colours and logo position that these styles
 * interpolate from.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_FleetClock : FleetClock
{
	public bool bTimeDisplay = false;
	public Text clockLabel;
	public Image clockLogo;
	public Image clockBacking;
	public CanvasGroup panelController;

	public enClockOut clockOutMethod = enClockOut.Fade;
	public enum enClockOut { Fade, Collapse, MainTime }
	public float logoClosedOffset = -10;
	private Color backingBaseColor, backingClearColor, clockLabelColor = Color.white, clockLabelClear = Color.clear;
	private Vector3 logoBasePosition;
	private float priorFade = -1;

	private void Start()
	{
		if (clockBacking)
		{
			backingBaseColor = clockBacking.color;
			backingClearColor = new Color(backingBaseColor[0], backingBaseColor[1], backingBaseColor[2], 0);
		}
		if (clockLogo)
			logoBasePosition = clockLogo.transform.localPosition;
		if (clockLabel)
		{
			clockLabelColor = clockLabel.color;
			clockLabelClear = new Color(clockLabelColor[0], clockLabelColor[1], clockLabelColor[2],0);
		}
	}

	private void LateUpdate()
	{
		if (clockOutMethod == enClockOut.Fade)
		{
			if (panelController)
				panelController.alpha = fade;
		}
		else if (clockOutMethod == enClockOut.Collapse)
		{
			// The label uses only the top third of the range: at fade/fadeMax 0.66 or less it is
			// clear, and 0.83 gives (0.83-0.66)*3 = 0.51.
			float fadeTime = Mathf.Clamp01(((fade / fadeMax) - 0.66f) * 3);
			// Backing and logo complete over the first two thirds: a ratio of 0.33 gives about
			// 0.5, and 0.66 or more gives 1.
			float fadeLogo = Mathf.Clamp01(((fade / fadeMax)) * 3f/2);
			if (clockLabel)
				clockLabel.color = Color.Lerp(clockLabelClear, clockLabelColor, fadeTime);
			if (clockBacking)
				clockBacking.transform.localScale = Vector3.Lerp(Vector3.up, Vector3.one, fadeLogo);
			if (clockLogo)
				clockLogo.transform.localPosition = logoBasePosition + (Vector3.right * logoClosedOffset * (1 - fadeLogo));
		}
		else if (clockOutMethod == enClockOut.MainTime)
		{
			if (clockLabel)
			{
				// Fade is read here directly on a 0 to 1 scale, not divided by fadeMax; alpha is 1
				// at fade 0 and 1 and 0 at fade 0.5, so the text swap below happens while the
				// label is invisible.
				clockLabel.color = Color.Lerp(clockLabelClear, clockLabelColor, Mathf.Abs(1 - fade * 2));
				if (fade > 0.5f)
					clockLabel.text = clockText;
				else
					clockLabel.text = StateController.Instance.getActiveYachtRace().ElapsedTimeStr;
			}
		}

		if (clockOutMethod == enClockOut.Collapse || clockOutMethod == enClockOut.Fade)
			if (clockLabel)
				clockLabel.text = clockText;
	}
}
