/*
 * Bends a mainsail's single blend shape from the wind angle. positionRatio eases toward a target
 * set by the wind's offset from 180 and is held within factorLimit of 0.5. It is then mapped
 * through morphRange to a 0..100 weight, which is inverted when bReverse is set.
 */
using UnityEngine;

public class SailBlend_Mainsail : SailBlend_Base {

    float priorMemoryAngle;

    public Vector2 morphRange = Vector2.up;

    public bool bReverse = false;

    public float memoryAngle=15;

    public override float GetSailPos() {
        return 1;
    }


    void Update () {

        if(!manualOveride && yachtRaceLink!=null)
        {
            // When optionalRotationObject is set, its heading is used instead of this object's
            // own.
            if(optionalRotationObject!=null) locAngle=yachtRaceLink.getAngleToWind(optionalRotationObject.transform.eulerAngles.y);
                else
                locAngle=yachtRaceLink.getAngleToWind(transform.eulerAngles.y);
        }

        if(!manualOveride)
        {
            // The target is (locAngle-180)/posScale + 0.5 clamped to 0..1; with posScale 90,
            // locAngle 225 aims at 1 and 135 at 0. Each frame the Lerp closes
            // Time.deltaTime*morphSpeed of the gap.
            positionRatio=Mathf.Lerp (positionRatio, Mathf.Clamp01( (locAngle-180)/posScale + 0.5f) ,Time.deltaTime*morphSpeed);
            positionRatio=Mathf.Clamp(positionRatio,0.5f-factorLimit,0.5f+factorLimit);
        }


        if(bReverse) {
            morphRenderer.SetBlendShapeWeight(0,100-Mathf.Lerp(morphRange[0],morphRange[1],positionRatio)*100);
        }
        else
        morphRenderer.SetBlendShapeWeight(0,Mathf.Lerp(morphRange[0],morphRange[1],positionRatio)*100);
    }

    /// <summary>
    /// On a path longer than two, every other shape is zeroed; 100*weightFactor is then split
    /// between from and to by factor, so factor 0.25 with weightFactor 1 gives 75 and 25.
    /// </summary>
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
