using UnityEngine;

/// <summary>
/// Base of the camera modes that CameraManager drives; not a component, each mode moves the camera it is given.
/// </summary>
public abstract class CameraBehaviour
{
	protected Camera cam;
	protected Transform camTrans;
	protected Vector3 focus;
	protected Quaternion startRotation;

	public CameraBehaviour(Camera cam)
	{
		this.cam = cam;
		camTrans = cam.transform;
		startRotation = camTrans.rotation;
	}

	public CameraBehaviour(Camera cam, Vector3 startPosition, Quaternion startRotation) : this(cam)
	{
		this.startRotation = startRotation;
	}

	public CameraBehaviour(Camera cam, Vector3 startPosition, Vector3 startFocus) : this(cam)
	{
		startRotation = Quaternion.LookRotation(startFocus - startPosition);
	}

	protected float ClampAngle(float angle, float min, float max)
	{
		return angle;
	}

	protected float InputX(float speed)
	{
		return 0;
	}

	protected float InputY(float speed)
	{
		return 0;
	}

	public abstract Vector3 camTarget();
	public abstract bool RecieveGUIZoom(float zoomIn);
	public abstract bool ReceiveMouseButton(int mb, MouseButtonAction action);
	public abstract bool ReceiveMouseScroll(float scrollValue);
	public abstract void UpdateCam();
	public abstract void LateUpdateCam();
}
