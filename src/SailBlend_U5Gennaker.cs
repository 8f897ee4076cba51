/*
 * Drives a gennaker with five blend shapes, of which at most one is non-zero at a time. While
 * hoisting or lowering it uses up-left, up-right, down-left or down-right, and once fully up it
 * uses the side path. The wind side comes from a held angle that changes only past memoryAngle and
 * can be flipped by bFlipSides. upFactor and positionRatio both step linearly at morphSpeed.
 */
using UnityEngine;

public class SailBlend_U5Gennaker : SailBlend_Base {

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
        // Writes blend shapes 0..4; a blendTarget outside that range leaves all five at 0.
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

            if (Mathf.Abs(locAngle-priorMemoryAngle) > memoryAngle) priorMemoryAngle=locAngle;
            locAngle=priorMemoryAngle;

            // Angles above 180 count as left unless bFlipSides inverts it.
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
            // Hoisting weight is upFactor*100; lowering runs from 20 at upFactor 1 to 100 at 0,
            // e.g. upFactor 0.5 gives 60.
            if(bIsLeft) setBlends(bSailUp?morphUpLeft:morphDownLeft, bSailUp?upFactor*100:(0.2f+(1-upFactor)*0.8f)*100) ;
                else setBlends(bSailUp?morphUpRight:morphDownRight,bSailUp?upFactor*100:(0.2f+(1-upFactor)*0.8f)*100) ;

        }
        else
        {
            // Fully up, the side path weight runs from 15 at positionRatio 0 to 100 at 1.
            setBlends(morphPathLR, (0.15f+positionRatio*0.85f)*100);
        }
    }

}
