using UnityEngine;

/// <summary>
/// Gives the cameras the bounds of the leading boats and the sideways framing offset.
/// </summary>
public class CameraFramer : MonoBehaviour
{
	public static CameraFramer Instance { get; private set; }
	public float frameOffset;

	void Awake()
	{
		Instance = this;
	}

	public void getListBounds(out Vector3 center, out float radius, out Vector4 limits, int count)
	{
		raceBounds(count, out center, out radius, out limits);
	}

	/// <summary>
	/// limits = (minX, maxX, minZ, maxZ) of the first count boats of the active race in mark-rounding order (all of them
	/// when count is 0), center the middle of that box at sea level and radius half its diagonal; all zero without boats.
	/// </summary>
	public static void raceBounds(int count, out Vector3 center, out float radius, out Vector4 limits)
	{
		YachtRace race = StateController.Instance.getActiveYachtRace();
		YachtWrapper[] boats = race ? race.sortMarkRoundingOrder() : new YachtWrapper[0];
		if (count <= 0 || count > boats.Length)
			count = boats.Length;
		limits = new Vector4();
		for (int i = 0; i < count; i++)
		{
			Vector3 pos = boats[i].contr.transform.position;
			limits = i == 0 ? new Vector4(pos.x, pos.x, pos.z, pos.z) : new Vector4(Mathf.Min(limits.x, pos.x), Mathf.Max(limits.y, pos.x), Mathf.Min(limits.z, pos.z), Mathf.Max(limits.w, pos.z));
		}
		center = new Vector3((limits.x + limits.y) / 2, 0, (limits.z + limits.w) / 2);
		radius = new Vector2(limits.y - limits.x, limits.w - limits.z).magnitude / 2;
	}
}
