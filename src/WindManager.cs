using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The wind readings of a race, and the readings of its wind stations.
/// </summary>
public class WindManager : MonoBehaviour
{
	public List<WindData> Winds = new List<WindData>();
	public List<WindPoint> Points = new List<WindPoint>();
}

/// <summary>
/// One wind station reading: time in seconds, scene position, speed in knots, direction in degrees.
/// </summary>
[System.Serializable]
public class WindPoint
{
	public int station;
	public int lane;
	public float chron;
	public float positionX;
	public float positionY;
	public float speed;
	public float theta;
}
