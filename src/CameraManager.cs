using UnityEngine;

/// <summary>
/// Owns the camera modes of the camera it sits on, runs the active one each frame and hands it the mouse.
/// Modes are numbered as MouseOrbitZoom's views (1 coastline, 2 course, 3 overhead, 4 side, 5 downwind, 6 upwind); 0 is the free follow.
/// </summary>
public class CameraManager : MonoBehaviour, MouseInputReceiver
{
	public static CameraManager Instance { get; private set; }
	public CTerrainObject terrain;

	private Camera_Follow followCam;
	private Camera_Position positionCam;
	private Camera_Target targetCam;
	private CameraBehaviour activeCam;

	void Awake()
	{
		Instance = this;
		Camera cam = GetComponent<Camera>();
		Vector3 position = transform.position;
		Quaternion rotation = transform.rotation;
		followCam = new Camera_Follow(cam, terrain, position, rotation);
		targetCam = new Camera_Target(cam, terrain, position, rotation);
		activeCam = followCam;
	}

	void Start()
	{
		InputManager.Instance.SubscribeToMouseActions(InputManager.InputOrder.CameraManager, this);
	}

	void Update()
	{
		activeCam.UpdateCam();
	}

	void LateUpdate()
	{
		activeCam.LateUpdateCam();
	}

	public bool ReceiveMouseButton(int mb, MouseButtonAction action)
	{
		return activeCam.ReceiveMouseButton(mb, action);
	}

	public bool ReceiveMouseScroll(float scrollValue)
	{
		return activeCam.ReceiveMouseScroll(scrollValue);
	}

	/// <summary>
	/// Coastline and course glide the preset camera to a fixed view; the others swing the follow camera round the leading boats.
	/// </summary>
	public void setCameraMode(int mode)
	{
		StateController state = StateController.Instance;
		switch (mode)
		{
			case 0:
				followCam.setRetarget();
				break;
			case MouseOrbitZoom.COASTLINE:
				positionCam = new Camera_Position(GetComponent<Camera>(), terrain, transform.position, activeCam.camTarget());
				positionCam.setCameraView(state.coastlineTarget, Quaternion.Euler(85, 0, 0), 15000);
				activeCam = positionCam;
				return;
			case MouseOrbitZoom.COURSE:
				YachtRace race = state.getActiveYachtRace();
				if (!race || race.Buoys.Count == 0)
					goto default;
				Vector3[] legEnds = state.getLegEnds();
				positionCam = new Camera_Position(GetComponent<Camera>(), terrain, transform.position, activeCam.camTarget());
				positionCam.setCameraView((legEnds[0] + legEnds[1]) / 2, Quaternion.Euler(85, 0, 0), 1.1f * (legEnds[0] - legEnds[1]).magnitude);
				activeCam = positionCam;
				return;
			case MouseOrbitZoom.SIDE:
				followCam.setTargetAngle(Quaternion.Euler(10, state.getWindRot() + 90, 0));
				break;
			case MouseOrbitZoom.DOWNWIND:
				followCam.setTargetAngle(Quaternion.Euler(10, state.getWindRot() + 180, 0));
				break;
			case MouseOrbitZoom.UPWIND:
				followCam.setTargetAngle(Quaternion.Euler(10, state.getWindRot(), 0));
				break;
			default:
				followCam.setTargetAngle(Quaternion.Euler(85, state.getCourseAngle(), 0));
				break;
		}
		activeCam = followCam;
	}

	public void commandGUIZoom(float factor)
	{
		activeCam.RecieveGUIZoom(factor);
	}

	public void followTarget(Transform target, Collider col)
	{
		targetCam.setRetarget(target, col);
		activeCam = targetCam;
	}

	public Transform currentTarget()
	{
		return activeCam == targetCam ? targetCam.target : null;
	}

	public void retargetCamera()
	{
		followCam.setRetarget();
		activeCam = followCam;
	}
}
