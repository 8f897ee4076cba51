using UnityEngine;

public class SailBlend_ACJib : SailBlend_Base {
	
	public float maxSailAngle = 45f;
	public float upFactor = 0f;
	public float upFraction = 2.0f/3.0f;
	protected float sailAngle;
	public float blendPosition = 0f;
	public bool bIsLeft = true;
	
	
	void Update () {
		morphRenderer.enabled = !Mathf.Approximately(upFactor,0);

		if(!manualOveride) {
			float deltaTime = Time.deltaTime;
			if(yachtRaceLink) {
				// Uses the larger of frame and race time step so morphing keeps up during fast
				// replay.
				deltaTime = Mathf.Max(Time.deltaTime, yachtRaceLink.RaceTimeLink.raceDeltaTime);
			}
			
			if(yachtRaceLink != null) { // only if you are connected to a race
				
				if(optionalRotationObject != null) {
					locAngle = yachtRaceLink.getAngleToWind(optionalRotationObject.transform.eulerAngles.y); // 0 -> 180 turned to the left
					// IF THERE IS A ROTATION OBJECT THAN WE USE THAT... OTHERWISE WE JUST USE THE NORMAL
				}
				else {
					locAngle = yachtRaceLink.getAngleToWind(transform.eulerAngles.y); // 0 -> 180 turned to the left
				}
			}
			
			if(bSailUp) {
				upFactor = Mathf.Clamp01(upFactor + morphSpeed*deltaTime);
			}
			else {
				upFactor = Mathf.Clamp01(upFactor - morphSpeed*deltaTime);
			}
			
			// Angle below 180 after wrapping into 0..360 means turned to the left.
			bIsLeft = (Mathf.Repeat(locAngle,360)<180);
			
			if(bIsLeft) {
				positionRatio = Mathf.Clamp01(positionRatio - morphSpeed*deltaTime);
			}
			else {
				positionRatio = Mathf.Clamp01(positionRatio + morphSpeed*deltaTime);
			}
		}
		
		// Once shown, the blend never drops below upFraction; with 2/3, ratio 0 gives 0.667 and
		// ratio 1 gives 1, then scaled by upFactor.
		blendPosition = (positionRatio*(1-upFraction)+upFraction)*upFactor;
		
		morphRenderer.SetBlendShapeWeight(0, blendPosition*100);
	}

}
