using UnityEngine;

/// <summary>
/// Builds a venue terrain patch from map images; the coords file sets its area and zoom.
/// </summary>
public class TerrainPatchGenerator : MonoBehaviour
{
	public static TerrainPatchGenerator Instance { get; private set; }
	public int xzonet, yzonet, zoom, maxZoom;
	public string startLatLon, endLatLon, centreLatLon;

	void Awake()
	{
		Instance = this;
	}

	public GameObject GeneratePatch(Vector3 position)
	{
		return null;
	}
}
