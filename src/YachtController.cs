using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One boat: identity and look from the packet processor, its samples, mark roundings and penalties.
/// Each frame it stands where its curves put it at its race's time.
/// </summary>
public class YachtController : MonoBehaviour
{
	public int ID;
	public int team;
	public int boatNum;
	public string teamName;
	public string teamLabel;
	public string legendHover;
	public string Flag;
	public Texture2D flagIcon;
	public Color colour;
	public List<customBoatData> customData;

	public List<PosRotTime> Positions = new List<PosRotTime>();
	public PRTCurves posCurves = new PRTCurves();
	public Penalties penalties = new Penalties();
	public int PenaltyCount;
	public int boatStatus;
	public float distTravelled;
	public float currentLegDistToMark;
	public float currentLegDistToPrevMark;
	public bool HasSpeedTrialTime;

	public Transform mastTip;
	public GameObject viewTarget;
	public bool labelSelected;
	public float LabelFade;
	public float HoverLabelFade;
	public NGUI_LegendValues ourLegendEntry;
	public UI_LegendValues ourUILegendEntry;
	public float wakeStep = 0.25f; // seconds of track between two wake centre points

	private YachtRace race;
	private reciever_Sail[] sails;
	private Wake[] wakes;
	private WakePhysical[] physicalWakes;
	private List<PosRotTime> track = new List<PosRotTime>(); // the samples in the curves, by curve index
	private AnimationCurve speeds = new AnimationCurve();
	private float[] markTimes = new float[0];
	private float currentTime;
	private float boatSpeed;
	private bool placed;

	private void Awake()
	{
		race = GetComponentInParent<YachtRace>();
		sails = GetComponentsInChildren<reciever_Sail>(true);
		wakes = GetComponentsInChildren<Wake>();
		physicalWakes = GetComponentsInChildren<WakePhysical>();
		foreach (TrailMesh trail in GetComponentsInChildren<TrailMesh>(true))
			trail.ourYachtController = this;
		foreach (TrailMeshLine trail in GetComponentsInChildren<TrailMeshLine>(true))
			trail.ourYachtController = this;
	}

	private void Start()
	{
		foreach (Wake w in wakes)
			w.rend.enabled = w.showWakes;
		foreach (WakePhysical w in physicalWakes)
			w.StartWake();
	}

	private void Update()
	{
		// the heading is interpolated between two samples
		if (track.Count < 2)
			return;
		float t = race.RaceTimeLink.raceTime;
		Vector3 pos = posCurves.getPosition(t);
		// back in time the boat sails its track backwards
		if (placed)
			distTravelled += (t < currentTime ? -1f : 1f) * new Vector2(pos.x - transform.position.x, pos.z - transform.position.z).magnitude;
		placed = true;
		currentTime = t;
		transform.position = pos;
		transform.rotation = Quaternion.Euler(posCurves.getPitchAngle(t), posCurves.getRotation(t), posCurves.getHeelAngle(t));

		int i = Mathf.Clamp(posCurves.getIndex(t), 0, track.Count - 1);
		boatSpeed = speeds.Evaluate(t);
		boatStatus = track[i].status;
		PenaltyCount = penalties.PenList.FindAll(p => p.timePen <= t).Count;
		int leg = getCurrentLeg();
		currentLegDistToMark = markDistance(leg, pos);
		currentLegDistToPrevMark = markDistance(leg - 1, pos);
		HasSpeedTrialTime = getMarkTime(race.currentLeg - 1) < 100000.0f;

		foreach (reciever_Sail s in sails)
			s.Sail(posCurves.getSailID(i));
		foreach (Wake w in wakes)
			setWakePoints(w.centralVerts, w.transform, t);
		foreach (WakePhysical w in physicalWakes)
			setWakePoints(w.centralVerts, w.transform, t);
	}

	// the track at water level behind the boat, in the wake's own space; point 0 is the boat
	private void setWakePoints(Vector3[] points, Transform wake, float t)
	{
		for (int i = 0; i < points.Length; i++)
			points[i] = wake.InverseTransformPoint(posCurves.getFlatPosition(t - i * wakeStep));
	}

	// flat distance to the mark that ends the given leg (the middle of a gate); 0 without one
	private float markDistance(int leg, Vector3 pos)
	{
		Vector3 sum = Vector3.zero;
		int n = 0;
		foreach (BuoyWrapper b in race.Buoys)
		{
			if (b.contr.key % 100 == leg)
			{
				BuoyPosRotTime p = b.contr.sampleAt(currentTime);
				sum += new Vector3(p.positionX, 0f, p.positionY);
				n++;
			}
		}
		return n == 0 ? 0f : (sum / n - new Vector3(pos.x, 0f, pos.z)).magnitude;
	}

	/// <summary>
	/// Keeps the sample; valid ones also go into the curves with the values their decoder family
	/// gives for height, heading, heel, pitch, speed and foiling.
	/// </summary>
	public void addSample(PosRotTime p, float z, float heading, float heel, float pitch, float speed, float foil)
	{
		Positions.Add(p);
		if (!p.dataPnt)
			return;
		posCurves.addCurves(p.chron, track.Count, p.positionX, p.positionY, z, heading, heel, pitch, p.sails, foil);
		speeds.AddKey(p.chron, speed);
		track.Add(p);
	}

	public void setMarkTime(int mark, float t)
	{
		if (mark >= markTimes.Length)
		{
			int old = markTimes.Length;
			System.Array.Resize(ref markTimes, mark + 1);
			for (int j = old; j < mark; j++)
				markTimes[j] = 100000.0f;
		}
		markTimes[mark] = t;
	}

	public void setBoatNum(int num)
	{
		boatNum = num;
	}

	public float[] getMarkTimes()
	{
		return markTimes;
	}

	// 100000 when the mark is not rounded (or out of range)
	public float getMarkTime(int i)
	{
		return i >= 0 && i < markTimes.Length ? markTimes[i] : 100000.0f;
	}

	// 0 before the start, the mark rounded last + 1 after it
	public int getCurrentLeg()
	{
		int leg = 0;
		for (int i = 0; i < markTimes.Length; i++)
			if (markTimes[i] <= currentTime)
				leg = i + 1;
		return leg;
	}

	public float getCurrentTime()
	{
		return currentTime;
	}

	public float getRaceTime()
	{
		return race.RaceTimeLink.raceTime;
	}

	public float GetBoatSpeed(SpeedUnit unit)
	{
		return boatSpeed;
	}

	public float getBoatSpd()
	{
		return boatSpeed;
	}

	public bool LabelOn()
	{
		return labelSelected;
	}
}
