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
		camTrans.position = startPosition;
		camTrans.rotation = startRotation;
	}

	public CameraBehaviour(Camera cam, Vector3 startPosition, Vector3 startFocus) : this(cam, startPosition, Quaternion.LookRotation(startFocus - startPosition))
	{
	}

	// Wraps by at most one turn, then clamps, as MouseOrbitZoom does.
	protected float ClampAngle(float angle, float min, float max)
	{
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}

	// The mouse axes in degrees, scaled as Unity's stock orbit script scales them: a speed of 250 turns 5 degrees per axis unit.
	protected float InputX(float speed)
	{
		return Input.GetAxis("Mouse X") * speed * 0.02f;
	}

	protected float InputY(float speed)
	{
		return Input.GetAxis("Mouse Y") * speed * 0.02f;
	}

	public abstract Vector3 camTarget();
	public abstract bool RecieveGUIZoom(float zoomIn);
	public abstract bool ReceiveMouseButton(int mb, MouseButtonAction action);
	public abstract bool ReceiveMouseScroll(float scrollValue);
	public abstract void UpdateCam();
	public abstract void LateUpdateCam();
}
