/*
 * Shows a boat's speed in knots as a screen-space label over its target, fading the label in or
 * out while its stats want it displayed and destroying itself once those stats are gone.
 */
using UnityEngine;

public class AdvantageBillboard : SpeedBillboard
{
	private AdvantageLine ourAdvantageLine;
	
	public void setAlpha(float newAlpha)
	{
		ourGroup.alpha = newAlpha;
	}
	
	protected override void trackTarget(Transform thisTarget) {
		gameObject.transform.position = UI_Math.WorldToGUI(
			thisTarget.position,
			out bIsVisible,
			out depth);
	}
	
	protected override void trackStats() {
		if (name != null) {
			if (sta.getLabel(SpeedUnit.KNOTS).ToString("f1") != name.text)
            {
                name.text = sta.getLabel(SpeedUnit.KNOTS).ToString("f1");
            }
        }
	}
			
			
	/// <summary>
	/// Alpha moves by Time.deltaTime each frame and is clamped to 0..1, so a full fade in or out
	/// takes about one second.
	/// </summary>
	void LateUpdate() {
		if (sta)
        {
			trackStats();
			if (target != null) {
                trackTarget(target);
            }
		}
		else {
            Destroy(gameObject);
            return;
        }

		if (sta.display && !sta.inhibit) {
			alpha = Mathf.Clamp01(alpha + Time.deltaTime);
		}
		else {
			alpha = Mathf.Clamp01(alpha - Time.deltaTime);
		}
		setAlpha(alpha);
	}
}
