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
		center = Vector3.zero;
		radius = 0;
		limits = new Vector4();
	}
}
