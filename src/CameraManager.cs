using UnityEngine;

/// <summary>
/// Owns the camera modes and switches between them.
/// </summary>
public class CameraManager : MonoBehaviour
{
	public static CameraManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void setCameraMode(int mode)
	{
	}

	public void commandGUIZoom(float factor)
	{
	}

	public void followTarget(Transform target, Collider col)
	{
	}

	public Transform currentTarget()
	{
		return null;
	}

	public void retargetCamera()
	{
	}
}
