/*
 * Drives a jib with one blend shape from the parent's heading. Hoisting runs from 0 toward
 * morphRange[0] on the left, or from 100 down toward morphRange[1] on the right. Once fully up,
 * positionRatio sweeps between the two ends of morphRange.
 */
using UnityEngine;

public class SailBlend_U5Jib : SailBlend_Base {

    public float upFactor;
    public Vector2 morphRange=new Vector2(0.47f,0.67f);
    protected float sailAngle;

    public float blendPosition;
    public bool bIsLeft=true;
    public float maxSailAngle=45;

    void Update () {

        // The renderer is hidden while upFactor is about 0.
        morphRenderer.enabled=!Mathf.Approximately(upFactor,0);

        if(!manualOveride)
        {

            float deltaTime=Time.deltaTime;
            if (yachtRaceLink)
            {
                deltaTime=Mathf.Max(Time.deltaTime,yachtRaceLink.RaceTimeLink.raceDeltaTime);
            }

            if(bSailUp) upFactor=Mathf.Clamp01(upFactor+morphSpeed*deltaTime);
                else upFactor=Mathf.Clamp01(upFactor-morphSpeed*deltaTime);


            // Reads the parent's heading; without a race the last angle is kept.
            if (yachtRaceLink) locAngle=yachtRaceLink.getAngleToWind(transform.parent.transform.eulerAngles.y);
            // Repeat wraps the angle into 0..360 first; below 180 counts as left here, the
            // opposite of the other jib scripts.
            bIsLeft=(Mathf.Repeat(locAngle,360))<180;
            if(bIsLeft) positionRatio=Mathf.Clamp01(positionRatio-morphSpeed*deltaTime);
                else positionRatio=Mathf.Clamp01(positionRatio+morphSpeed*deltaTime);

        }

        if(Mathf.Approximately(upFactor,1))
        {
            morphRenderer.SetBlendShapeWeight(0,Mathf.Lerp(morphRange[0],morphRange[1],positionRatio)*100);
        }
        else
        {
            if (bIsLeft) morphRenderer.SetBlendShapeWeight(0,upFactor*morphRange[0]*100);
                else morphRenderer.SetBlendShapeWeight(0,(morphRange[1] + (1-upFactor)*(1-morphRange[1]))*100);
        }

    }


}
