using UnityEngine;

/// <summary>
/// Start-up settings, on the object tagged "StartupConfig": the historical event menu, the camera
/// viewport, and the live server address.
/// </summary>
public class StartupConfig : MonoBehaviour
{
	public static StartupConfig Instance;
	public PostRacesMenuItem[] menuItems = new PostRacesMenuItem[0];
	public float viewportXMin = 0f, viewportXMax = 1f, viewportYMin = 0f, viewportYMax = 1f;
	public bool loadDevTerrain;
	public float writeoutTimeMargin;
	public string mobileServerIP;
	public int mobilePort;

	void Awake()
	{
		Instance = this;
	}
}
