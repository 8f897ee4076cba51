/*
 * Records one boat's track as time-keyed AnimationCurves plus per-sample lists, and answers
 * time-based queries about it. addCurves is the one entry point for track samples. It keys every
 * curve at the sample's time, appends to the sail and foiling lists, and re-smooths a key three
 * positions behind. indexCurve and timeIndex map time to sample index and back, which lets
 * getRotation, getFlying and getSailID reach per-sample data from a continuous time. Ranking data
 * travels a separate path, with rankingLookup mapping a time to a position in RankingData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class PRTCurves {
    //x curve
    public AnimationCurve positionX = new AnimationCurve();
    //y curve
    public AnimationCurve positionY = new AnimationCurve();
    //z curve
    public AnimationCurve positionZ = new AnimationCurve();
    //when index is this value, get time
    public AnimationCurve indexCurve = new AnimationCurve();
    //at this time, get index
    public AnimationCurve timeIndex = new AnimationCurve();
    //heel in degrees
    public AnimationCurve heelAng = new AnimationCurve();
    //pitch in degrees
    public AnimationCurve pitchAng = new AnimationCurve();
    //rotation of the yacht in degrees (time, curveValue)
    public AnimationCurve rotation = new AnimationCurve();
    //sailing mode of the boat - whether it's flying or in displacement mode.
    public AnimationCurve foilPercentage = new AnimationCurve();
    /// <summary>
    /// Holds one sail ID per addCurves call, read back by list position through getSailID.
    /// </summary>
    public List<byte> sails = new List<byte>();

    /// <summary>
    /// Set from the sign of the foil value in addCurves. getFlying reads it by the rounded sample
    /// index, so list positions line up with index values only when samples arrive with indices 0,
    /// 1, 2 and so on.
    /// </summary>
    public List<bool> isFoiling = new List<bool>();

    /// <summary>
    /// Starts at float.MaxValue so the first sample's time always replaces it; getEarliestTime
    /// returns MaxValue until a sample arrives.
    /// </summary>
    private float earliestTimePoint = float.MaxValue;

    public List<rankingData> RankingData = new List<rankingData>();
    /// <summary>
    /// Keys are times and values are positions in RankingData, so the first ranking sample gets
    /// value 0.
    /// </summary>
    public AnimationCurve rankingLookup = new AnimationCurve();

    /// <summary>
    /// Largest sample index passed to addCurves, 0 until then; bDataValid and bShouldTimeOut both
    /// read it.
    /// </summary>
    private float highestIndex;
    /// <summary>
    /// Scratch points reused by getCurveSpeed on each call.
    /// </summary>
    private Vector2 pointTime;
    private Vector2 pointPrior;

    public PRTCurves() { }

    public float getEarliestTime() {
        return earliestTimePoint;
    }

    public bool bDataValid() {
        // Is there any data?
        if (highestIndex > 3) {
            return true; // Data!
        }
        return false; // No data.
    }
    public bool bShouldTimeOut(float threshold, float currentTime) {
        // Looks up the time of the highest-index sample. Example: that sample at 100, threshold 10
        // and current time 115 gives 100 < 105, so the track has timed out.
        if (timeIndex.Evaluate((int)highestIndex) < currentTime - threshold) {
            return true;
        }
        return false;
    }
    #region Adding Ranking Data.

    public void AddBoatRankingData(int BID, float time, int currentRank, int overallRank, int legNum, 
        float distTravelled, float distToLeader, float timeToLeader) {
        rankingData RD = new rankingData(currentRank, overallRank, legNum, distTravelled, distToLeader, timeToLeader);
        
        // The key value is the count before the Add below, which is the new entry's position.
        rankingLookup.AddKey(time, RankingData.Count);
        RankingData.Add(RD);
    }

    #endregion

    #region Adding Boat Data.

    public void addCurves(float time, float index, float posX, float posY, float posZ, float rot, float heel, float pitch, byte sailID, float foilPercentageValue) {

        // Extremes are tracked first so bDataValid, bShouldTimeOut and getEarliestTime see this
        // sample.
        highestIndex = Mathf.Max(index, highestIndex);
        earliestTimePoint = Mathf.Min(earliestTimePoint, time);
        positionX.AddKey(time, posX);
        positionY.AddKey(time, posY);
        positionZ.AddKey(time, posZ);
        rotation.AddKey(time, rot);
        indexCurve.AddKey(time, index);
        // The inverse mapping is keyed by index, and getRotation and lastTime use it to find the
        // time of a given sample.
        timeIndex.AddKey(index, time);
        heelAng.AddKey(time, heel);
        pitchAng.AddKey(time, pitch);

        float FP = foilPercentageValue;

        // A positive value marks the sample as foiling, while the curve below keeps only the
        // magnitude, so -0.6 stores false and 0.6.
        isFoiling.Add(FP > 0 ? true : false);

        foilPercentage.AddKey(time, Mathf.Abs(FP));
        sails.Add(sailID);

        // Smooths the key three places behind the given index, treating the index as a key
        // position; for example, index 10 on a 12-key curve smooths key 7. Indices up to 3, or at
        // or beyond the key count, skip smoothing.
        if (index > 3 && index < positionX.length) {
            positionX.SmoothTangents((int)index - 3, 0);
            positionY.SmoothTangents((int)index - 3, 0);
            positionZ.SmoothTangents((int)index - 3, 0);
            rotation.SmoothTangents((int)index - 3, 0);
            heelAng.SmoothTangents((int)index - 3, 0);
            pitchAng.SmoothTangents((int)index - 3, 0);
        }
    }

    #endregion			

    #region Get Functions

    public float lastTime() {
        // timeIndex is ordered by index, so its last key holds the time of the highest sample
        // index; with fewer than two keys the result is 0.
        if (timeIndex.length > 1)
            return timeIndex[timeIndex.length - 1].value;
        else
            return 0;
    }

    public byte getSailID(int index) {
        // Clamps into the list, so -1 reads the first sail and 99 on a 5-entry list reads the
        // fifth; it needs at least one sample.
        if (index > sails.Count - 1)
            index = sails.Count - 1;

        if (index < 0)
            index = 0;

        return sails[index];
    }

    public int getDataRanking(float time) {
        // Floors the looked-up position, so a time between two ranking keys reads the earlier
        // entry; it needs at least one ranking entry.
        int discreteTimeIndex = Mathf.FloorToInt(rankingLookup.Evaluate(time));
        return RankingData[discreteTimeIndex].currentRank;
    }

    public float getDataDTL(float time) {
        int discreteTimeIndex = Mathf.FloorToInt(rankingLookup.Evaluate(time));
        return RankingData[discreteTimeIndex].distToLeader;
    }

    public float getRotation(float time) {
        // Brackets the time by the sample at or before it and the next one, then interpolates only
        // between those two samples' rotations.
        int indexVal = Mathf.FloorToInt(indexCurve.Evaluate(time));
        float refA = timeIndex.Evaluate(indexVal);
        float refB = timeIndex.Evaluate(indexVal + 1);
        // When the next sample's time is not later, as past the last sample, t is 1 and the later
        // value is returned.
        float t = refB > refA ? (time - refA) / (refB - refA) : 1f;

        // LerpAngle takes the shorter way round, so 350 to 10 at t 0.5 gives 360 rather than 180.
        return Mathf.LerpAngle(rotation.Evaluate(refA), rotation.Evaluate(refB), t);
    }

    public float getHeelAngle(float time) {
        return heelAng.Evaluate(time);
    }

    public float getPitchAngle(float time) {
        return pitchAng.Evaluate(time);
    }

    public Vector3 getPosition(float time) {
        // Swaps axes: the Z curve becomes world Y (height) and the Y curve becomes world Z.
        return new Vector3(positionX.Evaluate(time), positionZ.Evaluate(time), positionY.Evaluate(time));
    }

    public Vector3 getFlatPosition(float time) {
        return new Vector3(positionX.Evaluate(time), 0, positionY.Evaluate(time));
    }

    public int getIndex(float atTime) {
        return Mathf.RoundToInt(indexCurve.Evaluate(atTime));
    }

    public float getAdditionalHeight(float time) {
        return positionZ.Evaluate(time);
    }

    public float getCurveSpeed(float time) {
        // Measures horizontal distance covered over the preceding one time unit; for example,
        // (0,0) then (3,4) gives 5.
        float deltaTime = 1.0f;

        pointTime.x = positionX.Evaluate(time);
        pointTime.y = positionY.Evaluate(time);
        pointPrior.x = positionX.Evaluate(time - deltaTime);
        pointPrior.y = positionY.Evaluate(time - deltaTime);

        return (pointTime - pointPrior).magnitude;
    }

    public bool getFlying(float time) {
        // With no samples the boat counts as not flying; otherwise the rounded index is clamped
        // into the list.
        if (isFoiling.Count == 0) {
            return false;
        }
        return isFoiling[Mathf.Clamp(getIndex(time), 0, isFoiling.Count - 1)];
    }

    public float getFlyPercentage(float time) {
        return foilPercentage.Evaluate(time);
    }
    #endregion
}
