using UnityEngine;

/// <summary>
/// The live data connection and its status.
/// </summary>
public class ServerData : MonoBehaviour
{
	public static ServerData Instance;
	public bool connected, heartBeat, firstBoat, checkData;

	void Awake()
	{
		Instance = this;
	}
}
