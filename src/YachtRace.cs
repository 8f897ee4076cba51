using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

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
	public Dictionary<int, int> AudioChannels = new Dictionary<int, int>(); // channel -> boat
	internal AdvLineStates advLineStates = new AdvLineStates();
	private int legs;

	// the clock sits on this object; it may be added after this component
	private TimeController clock { get { if (!RaceTimeLink) RaceTimeLink = GetComponent<TimeController>(); return RaceTimeLink; } }

	public string ElapsedTimeStr
	{
		get
		{
			float e = clock.getRaceElapsedTime();
			return (e < 0 ? "-" : "") + TimeSpan.FromSeconds((int)Mathf.Abs(e)).ToString(@"h\:mm\:ss");
		}
	}

	public int numLegs()
	{
		return legs;
	}

	public bool hasBoats()
	{
		return Yachts.Count > 0;
	}

	public bool allBoatsSameLeg()
	{
		return Yachts.All(y => y.contr.getCurrentLeg() == Yachts[0].contr.getCurrentLeg());
	}

	// 180 when the yaw points into the wind, below 180 when turned to the left of it
	public float getAngleToWind(float yaw)
	{
		WindData wind = null;
		if (WindMgr)
			foreach (WindData w in WindMgr.Winds)
				if (wind == null || w.chron <= clock.raceTime)
					wind = w;
		return Mathf.Repeat(yaw - (wind == null ? 0f : wind.theta) + 180f, 360f);
	}

	public YachtWrapper[] SortSpeedTrialOrder()
	{
		return Yachts.OrderBy(y => y.contr.currentLegDistToMark).ToArray();
	}

	public YachtWrapper[] sortMarkRoundingOrder()
	{
		return Yachts.OrderByDescending(y => y.contr.getCurrentLeg()).ThenBy(y => y.contr.getMarkTime(y.contr.getCurrentLeg() - 1)).ToArray();
	}

	// boats without ranking data go last
	public YachtWrapper[] SortRankingDataOrder()
	{
		return Yachts.OrderBy(y => y.contr.posCurves.RankingData.Count > 0 ? y.contr.posCurves.getDataRanking(clock.raceTime) : int.MaxValue).ToArray();
	}

	public void registerFreeLabel(GameObject target, GameObject labelPrefab, UI_freeLabelBase arrowController)
	{
		FreeLabels.Add(new FreeLabelWrapper { target = target, labelPrefab = labelPrefab, arrowController = arrowController });
	}

	// After the yachts have moved: the leader's leg, and Yachts in race order (finished boats by
	// finish time, the others by leg and distance to their next mark).
	private void LateUpdate()
	{
		currentLeg = Yachts.Count == 0 ? 0 : Yachts.Max(y => y.contr.getCurrentLeg());
		List<YachtWrapper> order = Yachts.OrderByDescending(y => y.contr.getCurrentLeg())
			.ThenBy(y => y.contr.getCurrentLeg() > legs ? y.contr.getMarkTime(legs) : y.contr.currentLegDistToMark).ToList();
		Yachts.Clear();
		Yachts.AddRange(order);
	}

	public void UpdateRaceInformation(long startTime, float angle, int legs, byte status)
	{
		clock.SetRaceStartTime(new DateTime(1970, 1, 1).AddSeconds(startTime));
		courseAngle = angle;
		this.legs = legs;
		raceStatus = status;
		InfoTitles[1] = "Race " + ID;
		InfoTitles[2] = clock.raceStartDateAndTime.ToString("MMMM d, HH:mm");
	}

	private YachtController getYacht(int key, bool make)
	{
		foreach (YachtWrapper w in Yachts)
			if (w.contr.ID == key)
				return w.contr;
		if (!make)
			return null;
		int team = (key >> 6) & 511;
		int entry = texContr.packetProcessorType > PacketProcessorType.TORRONIX ? texContr.getBoatEntryByBowNumber(team) : Mathf.Clamp(team - 1, 0, texContr.yachtEntries.Length - 1);
		GameObject go = (GameObject)Instantiate(texContr.getYachtPrefab(entry));
		go.transform.parent = transform;
		go.SetActive(true);
		YachtController yc = go.GetComponent<YachtController>();
		yc.ID = key;
		Yachts.Add(new YachtWrapper { contr = yc });
		texContr.GeneratePacketProcessor.SetupYacht(yc, key);
		return yc;
	}

	/// <summary>
	/// The samples keep the slots as passed. The curves and the boat take their values by decoder
	/// family: MiroVia V2 slots are (z, heading, heel, pitch, .., speed, distToLeader), V1 (speed in
	/// m/s, shown in knots, heading, heel, pitch) at height 0, Torronix
	/// (height, speed, heading, heel, .., nearest angle, nearest distance), U4/U5 (heel, speed,
	/// heading, pitch, .., fc, fly percentage).
	/// </summary>
	public void AddBoatData(byte packetID, int key, float t, float x, float y, float z, float theta, float heel, float pitch, byte sails, byte status, bool processForward, bool invalid, float speed, float distToLeader, float twa)
	{
		bool gps = texContr.packetProcessorType >= PacketProcessorType.TORRONIX, bow = texContr.packetProcessorType > PacketProcessorType.TORRONIX;
		bool v1 = texContr.packetProcessorType == PacketProcessorType.MIROVIA || texContr.packetProcessorType == PacketProcessorType.STAR1;
		PosRotTime p = new PosRotTime { chron = t, positionX = x, positionY = y, positionZ = z, theta = theta, heelAng = heel, pitch = pitch, speed = speed, distToLeader = distToLeader, sails = sails, status = status, dataPnt = !invalid };
		getYacht(key, true).addSample(p, bow || v1 ? 0f : z, gps ? heel : theta, bow ? z : gps ? pitch : heel, gps && !bow ? 0f : pitch, gps ? theta : v1 ? z * 3600f / 1852f : speed, bow ? distToLeader : 0f);
		if (invalid)
			return;
		// the first sample sets the start of the data, later ones widen it
		if (clock.maxTime == 0f)
			clock.minTime = t;
		clock.setMinTime(t);
		clock.setMaxTime(t);
	}

	public void AddBuoyData(int id, int state, byte model, float x, float y, float t, float theta)
	{
		AddBuoyData(id, state, model, x, y, t, theta, 0, 0);
	}

	public void AddBuoyData(int id, int state, byte model, float x, float y, float t, float theta, int firstLegVisible, int lastLegVisible)
	{
		BuoyController bc = null;
		foreach (BuoyWrapper b in Buoys)
			if (b.contr.ID == id)
				bc = b.contr;
		if (!bc)
		{
			GameObject go = (GameObject)Instantiate(texContr.buoyPrefab);
			go.transform.parent = transform;
			go.SetActive(true);
			bc = go.GetComponent<BuoyController>();
			bc.ID = bc.key = id;
			// a gate's two buoys are keyed 100 apart
			foreach (BuoyWrapper b in Buoys)
			{
				if (b.contr.key == id - 100 || b.contr.key == id + 100)
				{
					bc.SisterBuoy = b.contr.gameObject;
					if (!b.contr.SisterBuoy)
						b.contr.SisterBuoy = go;
				}
			}
			Buoys.Add(new BuoyWrapper { contr = bc });
		}
		bc.model = model;
		bc.firstLegVisible = firstLegVisible;
		bc.lastLegVisible = lastLegVisible;
		bc.Positions.Add(new BuoyPosRotTime { chron = t, positionX = x, positionY = y, theta = theta, state = state });
	}

	public void AddMarkRoundTime(int key, int mark, float t)
	{
		YachtController yc = getYacht(key, false);
		if (!yc)
			return;
		yc.setMarkTime(mark, t);
		clock.setMark(mark, t);
	}

	public void AddWindData(float speed, float theta, int t, float uwLLAngle, float dwLLAngle)
	{
		if (!WindMgr)
			WindMgr = gameObject.AddComponent<WindManager>();
		WindMgr.Winds.Add(new WindData { chron = t, speed = speed, theta = theta, uwLLAngle = uwLLAngle, dwLLAngle = dwLLAngle });
	}

	public void AddWindPointData(int station, int lane, float t, float x, float y, float speed, float dir)
	{
		if (!WindMgr)
			WindMgr = gameObject.AddComponent<WindManager>();
		WindMgr.Points.Add(new WindPoint { station = station, lane = lane, chron = t, positionX = x, positionY = y, speed = speed, theta = dir });
	}

	public void AddPenaltyData(int key, float timePen, int type, int number)
	{
		AddPenaltyData(key, timePen, type, number, 0f, 0f);
	}

	public void AddPenaltyData(int key, float timePen, int type, int number, float distance, float angle)
	{
		YachtController yc = getYacht(key, false);
		if (yc)
			yc.penalties.PenList.Add(new Penalty { timePen = timePen, type = type, number = number, distance = distance, angle = angle });
	}

	public void AddAdvantageLineState(AdvLineState state)
	{
		advLineStates.addState(state);
	}

	// One channel record and button per channel: the team name and colour of the race's boat of
	// that team, else the commentary. The button follows a change of boat.
	public void AddAudioStream(int boat, int channel, bool update)
	{
		AudioChannels[channel] = boat;
		StateController engine = StateController.Instance;
		if (!engine)
			return; // a race fed without the engine has no channel buttons
		YachtWrapper yacht = Yachts.Find(y => y.contr.team == boat);
		List<mediaChannel> channels = engine.mediaChannels;
		mediaChannel media = channels.Find(m => m.channel == channel);
		if (media == null)
			channels.Add(media = new mediaChannel { channel = channel });
		else if (media.boat == boat && media.bCommentary == (yacht == null) && !update)
			return;
		media.boat = boat;
		media.bCommentary = yacht == null;
		string name = yacht == null ? string.Empty : yacht.contr.teamName;
		Color colour = yacht == null ? Color.white : yacht.contr.colour;
		UI_audioControlMaster control = engine.audioControl;
		if (media.attachedButton)
			control.updateButton(media, channel, name, colour, media.bCommentary);
		else if (control)
			media.attachedButton = control.addButton(channel, name, colour, media.bCommentary);
	}

	public void AddBoatRankingData(int bowNumber, float t, int currentRank, int overallRank, int leg, float distTravelled, float distToLeader, float timeToLeader)
	{
		foreach (YachtWrapper y in Yachts)
			if (y.contr.team == bowNumber)
				y.contr.posCurves.AddBoatRankingData(bowNumber, t, currentRank, overallRank, leg, distTravelled, distToLeader, timeToLeader);
	}

	public void UpdateCourseBoundary(float t, Vector3[] points)
	{
		if (!Boundary)
			Boundary = gameObject.AddComponent<CourseBoundary>();
		Boundary.history.Add(new BoundaryDefinition { Time = t, Points = points });
	}
}
