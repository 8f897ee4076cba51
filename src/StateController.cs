using UnityEngine;
using System.Collections;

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
	public enum rpStateControllerState { RUNNING }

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
	public bool setTerrainActive;
	public string loadedTerrain;
	public string loadedUnderwaterAsset;
	public Vector3 coastlineTarget;

	public enDeviceType deviceType;
	public int wakeState;

	void Awake()
	{
		Instance = this;
	}

	public int getRunMode() { return runMode; }
	public bool isLive() { return false; }
	public IEnumerator runModeShared(PostRacesMenuItem item, bool live) { yield break; }
	public void setRunModeLive() { }
	public void setRunModeNotSet() { }
	public bool connecting() { return false; }
	public bool loadingRelease() { return false; }
	public void setPostRace(int index) { }
	public void hardPurge() { }
	public void triggerMemoryClear(bool returnState) { }
	public rpStateControllerState getStatus() { return rpStateControllerState.RUNNING; }
	public void ClearAudioStreams() { }

	public YachtRace getActiveYachtRace() { return null; }
	public bool HasActiveYachtRace() { return false; }
	public int GetRaceID() { return activeRaceID; }
	public bool hasBoats() { return false; }
	public bool IsSpeedTrial() { return false; }

	public int numLegs() { return 0; }
	public int getCurrentLeg() { return 0; }
	public float getLegProg() { return 0f; }
	public float getActiveLegProg() { return 0f; }
	public bool nextMarkValid() { return false; }
	public bool thisMarkSet(int mark) { return false; }
	public float getTimeAtMark(int mark) { return 0f; }
	public float getTimeSinceMark(int mark) { return 0f; }
	public float getTimeSinceLastMark() { return 0f; }
	public float getTimeAtNextMark() { return 0f; }
	public float getTimeAtPreviousMark() { return 0f; }
	public float getRaceTime() { return 0f; }
	public float getRaceStartTime() { return 0f; }
	public float getRaceMaxTime() { return 0f; }
	public float getRaceElapsedTime() { return 0f; }

	public string getMarkLabel() { return string.Empty; }
	public int getRaceFormat() { return 0; }
	public Vector3 getBlueBoatPos() { return Vector3.zero; }
	public Vector3 getYellowBoatPos() { return Vector3.zero; }
	public float getTargetedDistance(int nFirstBoats) { return 0f; }
	public Vector3 getAverageFirst(int nFirstBoats) { return Vector3.zero; }
	public Vector3[] getLegEnds() { return null; }
	public float getCourseAngle() { return 0f; }
	public float getWindRot() { return 0f; }

	public void rewind() { }
	public void rewindStart() { }
	public void toRaceFinish() { }
	public void end() { }
	public void jumpToEndOfLeg(int leg) { }
	public void jumpToEndOfLegOffset(int leg, float offset) { }
	public void toTime(float secondsFromStart) { }

	public void setWakeResolution(int level) { }
}
