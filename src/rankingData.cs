/*
 * Serializable holder for one ranking snapshot: current and overall rank, leg number, distance
 * travelled and the distance and time gaps to the leader, set by the constructor in argument
 * order.
 */
using UnityEngine;

[System.Serializable]
public class rankingData
{
	public int currentRank;
	public int overallRank;
	public int legNum;
	public float distTravelled;
	public float distToLeader;
	public float timeToLeader;

	public rankingData (int newCurrentRank, int newOverallRank, int newLegNum, float newDistTravelled, float newDistToLeader, float newTimeToLeader)
	{
		this.currentRank = newCurrentRank;
		this.overallRank = newOverallRank;
		this.legNum = newLegNum;
		this.distTravelled = newDistTravelled;
		this.distToLeader = newDistToLeader;
		this.timeToLeader  = newTimeToLeader;
	}
}
