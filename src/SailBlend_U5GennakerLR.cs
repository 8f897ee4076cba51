/*
 * Uses the same wind-side and hoist logic as the five-shape gennaker, but every pose is one weight
 * passed to setZeroBlends. Left hoists run from 0 toward 47 and right hoists from 100 toward 53.
 * Once fully up, the weight sweeps between 47 and 53.
 */
using UnityEngine;

public class SailBlend_U5GennakerLR : SailBlend_Base {

    public int morphPathLR;
    public int morphUpLeft;
    public int morphUpRight;
    public int morphDownLeft;
    public int morphDownRight;
    public float upFactor;

    public Vector2 LRPathRange=Vector2.up;

    public bool bIsLeft=true;
    public bool bFlipSides = false;

    public float memoryAngle=15;
    float priorMemoryAngle;

    float finalPosition;

    public override float GetSailPos() {
        return upFactor;
    }

    void setBlends(int blendTarget, float value) {
        for (int i=0;i<5;i++)
        {
            if (i==blendTarget) morphRenderer.SetBlendShapeWeight(i,value);
            else morphRenderer.SetBlendShapeWeight(i,0);
        }
    }

    void Update () {
        if(!manualOveride && yachtRaceLink!=null)
        {
            locAngle=yachtRaceLink.getAngleToWind(transform.eulerAngles.y);

            // Holds the wind angle until it moves more than memoryAngle, so small heading changes
            // don't flip sides.
            if (Mathf.Abs(locAngle-priorMemoryAngle) > memoryAngle) priorMemoryAngle=locAngle;
            locAngle=priorMemoryAngle;

            bIsLeft=locAngle>180;
            if(bFlipSides) bIsLeft=!bIsLeft;
        }

        if(!manualOveride)
        {
            float deltaTime=Time.deltaTime;
            if (yachtRaceLink)
            {
                deltaTime=Mathf.Max(Time.deltaTime,yachtRaceLink.RaceTimeLink.raceDeltaTime);
            }

            if(bSailUp) upFactor=Mathf.Clamp01(upFactor+morphSpeed*deltaTime);
                else upFactor=Mathf.Clamp01(upFactor-morphSpeed*deltaTime);

            if(bIsLeft) positionRatio=Mathf.Clamp01(positionRatio-morphSpeed*deltaTime);
                else positionRatio=Mathf.Clamp01(positionRatio+morphSpeed*deltaTime);
            


        }

        if (!Mathf.Approximately(upFactor,1))
        {
            // Only upFactor is used, so lowering retraces the hoist values; upFactor 0.5 gives
            // 23.5 on the left and 76.5 on the right.
            if(bIsLeft) setZeroBlends(upFactor*0.47f*100) ;
                else setZeroBlends((1-upFactor*0.47f)*100) ;

        }
        else
        {
            // Once positionRatio has settled at 0 for left or 1 for right, this gives 47 or 53,
            // matching the hoist's end value on that side.
            setZeroBlends((0.47f+positionRatio*0.06f)*100);
        }
    }

}
