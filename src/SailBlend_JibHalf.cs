/*
 * Drives a jib split into a left and a right mesh, each with one blend shape. While hoisting or
 * lowering, upFactor runs 0..fullUp and is used directly as the weight on the side chosen by
 * bIsLeft. Only at either end of that range does the code re-read the wind, pick a side and ease
 * positionRatio. Start caches the grandparent whose heading is passed to getAngleToWind. setSailUp
 * and setSailDown only set bSailUp and show the renderers, and Update does all the easing.
 */
using UnityEngine;

public class SailBlend_JibHalf : SailBlend_Base {

    public SkinnedMeshRenderer morphRenderer_Right;
    public float upFactor;

    protected float sailAngle;
    protected Transform baseTransformLink;
    Transform baseJibTrans;
    
    public float fullUp=95;
    public bool bIsLeft=true;
    public float maxSailAngle=45;
    
    // Use this for initialization
    void Start () {
        yachtRaceLink=transform.root.GetComponent<YachtRace>();
        baseJibTrans=transform.parent;
        try{
            baseTransformLink=transform.parent.parent;}
        catch(System.Exception) {Debug.Log("No parent.parent");};
    }
    
    public virtual void setYachtTexture (Texture2D tex)
    {
        // Both halves get the texture, since Update may show either one.
        morphRenderer.GetComponent<Renderer>().material.mainTexture=tex;
        morphRenderer_Right.GetComponent<Renderer>().material.mainTexture=tex;
    }

    public override float GetSailPos() {
        return upFactor;
    }

    public override void setSailUp() {
        bSailUp=true;
        morphRenderer.enabled = true;
        morphRenderer_Right.enabled = true;
    }

    public override void setSailDown() {
        bSailUp=false;
    }

    void setRotate()
    {
        float curAngle=baseJibTrans.localEulerAngles.y;
        float deltaTime=Time.deltaTime;

        if(yachtRaceLink)
            {
                deltaTime=Mathf.Max(Time.deltaTime,yachtRaceLink.RaceTimeLink.raceDeltaTime);
            }
            

        
        if(curAngle>180) curAngle-=360;
        
        if (curAngle<sailAngle) baseJibTrans.Rotate(Vector3.up,Mathf.Clamp(20*deltaTime,0,sailAngle-curAngle));
        else baseJibTrans.Rotate(Vector3.up,Mathf.Clamp(-20*deltaTime,sailAngle-curAngle,0));
    }

    // Update is called once per frame
    void Update () {

        float deltaTime=Time.deltaTime;

        if(yachtRaceLink)
            {
                deltaTime=Mathf.Max(Time.deltaTime,yachtRaceLink.RaceTimeLink.raceDeltaTime);
            }

        // Overwritten below whenever a race is linked; it only takes effect under manual override
        // or with no YachtRace.
        morphRenderer.enabled=!Mathf.Approximately(upFactor,0);
        
        if(!manualOveride && yachtRaceLink!=null)
        {
            
            morphRenderer.enabled=bIsLeft;
            morphRenderer_Right.enabled=!bIsLeft;
            
            // Unlike the 0..1 factors of the other sails, upFactor here is itself a blend weight
            // and tops out at fullUp, 95 by default.
            if(bSailUp) upFactor=Mathf.Clamp(upFactor+morphSpeed*deltaTime,0,fullUp);
            else upFactor=Mathf.Clamp(upFactor-morphSpeed*deltaTime,0,fullUp);
                
            
            // Mid-hoist the visible half takes upFactor as its weight and the other half is reset
            // to 0.
            if(upFactor<fullUp)
            {
                if (bIsLeft)
                {
                    morphRenderer.SetBlendShapeWeight(0, upFactor);
                    morphRenderer_Right.SetBlendShapeWeight(0, 0);
                }
                else
                {
                    morphRenderer.SetBlendShapeWeight(0, 0);
                    morphRenderer_Right.SetBlendShapeWeight(0, upFactor);
                }
            }
            
            
            // The side is re-read only when fully lowered (below 0.01) or fully up (within 0.01 of
            // fullUp), so the sail never swaps halves mid-hoist.
            if (upFactor<0.01f || upFactor>fullUp-0.01f)
            {
                locAngle=yachtRaceLink.getAngleToWind(baseTransformLink.eulerAngles.y);
                bIsLeft=locAngle>180;
                // positionRatio moves at a fixed 0.5 per second of frame time, not morphSpeed or
                // race time, and falls when the wind is on the right; crossing from 0 to 1 takes
                // two seconds.
                if(!bIsLeft) positionRatio=Mathf.Clamp01(positionRatio-Time.deltaTime*0.5f);
                else positionRatio=Mathf.Clamp01(positionRatio+Time.deltaTime*0.5f);
                
                
                // Below 0.5 the right half runs from fullUp at 0 to 100 at 0.5; above it the left
                // half runs from 100 back to fullUp at 1, so the two meet at weight 100. A lowered
                // sail is hidden instead.
                if(upFactor<0.01f)
                {
                    morphRenderer.enabled=false;
                    morphRenderer_Right.enabled=false;
                }
                else if(positionRatio<=0.5f)
                {
                    // With the default fullUp, positionRatio 0.25 gives Lerp(95, 100, 0.5) = 97.5.
                    morphRenderer_Right.SetBlendShapeWeight(0, Mathf.Lerp(fullUp, 100, positionRatio/0.5f));
                    morphRenderer.enabled=false;
                    
                    morphRenderer_Right.enabled=true;
                }
                else
                {
                    morphRenderer.enabled=true;
                    morphRenderer_Right.enabled=false;
                    
                    morphRenderer.SetBlendShapeWeight(0, Mathf.Lerp(100, fullUp, (positionRatio-0.5f)/0.5f));
                }
                // Same mapping as the single jib, but sailAngle is only refreshed here at the ends
                // of a hoist.
                sailAngle=Mathf.Clamp(-maxSailAngle * (locAngle-180) / 180 , -maxSailAngle, maxSailAngle);
                
            }
            
        }
    }
}
