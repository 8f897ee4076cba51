using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The engine, on the object tagged "Engine": run mode and race loading, the active race and its
/// clock, overlay toggles, terrain and device settings.
/// </summary>
public class StateController : MonoBehaviour
{
	public static StateController Instance;
	public const int LIVE = 1;
	public const int POSTRACE = 2;
	public static string textureBankTag = "TextureBank";
	public static bool forceLVFleetRacing;

	public enum enDeviceType { WEB, TABLET, PHONE }
	public enum rpStateControllerState { LOADING, RUNNING }

	public StartupConfig configLink;
	public string dataPath;
	public TextureController textureBank;
	public int runMode;
	public string postRaceState = "NULL";
	public bool methodLoading;
	public float coroutineProgress;
	public bool newRaceAvaliable;
	public PostRaces postRaces = new PostRaces();
	public int activeRaceID = -1;

	public bool bLabelsOn, bTrailsOn, legSliderButtonOn, bWindOn, bAdvantageOn, bAdvantageDistOn, bBoatSpeedOn, bDistanceArrowOn, bLadderOn;

	public GameObject terrainLink;
	public ActivateDeactivate terrainActive;
	bool mTerrainOn;
	// The terrain setting: the next load reads it, and a loaded terrain is hidden or shown at once.
	public bool setTerrainActive
	{
		get { return mTerrainOn; }
		set
		{
			mTerrainOn = value;
			if (terrainActive)
				terrainActive.setActive(terrainActive.transform, value);
		}
	}
	public string loadedTerrain;
	public string loadedUnderwaterAsset;
	private Vector3 mCoastlineTarget;
	// Also given to the MouseOrbitZoom on the main camera, whose coastline view looks at it.
	public Vector3 coastlineTarget
	{
		get { return mCoastlineTarget; }
		set
		{
			mCoastlineTarget = value;
			GameObject cam = GameObject.FindWithTag("MainCamera");
			if (cam)
				cam.SendMessage("setCoastlineViewTarget", value, SendMessageOptions.DontRequireReceiver);
		}
	}

	public enDeviceType deviceType;
	public int wakeState;

	YachtRace activeRace;
	TimeController clock { get { return activeRace.RaceTimeLink; } }

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Hands the start-up config to the menus once they have started: the list of past races, and
	/// their buttons enabled.
	/// </summary>
	IEnumerator Start()
	{
		while (!StartupConfig.Instance) yield return null;
		configLink = StartupConfig.Instance;
		yield return null;
		UI_MainMenuHandler menu = FindObjectOfType<UI_MainMenuHandler>();
		if (menu)
		{
			menu.SetMenu();
			menu.callRaceListPopulate();
			menu.setMenuButtons = true;
		}
		if (NGUI_MainMenuHandler.Instance)
		{
			NGUI_MainMenuHandler.Instance.callRaceListPopulate();
			NGUI_MainMenuHandler.Instance.setMenuButtons = true;
		}
	}

	public int getRunMode() { return runMode; }
	public bool isLive() { return runMode == LIVE; }

	/// <summary>
	/// Loads a past race: the event XML into the texture bank (teams, decoder, data folder), the
	/// coords, terrain and ocean, then the race file, one race object per race id in it, the first
	/// made active, and its packets fed through the decoder.
	/// Without an item it starts the live races instead: the newest event's XML (the config's last
	/// item), then the live server's feed; while live and connected it goes to the newest live race.
	/// Once the race has boats it gives it the screen, as a menu does after its own pick; with show
	/// it first waits for them (the feed's first boats) while the run lasts.
	/// </summary>
	public IEnumerator runModeShared(PostRacesMenuItem item, bool show)
	{
		bool live = item == null;
		if (live && isLive() && activeRace && ServerData.Instance && ServerData.Instance.connected)
		{
			toNewLiveRace();
			yield return showRace(show);
			yield break;
		}
		if (live)
			item = configLink.menuItems[configLink.menuItems.Length - 1];
		postRaceState = "LOADING";
		coroutineProgress = 0f;
		hardPurge();
		runMode = live ? LIVE : POSTRACE;
		WWW eventWWW = new WWW(FileLoadManager.Instance.FormDownLoadFileString(item.eventFolder, item.eventFilename, false));
		yield return eventWWW;
		if (eventWWW.error != null)
		{
			Debug.LogError("Event download error: " + eventWWW.error);
			postRaceState = "BREAK";
			yield break;
		}
		GameObject bank = GameObject.Find(textureBankTag);
		if (!bank) bank = GameObject.FindWithTag(textureBankTag);
		textureBank = bank.GetComponent<TextureController>();
		yield return textureBank.TextureControllerFromXml(new XMLParser().Parse(eventWWW.text).GetNode("texturebank>0"), dataPath);
		forceLVFleetRacing = textureBank.lvFleetRacing;
		PacketProcessor processor = textureBank.GeneratePacketProcessor;
		if (processor == null)
		{
			Debug.LogError("No packet processor for the event's processor code");
			postRaceState = "BREAK";
			yield break;
		}
		coroutineProgress = 0.2f;
		yield return textureBank.getCoordsFile();
		textureBank.StartCoroutine(textureBank.ReturnTerrain());
		textureBank.startReturnOcean(item.eventFolder, item.eventFilename, 0);
		textureBank.setLeaderboardGraphics();
		if (live)
		{
			startLive(processor);
			postRaceState = "NULL";
			yield return showRace(show);
			yield break;
		}

		postRaceState = "BINARYLOADING";
		DatafileDownloader downloader = FindObjectOfType<DatafileDownloader>();
		yield return downloader.Download(FileLoadManager.Instance.FormDownLoadFileString(item.eventFolder, item.raceFilename, false));
		if (downloader.error != null)
		{
			Debug.LogError("Race file download error: " + downloader.error);
			postRaceState = "BREAK";
			yield break;
		}
		List<byte[]> packets = downloader.packets;
		foreach (byte[] packet in packets)
		{
			int id = packet.Length < 3 || packet[0] == 186 ? -1 : processor.GetRaceIDFromPacket(packet);
			if (id < 0 || postRaces.races.Exists(r => r.ID == id)) continue;
			newRace(id, false);
		}
		setPostRace(0);
		for (int i = 0; i < packets.Count; i++)
		{
			foreach (YachtRace race in postRaces.races) processor.ProcessPacket(race, packets[i], true, false);
			if (i % 500 == 499)
			{
				coroutineProgress = 0.2f + 0.8f * i / packets.Count;
				yield return null;
			}
		}
		coroutineProgress = 1f;
		setPostRace(0);
		postRaceState = "NULL";
		yield return showRace(show);
	}

	// A race object (its clock, Active and race) for a race id, listed in postRaces.
	YachtRace newRace(int id, bool live)
	{
		GameObject raceObject = new GameObject("Race " + id, typeof(TimeController), typeof(Active));
		YachtRace race = raceObject.AddComponent<YachtRace>();
		race.ID = id;
		race.bIsLiveRace = live;
		race.texContr = textureBank;
		race.RaceTimeLink = raceObject.GetComponent<TimeController>();
		postRaces.races.Add(race);
		return race;
	}

	// Once the active race has boats: the menus make way for the viewer and the camera takes its
	// first view.
	IEnumerator showRace(bool wait)
	{
		while (wait && runMode != 0 && !hasBoats())
			yield return null;
		if (!hasBoats())
			yield break;
		if (UI_MainMenuHandler.Instance)
			UI_MainMenuHandler.Instance.mainMenuState = false;
		if (NGUI_MainMenuHandler.Instance)
			NGUI_MainMenuHandler.Instance.mainMenuState = false;
		CameraManager.Instance.setCameraMode(3);
	}

	List<int> liveIDs = new List<int>();
	int newLiveID = -1;
	PacketProcessor liveProcessor;

	void startLive(PacketProcessor processor)
	{
		liveIDs.Clear();
		newLiveID = -1;
		newRaceAvaliable = false;
		liveProcessor = processor;
		ServerData server = ServerData.Instance ? ServerData.Instance : gameObject.AddComponent<ServerData>();
		server.connect(configLink.mobileServerIP, configLink.mobilePort);
	}

	/// <summary>
	/// A packet from the live server, for the live race of its id. An id not seen before makes a
	/// race: the first is shown, a later one raises newRaceAvaliable. The audio packet carries no
	/// race id and goes to the race shown.
	/// </summary>
	public void addLivePacket(byte[] packet)
	{
		if (!isLive() || liveProcessor == null || packet.Length < 3)
			return;
		YachtRace race = activeRace;
		if (packet[0] != 186)
		{
			int id = liveProcessor.GetRaceIDFromPacket(packet);
			race = postRaces.races.Find(r => r.ID == id);
			if (!liveIDs.Contains(id))
			{
				liveIDs.Add(id);
				newLiveID = id;
				newRaceAvaliable = activeRace;
				race = addLiveRace(id);
			}
		}
		if (race)
			liveProcessor.ProcessPacket(race, packet, true, true);
	}

	// At the texture bank's limit of live races the oldest one not shown makes way; with none to
	// spare the race waits for toNewLiveRace. Its clock follows the live edge.
	YachtRace addLiveRace(int id)
	{
		if (postRaces.races.Count >= textureBank.getMaxLiveRaces())
		{
			YachtRace old = postRaces.races.Find(r => r != activeRace);
			if (!old)
				return null;
			postRaces.races.Remove(old);
			Destroy(old.gameObject);
		}
		YachtRace race = newRace(id, true);
		race.RaceTimeLink.setKeepUp(true);
		setPostRace(postRaces.races.IndexOf(activeRace ? activeRace : race));
		return race;
	}

	// The newest live race becomes the one shown, the race shown making way if it had no room.
	void toNewLiveRace()
	{
		if (!newRaceAvaliable)
			return;
		newRaceAvaliable = false;
		YachtRace race = postRaces.races.Find(r => r.ID == newLiveID);
		if (!race)
		{
			hardPurge();
			race = addLiveRace(newLiveID);
		}
		setPostRace(postRaces.races.IndexOf(race));
	}

	public void setRunModeLive()
	{
		runMode = LIVE;
		StartCoroutine(runModeShared(null, true));
	}

	// No run: the races go, the live feed closes and the menu comes back.
	public void setRunModeNotSet()
	{
		runMode = 0;
		hardPurge();
		if (UI_MainMenuHandler.Instance)
			UI_MainMenuHandler.Instance.mainMenuState = true;
		if (NGUI_MainMenuHandler.Instance)
			NGUI_MainMenuHandler.Instance.mainMenuState = true;
	}

	// The host's start waits while both hold: no race loaded with boats yet, and the start neither
	// reset nor broken.
	public bool connecting() { return postRaceState != "NULL" || !hasBoats(); }
	public bool loadingRelease() { return runMode != 0 && postRaceState != "BREAK"; }

	/// <summary>
	/// Makes one of the loaded races the active one; the others are hidden and their clocks pinned
	/// to their last data.
	/// </summary>
	public void setPostRace(int index)
	{
		for (int i = 0; i < postRaces.races.Count; i++)
			postRaces.races[i].GetComponent<Active>().setActiveCurrently(i == index);
		activeRace = postRaces.races[index];
		activeRaceID = activeRace.ID;
		setWakeResolution(wakeState);
	}

	public void hardPurge()
	{
		foreach (YachtRace race in postRaces.races) Destroy(race.gameObject);
		postRaces.races.Clear();
		activeRace = null;
		activeRaceID = -1;
	}

	public void triggerMemoryClear(bool returnState)
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	public rpStateControllerState getStatus() { return postRaceState == "NULL" ? rpStateControllerState.RUNNING : rpStateControllerState.LOADING; }

	public List<mediaChannel> mediaChannels = new List<mediaChannel>();
	public UI_audioControlMaster audioControl { get { return UI_MainMenuHandler.Instance ? UI_MainMenuHandler.Instance.ourAudioControl : null; } }

	// The audio channels go, and their buttons.
	public void ClearAudioStreams()
	{
		foreach (mediaChannel media in mediaChannels)
			if (media.attachedButton)
				audioControl.removeButton(media);
		mediaChannels.Clear();
	}

	public YachtRace getActiveYachtRace() { return activeRace; }
	public bool HasActiveYachtRace() { return activeRace != null; }
	public int GetRaceID() { return activeRaceID; }
	public bool hasBoats() { return activeRace && activeRace.hasBoats(); }
	public bool IsSpeedTrial() { return activeRace && activeRace.speedTrials; }

	// legs count from 1; leg i runs from mark i - 1 to mark i, mark 0 being the start
	public int numLegs() { return activeRace ? activeRace.numLegs() : 0; }
	public int getCurrentLeg() { return activeRace ? activeRace.currentLeg : 0; }
	public float getLegProg() { return nextMarkValid() ? Mathf.Clamp01(getTimeSinceLastMark() / (getTimeAtNextMark() - getTimeAtPreviousMark())) : getActiveLegProg(); }

	/// <summary>
	/// How far the lead has got into its leg at the newest data, estimated from the leg times.
	/// </summary>
	public float getActiveLegProg()
	{
		float legs = clock.getMaxLegFraction();
		return legs - Mathf.Floor(legs);
	}

	public bool nextMarkValid() { return thisMarkSet(getCurrentLeg()); }
	public bool thisMarkSet(int mark) { return clock.getMarkSet(mark); }
	public float getTimeAtMark(int mark) { return clock.getTimeAtMark(mark); }
	public float getTimeSinceMark(int mark) { return clock.getTimeSinceMark(mark); }
	public float getTimeSinceLastMark() { return getTimeSinceMark(Mathf.Max(getCurrentLeg() - 1, 0)); }
	public float getTimeAtNextMark() { return getTimeAtMark(getCurrentLeg()); }
	public float getTimeAtPreviousMark() { return getTimeAtMark(Mathf.Max(getCurrentLeg() - 1, 0)); }
	public float getRaceTime() { return clock.raceTime - clock.raceStartTime; }
	public float getRaceStartTime() { return clock.getRaceStartTime(); }
	public float getRaceMaxTime() { return clock.maxTime; }
	public float getRaceElapsedTime() { return activeRace ? clock.getRaceElapsedTime() : -1f; }

	// The mark the fleet clock times: the last one the leader rounded.
	public string getMarkLabel() { int mark = getCurrentLeg() - 1; return mark < 0 ? string.Empty : mark == 0 ? "START" : mark >= numLegs() ? "FINISH" : "MARK " + mark; }
	// 1 for a match race (two boats: blue the first, yellow the second), 0 otherwise.
	public int getRaceFormat() { YachtRace race = getActiveYachtRace(); return race && race.Yachts.Count == 2 ? 1 : 0; }
	public Vector3 getBlueBoatPos() { return getRaceFormat() == 0 ? Vector3.zero : getActiveYachtRace().Yachts[0].contr.transform.position; }
	public Vector3 getYellowBoatPos() { return getRaceFormat() == 0 ? Vector3.zero : getActiveYachtRace().Yachts[1].contr.transform.position; }
	// Framing of the first boats as the follow camera frames them: three times the group's radius, about its centre.
	public float getTargetedDistance(int nFirstBoats) { Vector3 centre; float radius; Vector4 limits; CameraFramer.raceBounds(nFirstBoats, out centre, out radius, out limits); return 3 * radius; }
	public Vector3 getAverageFirst(int nFirstBoats) { Vector3 centre; float radius; Vector4 limits; CameraFramer.raceBounds(nFirstBoats, out centre, out radius, out limits); return centre; }
	// The start and end of the current leg: the mark (or the middle of the gate or line) whose key ends the leg before and this one.
	public Vector3[] getLegEnds()
	{
		Vector3[] ends = new Vector3[2];
		YachtRace race = getActiveYachtRace();
		if (!race)
			return ends;
		int leg = Mathf.Clamp(race.currentLeg, 1, Mathf.Max(1, race.numLegs()));
		for (int end = 0; end < 2; end++)
		{
			int count = 0;
			foreach (BuoyWrapper buoy in race.Buoys)
				if (buoy.contr.key % 100 == leg - 1 + end) { ends[end] += buoy.contr.transform.position; count++; }
			if (count > 0)
				ends[end] /= count;
		}
		return ends;
	}
	public float getCourseAngle() { YachtRace race = getActiveYachtRace(); return race ? race.courseAngle : 0f; }
	// The wind direction (degrees) of the last reading at or before the race time, else of the first.
	public float getWindRot()
	{
		YachtRace race = getActiveYachtRace();
		float rot = 0f;
		if (race && race.WindMgr)
			for (int i = 0; i < race.WindMgr.Winds.Count; i++)
				if (i == 0 || race.WindMgr.Winds[i].chron <= race.RaceTimeLink.raceTime)
					rot = race.WindMgr.Winds[i].theta;
		return rot;
	}

	public void rewind() { clock.rewind(); }
	public void rewindStart() { clock.toStart(); }
	public void toRaceFinish() { clock.toMark(numLegs()); }
	public void end() { clock.toEnd(); }
	public void jumpToEndOfLeg(int leg) { clock.toMark(leg); }
	public void jumpToEndOfLegOffset(int leg, float offset) { clock.toMarkOffset(leg, offset); }
	public void toTime(float secondsFromStart) { clock.toTime(secondsFromStart); }

	/// <summary>
	/// Wake levels: 0 high, 1 low, 2 off. The active race's wakes are shown or hidden, and its
	/// physical wakes take their full or half length, a built one rebuilt to it.
	/// </summary>
	public void setWakeResolution(int level)
	{
		wakeState = level;
		YachtRace race = getActiveYachtRace();
		if (!race) return;
		foreach (MonoBehaviour wake in race.GetComponentsInChildren<MonoBehaviour>(true))
			if (wake is Wake || wake is WakePhysical) wake.gameObject.SetActive(level < 2);
		foreach (WakePhysical wake in race.GetComponentsInChildren<WakePhysical>(true))
		{
			wake.wakeLength = level == 0 ? wake.MAXLEN + 1 : wake.MAXLEN / 2 + 1;
			if (wake.centralVerts.Length > 0 && wake.centralVerts.Length != wake.wakeLength)
				wake.StartWake();
		}
	}
}
