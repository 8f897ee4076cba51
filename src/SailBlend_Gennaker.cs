/*
 * Blends a gennaker between left/right trim shapes and separate raising and lowering shape paths
 * for each side. Update moves upFactor toward raised or lowered and positionRatio toward the side
 * chosen by the wind angle. It then writes five blend layers, each weighted from positionRatio,
 * the upControlMain curve and the hoist direction. GetSailPos reports upFactor.
 */
using UnityEngine;

public class SailBlend_Gennaker : SailBlend_Base {
	
	public int[] morphPathLR;
	public int[] morphUpLeft;
	public int[] morphUpRight;
	public int[] morphDownLeft;
	public int[] morphDownRight;
	
	
	public float upFactor = 0;

	public AnimationCurve upControlFade;
	public AnimationCurve upControlMain;

	//--
	private float priorMemoryAngle;
	
	public bool bIsLeft = true;
	public float memoryAngle = 15;
	
	
	//======================================================
	//API stuff
	//======================================================
	public override float GetSailPos() {
		return upFactor;
	}
	
	
	void Update () {
		if(!manualOveride)
		{
			if(yachtRaceLink != null) { // only if you are connected to a race
				locAngle = yachtRaceLink.getAngleToWind(transform.eulerAngles.y); // 0 -> 180 turned to the left
				
				// The angle only changes once it drifts more than memoryAngle degrees from the
				// remembered one, so small heading wobbles do not flip sides; with 15, a move from
				// 170 to 182 keeps 170.
				if(Mathf.Abs(locAngle-priorMemoryAngle) > memoryAngle) {
					priorMemoryAngle =locAngle;
				}
				locAngle = priorMemoryAngle;
				
				bIsLeft = (locAngle>180);
			}
			
			float deltaTime = Time.deltaTime;
			// The larger of frame time and race delta time is used, so the sail moves at least as
			// far as race time advances.
			if(yachtRaceLink) {
				deltaTime = Mathf.Max(Time.deltaTime, yachtRaceLink.RaceTimeLink.raceDeltaTime);
			}
			
			if(bSailUp) { // raises the big sail
				upFactor = Mathf.Clamp01(upFactor + morphSpeed*deltaTime);
			}
			else {
				upFactor = Mathf.Clamp01(upFactor - morphSpeed*deltaTime);
			}
			
			if(bIsLeft) {
				positionRatio = Mathf.Clamp01(positionRatio - morphSpeed*deltaTime);
			}
			else {
				positionRatio = Mathf.Clamp01(positionRatio + morphSpeed*deltaTime);
			}
		}
		
		// hoistWeight and sideWeight always sum to 1, sharing weight between raise/lower shapes and the
		// left/right path.
		float hoistWeight = 1-upControlMain.Evaluate(upFactor);
		float sideWeight = upControlMain.Evaluate(upFactor);
		
		setMorph(positionRatio,morphPathLR,tempMorph);
		setBlendWeight(tempMorph, morphPathLR, sideWeight);

		setMorph(upFactor,morphUpRight,tempMorph);


		// Raise paths get weight only while bSailUp is true, and lower paths only otherwise; the
		// right-side path is scaled by positionRatio and the left by its complement.
		setBlendWeight(tempMorph,morphUpRight, 		positionRatio	* hoistWeight * (bSailUp?1:0));
		setMorph(upFactor,morphUpLeft,	tempMorph);
		setBlendWeight(tempMorph,morphUpLeft, 		(1-positionRatio)	* hoistWeight * (bSailUp?1:0));
		
		// Lowering runs its path backwards through 1-upFactor, so a fully raised sail starts from
		// the path's first shape.
		setMorph(1-upFactor,morphDownRight,			tempMorph);
		setBlendWeight(tempMorph,morphDownRight,	positionRatio * hoistWeight * (bSailUp?0:1));
		
		setMorph(1-upFactor,morphDownLeft,			tempMorph);
		setBlendWeight(tempMorph,morphDownLeft,		(1-positionRatio) * hoistWeight * (bSailUp?0:1));
	}
	
}
