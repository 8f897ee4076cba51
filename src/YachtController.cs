using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One boat: identity and look from the packet processor, its samples, mark roundings and penalties.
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

	public void setBoatNum(int num)
	{
	}

	public float[] getMarkTimes()
	{
		return new float[0];
	}

	public float getMarkTime(int i)
	{
		return 100000.0f;
	}

	public int getCurrentLeg()
	{
		return 0;
	}

	public float getCurrentTime()
	{
		return 0.0f;
	}

	public float getRaceTime()
	{
		return 0.0f;
	}

	public float GetBoatSpeed(SpeedUnit unit)
	{
		return 0.0f;
	}

	public float getBoatSpd()
	{
		return 0.0f;
	}

	public bool LabelOn()
	{
		return false;
	}
}
