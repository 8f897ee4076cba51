/*
 * Blends a sail between two morph paths: a side-to-side path while up and a forward path while
 * down. forwardAmount eases between 0 and 1 and cross-fades their weights. While up, the wind
 * angle is held and only changes when it moves more than memoryAngle. That angle drives
 * positionRatio, which also passes through morphForwardBlend to place the forward path.
 */
using UnityEngine;

public class SailBlend_StarClass : SailBlend_Base {

    public int[] morphPathLR;

    public float forwardPositionRatio;
    public int[] morphPathForwardLR;

    public AnimationCurve morphForwardBlend;

    public float forwardAmount;

    public float forwardFactor=0.5f;

    float priorMemoryAngle;
    public float memoryAngle=10;

    /// <summary>
    /// Returns a fixed middle 0.5 while up and the forward path's position while down.
    /// </summary>
    public override float GetSailPos() {
        if(bSailUp) return 0.5f;
        else return forwardPositionRatio;
    }


    void Update () {
        if(!manualOveride && yachtRaceLink!=null)
        {
            locAngle=yachtRaceLink.getAngleToWind(transform.eulerAngles.y);
            if(!bSailUp) {
                priorMemoryAngle=locAngle;
                }
                else
                {
                    // The held angle jumps to a new reading only past memoryAngle; with 10, a
                    // swing from 200 to 208 keeps 200, and one to 215 takes 215.
                    if (Mathf.Abs(locAngle-priorMemoryAngle) > memoryAngle) priorMemoryAngle=locAngle;
                        locAngle=priorMemoryAngle;
                }
        }

        if(!manualOveride)
        {
            // Inverted compared with the mainsail: wind angles above 180 lower the target.
            positionRatio=Mathf.Lerp (positionRatio, 1-(Mathf.Clamp01( (locAngle-180)/posScale + 0.5f)) ,Time.deltaTime*morphSpeed);
            forwardAmount=Mathf.Lerp (forwardAmount,bSailUp?0:1 ,Time.deltaTime*morphSpeed);
            // Evaluated before the factorLimit clamp below, so the forward path sees the unclamped
            // positionRatio.
            forwardPositionRatio=Mathf.Clamp(morphForwardBlend.Evaluate(positionRatio),0.5f-forwardFactor,0.5f+forwardFactor);

            positionRatio=Mathf.Clamp(positionRatio,0.5f-factorLimit,0.5f+factorLimit);
        }


        setMorph(positionRatio,morphPathLR,tempMorph);
        // The weights 1-forwardAmount and forwardAmount sum to 1, so the two paths cross-fade as
        // the sail goes up or down.
        setBlendWeight(tempMorph,morphPathLR,1-forwardAmount);

        
        setMorph(forwardPositionRatio,morphPathForwardLR,tempMorph);
        setBlendWeight(tempMorph,morphPathForwardLR,forwardAmount);
    }

    public void setBlendWeight(morphTarget thisMorph, int[] path, float weightFactor)
    {
        if(path.Length >2)
        {
            foreach(int shape in path)
            {
                if(shape!=thisMorph.from && shape!=thisMorph.to) morphRenderer.SetBlendShapeWeight(shape,0f);
            }
        };


        morphRenderer.SetBlendShapeWeight(thisMorph.from,(1-thisMorph.factor)*100*weightFactor);
        morphRenderer.SetBlendShapeWeight(thisMorph.to,thisMorph.factor*100*weightFactor);

    }
}
