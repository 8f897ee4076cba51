using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One course mark. key % 100 is the leg it ends; keys of 100 and up are the second buoy of a gate,
/// whose partner is SisterBuoy. Each frame it stands where its sample at the race's time puts it.
/// </summary>
public class BuoyController : MonoBehaviour
{
	public int ID;
	public int key;
	public int model;
	public int firstLegVisible;
	public int lastLegVisible;
	public int displayState;
	public float haloRadius;
	public bool bHasLaylines;
	public GameObject SisterBuoy;
	public UI_LabelBuoy ourLabel;
	public List<BuoyPosRotTime> Positions = new List<BuoyPosRotTime>();

	private YachtRace race;

	private void Awake()
	{
		race = GetComponentInParent<YachtRace>();
	}

	private void Update()
	{
		BuoyPosRotTime p = sampleAt(race.RaceTimeLink.raceTime);
		transform.position = new Vector3(p.positionX, 0f, p.positionY);
		if (p.theta >= 0f)
			transform.rotation = Quaternion.Euler(0f, p.theta, 0f);
		displayState = p.state;
		// bits 5-7 of the state
		haloRadius = (p.state >> 5) & 7;
	}

	// the last sample at or before t, else the first
	public BuoyPosRotTime sampleAt(float t)
	{
		BuoyPosRotTime cur = Positions[0];
		foreach (BuoyPosRotTime p in Positions)
			if (p.chron <= t)
				cur = p;
		return cur;
	}
}
