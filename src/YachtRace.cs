using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One race, at the root of its hierarchy: the yachts, marks, wind and boundary that the packet
/// processors feed, and the clock in RaceTimeLink.
/// </summary>
public class YachtRace : MonoBehaviour
{
	public int ID;
	public bool bIsLiveRace;
	public TextureController texContr;
	public TimeController RaceTimeLink;
	public List<YachtWrapper> Yachts = new List<YachtWrapper>();
	public List<BuoyWrapper> Buoys = new List<BuoyWrapper>();
	public List<FreeLabelWrapper> FreeLabels = new List<FreeLabelWrapper>();
	public WindManager WindMgr;
	public CourseBoundary Boundary;
	public float courseAngle;
	public int raceStatus;
	public int currentLeg;
	public string[] InfoTitles = { string.Empty, string.Empty, string.Empty };
	public bool speedTrials;
	public bool SpeedTrialClockVisible;

	public string ElapsedTimeStr { get { return string.Empty; } }

	public int numLegs()
	{
		return 0;
	}

	public bool hasBoats()
	{
		return false;
	}

	public bool allBoatsSameLeg()
	{
		return false;
	}

	public float getAngleToWind(float yaw)
	{
		return 0.0f;
	}

	public YachtWrapper[] SortSpeedTrialOrder()
	{
		return Yachts.ToArray();
	}

	public YachtWrapper[] sortMarkRoundingOrder()
	{
		return Yachts.ToArray();
	}

	public YachtWrapper[] SortRankingDataOrder()
	{
		return Yachts.ToArray();
	}

	public void registerFreeLabel(GameObject target, GameObject labelPrefab, UI_freeLabelBase arrowController)
	{
	}

	public void UpdateRaceInformation(long startTime, float angle, int legs, byte status)
	{
	}

	public void AddBoatData(byte packetID, int key, float t, float x, float y, float z, float theta, float heel, float pitch, byte sails, byte status, bool processForward, bool invalid, float speed, float distToLeader, float twa)
	{
	}

	public void AddBuoyData(int id, int state, byte model, float x, float y, float t, float theta)
	{
	}

	public void AddBuoyData(int id, int state, byte model, float x, float y, float t, float theta, int firstLegVisible, int lastLegVisible)
	{
	}

	public void AddMarkRoundTime(int key, int mark, float t)
	{
	}

	public void AddWindData(float speed, float theta, int t, float uwLLAngle, float dwLLAngle)
	{
	}

	public void AddWindPointData(int station, int lane, float t, float x, float y, float speed, float dir)
	{
	}

	public void AddPenaltyData(int key, float timePen, int type, int number)
	{
	}

	public void AddPenaltyData(int key, float timePen, int type, int number, float distance, float angle)
	{
	}

	public void AddAdvantageLineState(AdvLineState state)
	{
	}

	public void AddAudioStream(int boat, int channel, bool update)
	{
	}

	public void AddBoatRankingData(int bowNumber, float t, int currentRank, int overallRank, int leg, float distTravelled, float distToLeader, float timeToLeader)
	{
	}

	public void UpdateCourseBoundary(float t, Vector3[] points)
	{
	}
}
