/*
 * Hoists and lowers a spinnaker on one blend shape, with upFactor eased linearly at morphSpeed.
 * Start finds the YachtRace on the root so the ramp can use the race clock.
 */
using UnityEngine;

public class SailBlend_U5Spinaker : SailBlend_Base {

    public float upFactor;
    Transform baseJibTrans;
    
    // Use this for initialization
    void Start () {
        yachtRaceLink=transform.root.GetComponent<YachtRace>();
    }

    public override float GetSailPos() {
        return upFactor;
    }

    // Update is called once per frame
    void Update () {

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
        }

        // At upFactor 0 nothing is written, leaving the last weight on the hidden mesh.
        if(upFactor>0)
        {

        // Hoisting goes from 100 down to 50 as upFactor rises, and lowering goes from 50 down to
        // 0; both read 50 at upFactor 1, so switching there doesn't jump.
        if(bSailUp) morphRenderer.SetBlendShapeWeight(0, (1-(upFactor)*0.5f)*100);
            else morphRenderer.SetBlendShapeWeight(0, (upFactor)*50);
        }
    }
}
