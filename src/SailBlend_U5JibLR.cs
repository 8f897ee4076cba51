/*
 * Single-shape jib that sends its weight through setZeroBlends and reads this object's own
 * heading. That heading goes through a held angle that updates only when it moves more than
 * memoryAngle, and bFlipSides swaps which side counts as left. The hoist and side ramps both step
 * linearly at morphSpeed, scaled by the larger of frame time and race time.
 */
using UnityEngine;

public class SailBlend_U5JibLR : SailBlend_Base {

    public float upFactor;
    public Vector2 morphRange=new Vector2(0.47f,0.67f);
    protected float sailAngle;
    public bool bFlipSides = false;

    public float blendPosition;
    public bool bIsLeft=true;
    public float maxSailAngle=45;

    public float memoryAngle=15;
    float priorMemoryAngle;

    void Update () {

        // Hidden once upFactor is about 0, which happens after a full lowering.
        morphRenderer.enabled=!Mathf.Approximately(upFactor,0);

       

        if(!manualOveride && yachtRaceLink!=null)
        {

            locAngle=yachtRaceLink.getAngleToWind(transform.eulerAngles.y);

            if (Mathf.Abs(locAngle-priorMemoryAngle) > memoryAngle) priorMemoryAngle=locAngle;
            locAngle=priorMemoryAngle;

            // Above 180 counts as left here, unlike the plain U5 jib.
            bIsLeft=locAngle>180;

            if(bFlipSides) bIsLeft=!bIsLeft;
        }

        if(!manualOveride)
        {

            float deltaTime=Time.deltaTime;
            if (yachtRaceLink)
            {
                // The larger of frame and race delta keeps the ramps from running slower than the
                // race clock.
                deltaTime=Mathf.Max(Time.deltaTime,yachtRaceLink.RaceTimeLink.raceDeltaTime);
            }

            if(bSailUp) upFactor=Mathf.Clamp01(upFactor+morphSpeed*deltaTime);
                else upFactor=Mathf.Clamp01(upFactor-morphSpeed*deltaTime);


            if(bIsLeft) positionRatio=Mathf.Clamp01(positionRatio-morphSpeed*deltaTime);
                else positionRatio=Mathf.Clamp01(positionRatio+morphSpeed*deltaTime);
        }


        if (!Mathf.Approximately(upFactor,1))
            {
                // The left hoist runs 0 up to morphRange[0]; the right runs 100 down to
                // morphRange[1], 67 with the defaults.
                if(bIsLeft) setZeroBlends(upFactor*morphRange[0]*100) ;
                else setZeroBlends((1-upFactor*(1-morphRange[1]))*100) ;

            }
        else
            {
                // With the defaults, positionRatio 0 gives 47 and 1 gives 67, which meet the hoist
                // ends once it has settled on the current side.
                setZeroBlends(Mathf.Lerp(morphRange[0],morphRange[1],positionRatio)*100);
            }

    }

}
