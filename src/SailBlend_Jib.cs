/*
 * Drives a hoistable jib each frame. Start caches the parent and grandparent transforms, so it
 * must run before Update. Update reads the wind angle for the grandparent's heading and turns the
 * parent toward a target angle at a limited rate. It then eases upFactor (hoist) and positionRatio
 * (side) and feeds them to three morph paths through setMorph and setBlendWeight.
 */
using UnityEngine;

public class SailBlend_Jib : SailBlend_Base {

    public int[] morphPathLR;
    public int[] morphUp;
    public int[] morphDown;
    public float upFactor;

    protected float sailAngle;
    protected Transform baseTransformLink;
    Transform baseJibTrans;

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

    public override float GetSailPos() {
        return upFactor;
    }

    void setRotate()
    {
        float curAngle=baseJibTrans.localEulerAngles.y;
        float deltaTime=Time.deltaTime;

        if(yachtRaceLink)
        {
            // Takes the larger of frame time and race time, so the turn never runs slower than the
            // race clock.
            deltaTime=Mathf.Max(Time.deltaTime,yachtRaceLink.RaceTimeLink.raceDeltaTime);
        }
            
        // localEulerAngles.y comes back in 0..360; folding it to -180..180 lets it compare with
        // sailAngle, e.g. 350 becomes -10.
        if(curAngle>180) curAngle-=360;

        // Turns at most 20 degrees per second and is clamped so it never passes sailAngle; with
        // curAngle -10, sailAngle 5 and deltaTime 0.02 the step is 0.4 degrees.
        if (curAngle<sailAngle) baseJibTrans.Rotate(Vector3.up,Mathf.Clamp(20*deltaTime,0,sailAngle-curAngle));
            else baseJibTrans.Rotate(Vector3.up,Mathf.Clamp(-20*deltaTime,sailAngle-curAngle,0));
    }

    // Update is called once per frame
    void Update () {

        morphRenderer.enabled=!Mathf.Approximately(upFactor,0);

        if(!manualOveride && yachtRaceLink!=null)
        {

            locAngle=yachtRaceLink.getAngleToWind(baseTransformLink.eulerAngles.y);
            bIsLeft=locAngle>180;
            // Maps the wind angle 0..360 linearly onto +maxSailAngle..-maxSailAngle; with the
            // default 45, locAngle 270 gives -22.5 and 180 gives 0.
            sailAngle=Mathf.Clamp(-maxSailAngle * (locAngle-180) / 180 , -maxSailAngle, maxSailAngle);

            setRotate();
        }

        if (!manualOveride)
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

        // Stays 0 until upFactor reaches 0.9 and climbs to 1 at full hoist, e.g. 0.95 gives 0.5,
        // so the side path fades in as the up or down path fades out.
        float upSpawnFactor=Mathf.Clamp01((upFactor-0.9f)*10);
        float downShutFactor=1-upSpawnFactor;
        float sideFlatFactor=upSpawnFactor;
        
        setMorph(positionRatio,morphPathLR,tempMorph);
        setBlendWeight(tempMorph,morphPathLR, sideFlatFactor);

        setMorph(upFactor,morphUp,tempMorph);
        // Only one of the up and down paths carries weight at a time, chosen by bSailUp.
        setBlendWeight(tempMorph,morphUp, downShutFactor*(bSailUp?1:0));

        setMorph(1-upFactor,morphDown,tempMorph);
        setBlendWeight(tempMorph,morphDown, downShutFactor*(bSailUp?0:1));

    }


}
