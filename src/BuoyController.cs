using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One course mark. key % 100 is the leg it ends; keys of 100 and up are the second buoy of a gate,
/// whose partner is SisterBuoy.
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
}
