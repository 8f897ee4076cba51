/*
 * Places a Unity camera around a focus point among the race boats, easing between preset views.
 * For presets that clear keepMode, it then hands over to a free orbit steered by mouse, keys,
 * swipe or pinch. Callers such as setView, SetTargetMode and pingCamera only change the shared
 * goal in mode. LateUpdate sees it differ from activeMode, snapshots the current rotation,
 * distance and focus, and eases from them over later frames as propn rises from 0 to 1. Each
 * preset derives yaw, pitch, focus and distance from the StateController found in Awake and hands
 * them to swingCamera, while Update only sets clip planes and runs the random-view timer.
 */
using System;
using UnityEngine;

public class MouseOrbitZoom : MonoBehaviour
{

	public int followFirstBoats = 0;
	public float minDist = 30f;
	private bool freeZoom = true;
	public float zoomMin = .4f;
	public float zoomMax = 15f;
	public Rect touchArea;
	public GUIText ourGUIText;
	public bool BreakCycle;
	public AnimationCurve CameraDistanceControl;
	private bool keepMode;

	//========================================================
	// Camera mode variables
	//--------------------------------------------------------

	public const int COASTLINE = 1;
	public const int COURSE = 2;
	public const int OVERHEAD = 3;
	public const int SIDE = 4;
	public const int DOWNWIND = 5;
	public const int UPWIND = 6;
	public const int CLOSEST = 7;
	public const int BLUEBOAT = 8;
	public const int YELLOWBOAT = 9;
	public const int RANDOM = 10;

	public const int FREEMODE = 11;
	public const int TARGETMODE = 12;

	/// <summary>
	/// Static, so every instance of this component shares one goal view. activeMode holds the view
	/// being animated, and LateUpdate starts a new animation whenever the two differ, except when
	/// the goal is FREEMODE.
	/// </summary>
	public static int mode = OVERHEAD;
	public int xSpeed = 2;
	public int ySpeed = 2;
	public float zoomSpeed = .2f;
	public bool random = false;
	private float randomTimeOutCount = 0;
	public float randomTimeOut = 15f;
	public float yMinLimit = 1f;
	public float yMaxLimit = 90f;
	public float yviewangle = 10f;
	public float maxHeight = 1501f;
	public float viewComfortableDistance = 300; 
	public Vector3 coastlineViewTarget = new Vector3(-1500, 0f, 700);
	public float coastlineViewHeight = 15000f;
	/// <summary>
	/// Per-instance copy of the static mode, refreshed at the start of each Update.
	/// </summary>
	public int modeCopy = OVERHEAD;

	//--------------------------------------------------------
	public const int TARGETCENTRE = 0;
	public const int TARGETCOURSE = 1;
	public const int TARGETBLUE = 2;
	public const int TARGETYELLOW = 3;
	public const int TARGETMARK = 4;
	public const int TARGETTARGET = 5;

	/// <summary>
	/// Chosen by each preset in LateUpdate and left unchanged by FREEMODE, so the free orbit keeps
	/// following whatever the last preset aimed at (see getTarget and getTargetDistance).
	/// </summary>
	private int currentTarget;

	//========================================================
	// Private variables for domino updates
	//--------------------------------------------------------
	// Stored camera states
	float x = 0f;
	float y = 0f;
	float distance = 10f;
	float distanceMultiplier = 1.0f;
	/// <summary>
	/// User zoom offset added to the base distance in free orbit; positive values move the camera
	/// away. setView (outside target mode), randomSwitch, pingCamera and the OVERHEAD preset reset
	/// it to zero.
	/// </summary>
	private float additiveDist = 0f;
	private Transform transformLink;
	private StateController stateLink;
	// Animation Variables
	Quaternion startRot;
	float startDist;
	Quaternion targetRot;
	Vector3 targetPos;
	Vector3 focus; // the position of the "thing" in the middle of the camera's view
	Vector3 startFocus;
	// Smooth variables
	Transform targetModeFocus = null;
	private float propn; // The "propn" will have value 0 when the animation has just begun, .5 when the animation is half done, and 1 when the animation has finished
	/// <summary>
	/// Rate at which propn rises per second: 0.2 makes an animation last 5 s. SetTargetMode raises
	/// it to 1.3, about 0.77 s, and no code here sets it back.
	/// </summary>
	float propnSpeed = 0.2f;
	public int activeMode = -1;  // Keep track of the current mode for smooth motion
	public bool direct=false; // if true, changes modes immediately, otherwise gradually
	//========================================================
    // Touch Support Variables
	//--------------------------------------------------------
	public float xSwipeSpeed = 10f;
	public float ySwipeSpeed = 10f;
	Ray ray;
	private Vector2 lastSwipePos;
	public float iosZoomRatio = 1.0f;
    private float lastPinchDist;
    private float pinchDist;
    private bool pinching;

	//========================================================
	private float lerpSpeed = 1.0f;

	//FUNCTION DEFINITIONS

	//========================================================
	private float getTargetedDistance(int followFirstBoats)
	{
		// Never returns less than viewComfortableDistance, so presets stay at least that far away
		// when the boats are bunched; e.g. 120 from the state controller with the default 300
		// gives 300.
		return Mathf.Max (stateLink.getTargetedDistance (followFirstBoats), viewComfortableDistance);
	}

	private Vector3 getAverageFirst(int followFirstBoats)
	{
		return stateLink.getAverageFirst (followFirstBoats);
	}

	void Awake()
	{
		// Requires objects tagged Engine and StartupConfig in the scene; if FindWithTag returns
		// null, these GetComponent calls throw.
		stateLink = GameObject.FindWithTag("Engine").GetComponent<StateController> ();
		StartupConfig startupConfig = GameObject.FindWithTag ("StartupConfig").GetComponent<StartupConfig> ();
		// The viewport rect is built from min/max corners, so width and height are the
		// differences; e.g. x from 0.5 to 1 gives a rect starting at 0.5 with width 0.5.
		if (startupConfig) {
			// Set the viewport of this camera 
			this.GetComponent<Camera> ().rect = new Rect (startupConfig.viewportXMin, startupConfig.viewportYMin, startupConfig.viewportXMax - startupConfig.viewportXMin, startupConfig.viewportYMax - startupConfig.viewportYMin);
		}

		transformLink = this.transform;
	}

	// Use this for initialization
	void Start () 
	{	
		if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			// Doubling lerpSpeed makes swingCamera reach its target at half of the eased progress,
			// because Lerp clamps its factor at 1.
			lerpSpeed = 2.0f;
			touchArea = new Rect(0, 0, Screen.width, Screen.height);
			// Narrow screens get 1.5 times the swipe speed, so the default 10 becomes 15.
			if(Screen.width<1024)
			{
				xSwipeSpeed *= 1.5f;
				ySwipeSpeed *= 1.5f;
			}
		}

		// Seeds the orbit yaw and pitch from the camera's placed orientation, so free orbit starts
		// from there.
		var angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;

		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}

	/// <summary>
	/// Makes the next incrementProp call return 1, so the current animation jumps to its end on the
	/// next LateUpdate.
	/// </summary>
	public void overrideLerp(float p)
	{
		direct = true;
	}

	/// <summary>
	/// Each call moves the free-orbit distance by 0.1 × zoomSpeed, which is 0.02 with the default;
	/// true brings the camera closer.
	/// </summary>
	public void ZoomIn(bool zoomPlus)
	{
		if (zoomPlus)
			additiveDist-= (.1f*zoomSpeed);
		else
			additiveDist+=(.1f*zoomSpeed);
	}

	public void setView(int view)
	{
		// With race format 0, the blue boat view is replaced by target mode.
		if (stateLink.getRaceFormat () == 0 && view == BLUEBOAT)
			view = TARGETMODE;

		if (activeMode != TARGETMODE)
			// For some reason...the target mode magnifies so we don't want to reset the additional distance
			additiveDist = 0;

		// -1 leaves the current view. Copying activeMode into mode and clearing activeMode makes
		// LateUpdate snapshot the camera and replay the same preset from where it is now.
		if (view == -1)
		{
			if (!Mathf.Approximately (propn, 1f)) // Don't deregister the current camera view if it has not completely animated into place.
				return;

			mode = activeMode; // start animating the camera back to active mode by setting the goal
			activeMode = -1; // reset the active mode to (currently) not being in a mode

			random = false;
		}
		else if (view == RANDOM)
		{
			// Only sets the flag. The switch itself happens in Update once randomTimeOut elapses,
			// and mode stays as it is until then.
			random = true;
		}
		else if (view != activeMode)
		{
			mode = view;
			random = false;
		}
		else
		{
			// Choosing the view that is already active acts like -1 and replays it from the
			// current camera state.
			setView (-1);
		}
	}

	public void setCoastlineViewTarget(Vector3 targ)
	{
		coastlineViewTarget = targ;
	}

	private void randomSwitch()
	{
		if (random)
		{
			// The integer Range excludes its upper bound, so picks fall from COURSE to YELLOWBOAT
			// (2 to 9) and never RANDOM, FREEMODE or TARGETMODE.
			mode = UnityEngine.Random.Range (COURSE, RANDOM);
			additiveDist = 0;
		}
	}


	// Update is called once per frame
	void Update () 
	{
		if (BreakCycle) {
			return;
		}
		
		modeCopy = mode;
		// Clip planes grow with height: at 400 units up, near is 101 and far is 44000.
		GetComponent<Camera>().nearClipPlane = 1f + 0.25f * transformLink.position.y;
		GetComponent<Camera>().farClipPlane = 40000f + 10f * transformLink.position.y;

		// The timer runs whether or not random is set. randomSwitch does nothing when random is
		// false, and the counter resets either way.
		randomTimeOutCount += Time.deltaTime;
		if(randomTimeOutCount > randomTimeOut)
		{
			randomSwitch();
			randomTimeOutCount = 0;
		}
	}

	public void SetTargetMode(Transform trans)
	{
		freeZoom = true;
		print ("Setting target");
		targetModeFocus = trans;
		// Zero progress plus moving activeMode into mode makes LateUpdate restart the current
		// preset from the present pose at speed 1.3. The stored transform is read by getTarget and
		// getTargetDistance while currentTarget is TARGETTARGET.
		propn = 0;
		propnSpeed = 1.3f;
		mode = activeMode;
		activeMode = -1;
	}

	/// <summary>
	/// Advances propn by scale × frame time, clamped to 0..1; with scale 0.2 at 60 fps, each step
	/// adds about 0.0033. A pending direct request is consumed here and returns 1 once.
	/// </summary>
	float incrementProp(float scale)
	{
		if (direct)
		{
			direct = false;
			return 1f;
		}

		return Mathf.Clamp (propn + scale * Time.deltaTime, 0f, 1f);
	}

	void LateUpdate()
	{
		if (BreakCycle) {
			return;
		}
		// If changed mode, this is a new animation so record the current state of the camera
		if (activeMode != mode && mode != FREEMODE)
		{
			// A new goal makes the current pose the animation start. FREEMODE is excluded so that
			// entering free orbit keeps these values, and activeMode keeps naming the preset that
			// led there, which setView(-1) replays.
			startRot = transformLink.rotation;
			startDist = distance;
			startFocus = focus;
			propn = 0f;
			activeMode = mode;
		}
		else if(!random)
			propn = incrementProp(propnSpeed);
		else
			propn = incrementProp(.1f );

		// Smoothstep easing, 3p² − 2p³: propn 0.25 gives 0.156, 0.5 gives 0.5 and 1 gives 1, so
		// motion starts and ends slowly.
		float cameraState = propn*propn*(3.0f-2.0f*propn); 

		float targDist;
		switch (mode)
		{
		// Fixed near-vertical view (pitch 85, yaw 0) of coastlineViewTarget from
		// coastlineViewHeight; keepMode holds it rather than passing to free orbit.
		case COASTLINE:
			currentTarget = TARGETCOURSE;
			keepMode = true;
			x = 0.0f;
			y = 85;
			swingCamera(x, y, coastlineViewTarget, coastlineViewHeight, cameraState);
			break;
		case COURSE:
			currentTarget = TARGETCOURSE;
			keepMode = true;
			x = 0.0f;
			y = 85;
			// If there are no boats, the first leg end is zero, or the leg ends cannot be read,
			// the goal drops to OVERHEAD and this frame places nothing.
			if(!stateLink.hasBoats())
			{
				mode = OVERHEAD;
				return;
			}
			// Find two of the course objects
			try{
				Vector3[] legEnds = stateLink.getLegEnds();
				Vector3 legEnd1 = legEnds[0];
				Vector3 legEnd2 = legEnds[1];
				if(legEnd1 == Vector3.zero){
					mode = OVERHEAD;
					return;
				}
				// Centres on the midpoint of the first two leg ends at 1.1 times their separation:
				// ends 1000 apart give a distance of 1100.
				swingCamera(x, y, (legEnd1+legEnd2)/2, 1.1f*(legEnd1-legEnd2).magnitude, cameraState);
			}
			catch(Exception){
				mode = OVERHEAD;
				return;
			}
			break;
		case OVERHEAD:
			currentTarget = TARGETCENTRE;
			keepMode = false;
			distanceMultiplier = 1f;
			additiveDist = 0;
			// Yaw follows the course angle, and pitch 85 looks almost straight down.
			x = stateLink.getCourseAngle();
			y = 85;
			if(stateLink)
			targDist = Mathf.Max(minDist, getTargetedDistance(followFirstBoats));
			else
				targDist = minDist + 20;
			swingCamera(x, y, getAverageFirst(followFirstBoats), targDist, cameraState);
				break;
		case SIDE:
			currentTarget = TARGETCENTRE;
			keepMode = false;
			distanceMultiplier = 1f;

			// Side, downwind and upwind differ only in yaw: wind rotation plus 90, 180 or 0, all
			// at the yviewangle pitch.
			x = stateLink.getWindRot()+90;
			y = yviewangle;
			if(stateLink)
			targDist = Mathf.Max(minDist, getTargetedDistance(followFirstBoats));
			else
				targDist = minDist + 20;
			swingCamera(x, y, getAverageFirst(followFirstBoats), targDist, cameraState);
				break;
		case DOWNWIND:
			currentTarget = TARGETCENTRE;
			keepMode = false;
			distanceMultiplier = 1f;

			x = stateLink.getWindRot()+180;
			y = yviewangle;
			if(stateLink)
			targDist = Mathf.Max(minDist, getTargetedDistance(followFirstBoats));
			else
				targDist = minDist + 20;
			swingCamera(x, y, getAverageFirst(followFirstBoats), targDist, cameraState);
				break;
		case UPWIND:
			currentTarget = TARGETCENTRE;
			keepMode = false;
			distanceMultiplier = 1f;

			x = stateLink.getWindRot();
			y = yviewangle;
			if(stateLink)
			targDist = Mathf.Max(minDist, getTargetedDistance(followFirstBoats));
			else
				targDist = minDist + 20;
			swingCamera(x, y, getAverageFirst(followFirstBoats), targDist, cameraState);
			break;
			
		// CLOSEST has no view of its own and becomes OVERHEAD on the next frame.
		case CLOSEST:
			mode = OVERHEAD;
			break;
		case BLUEBOAT:
			// Only allow blue boat for match racing
			if(stateLink.getRaceFormat () == 0)
				mode = OVERHEAD;

			currentTarget = TARGETBLUE;
				keepMode = true;
				Vector3 blueBoatPos = stateLink.getBlueBoatPos();
				Vector3 angleVector = stateLink.getYellowBoatPos()-blueBoatPos;
				// Yaw is the direction from this boat toward the other plus 20 degrees. Because
				// the camera is placed behind its focus, it sits on the far side of this boat from
				// the other, 17 units above the boat position, at distance 60.
				x = Quaternion.FromToRotation(Vector3.forward, angleVector).eulerAngles.y + 20;
				y = yviewangle;
				swingCamera(x, y, blueBoatPos + new Vector3(0,17,0), 60, cameraState);
				break;
			
		
		case YELLOWBOAT:
			// Only allow yellow boat for match racing
			if(stateLink.getRaceFormat () == 0)
				mode = OVERHEAD;

			currentTarget = TARGETYELLOW;
				keepMode = true;
				Vector3 yellowBoatPos = stateLink.getYellowBoatPos();
				angleVector = stateLink.getBlueBoatPos()-yellowBoatPos;
				x = Quaternion.FromToRotation(Vector3.forward, angleVector).eulerAngles.y + 20;
				y = yviewangle;
				swingCamera(x, y, yellowBoatPos + new Vector3(0,17,0), 60, cameraState);
				break;

			case TARGETMODE:
			currentTarget = TARGETTARGET;
			keepMode = false;
			distanceMultiplier = 1f;
			// Sets the target choice and then shares the free-orbit code below.
			goto case FREEMODE;

		case FREEMODE:
			// Free orbit never snapshots a start pose; swingCamera chases targDist each frame and
			// uses the focus as is.
			targDist = getTargetDistance ();
			if(mouseInScreen())
			{
				// capture leftmouse rotation
				if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
				{
					if(!BreakCycle)
					{
						// Swipe deltas are in pixels: a rightward swipe raises yaw and an upward
						// swipe lowers pitch.
						Vector2 diff = GetSwipe();
						x += diff.x*xSwipeSpeed;
						y -= diff.y*ySwipeSpeed;
					}
				}
				else if(Input.GetMouseButton(0))
				{
					x += Input.GetAxis("Mouse X") * xSpeed;
					y -= Input.GetAxis("Mouse Y") * ySpeed;
				}
			}	
			
			// Holds pitch between yMinLimit and yMaxLimit, 1 to 90 degrees by default.
			y = ClampAngle(y, yMinLimit, yMaxLimit);

			additiveDist -= Input.GetAxis("Mouse ScrollWheel")*zoomSpeed;

			if(Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.Equals))
			{
				additiveDist -= (.1f*zoomSpeed);
			}

			if(Input.GetKey(KeyCode.Minus))
			{
				additiveDist+=(.1f*zoomSpeed);
			}

			// Keeps targDist + additiveDist between minDist and 5000 + 2 × targDist: with targDist
			// 300 and minDist 30, the offset stays within −270..5300.
			additiveDist = Mathf.Clamp(additiveDist, minDist-targDist, 5000f+targDist);
			swingCamera(x,y,getTarget(), targDist+additiveDist, cameraState);
			break;

			default:
 				break;

		}

		if (transformLink.position.y < 0) // THIS SHOULD NEVER HAPPEN!!!!
			print ("less than zero");
	}
	
	private bool mouseInScreen()
	{
		if(Screen.fullScreen)
			return true;

		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			return true;
		}

		// In a window, orbit input only counts when the pointer is more than 70 pixels from the
		// left and bottom edges and inside the screen.
		return  (Input.mousePosition.x > 70 && Input.mousePosition.x < Screen.width && Input.mousePosition.y > 70 && Input.mousePosition.y < Screen.height);
	}

	//========================================================
	private void swingCamera(float x, float y, Vector3 targFocus, float targDist, float softProp)
	{
		// Ease the distance and focus
		if (mode == FREEMODE)
		{
			// Because there is basically zero animation between views in free camera mode
			// we want nothing to lag when updating the current parameters for the camera angle or the distance along those angles
			distance = Mathf.Lerp (distance, targDist, lerpSpeed*10f * Time.deltaTime);
			// Free orbit: each frame, distance closes lerpSpeed × 10 × frame time of its gap to
			// the target, while focus jumps straight to the target.
			focus = targFocus;
		}
		else
		{
			// Presets blend distance and focus from the snapshot taken in LateUpdate. Lerp clamps
			// its factor, so with lerpSpeed 2 they arrive when softProp reaches 0.5.
			distance = Mathf.Lerp (startDist, targDist, lerpSpeed * softProp);
			focus = Vector3.Lerp(startFocus, targFocus, lerpSpeed * softProp);
		}

		// Ease the view angle
		targetRot = Quaternion.Euler(y, x, 0);
		// Rotation blends from startRot by the same factor. The position is then set distance
		// units behind the focus along the view direction, and LookAt aims at it.
		transformLink.rotation = Quaternion.Lerp(startRot, targetRot, lerpSpeed * softProp);
		transformLink.position = transformLink.rotation * new Vector3(0.0f, 0.0f, -distance) + focus;
		
		transformLink.LookAt(focus);	

		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			// On touch devices, any touch after the animation has begun sends presets without
			// keepMode to free orbit early.
			if(propn > 0 && !keepMode && Input.touchCount > 0)
			{
				mode = FREEMODE;
			} 		

			// Makes zooming have more effect when zoomed out and less when zoomed in
			iosZoomRatio = getTargetedDistance(followFirstBoats) / distance;
		}
		// Presets without keepMode become FREEMODE once fully animated, while activeMode still
		// names the preset.
		if (Mathf.Approximately (propn, 1f) && !keepMode)
			mode = FREEMODE;
	}



	//========================================================
	private Vector3 getTarget()
	{
		// Free-orbit focus for each currentTarget; boat targets sit 17 units above the boat
		// position, matching the boat presets.
		switch (currentTarget)
		{
		case TARGETCENTRE:
			return getAverageFirst(followFirstBoats);
		case TARGETCOURSE:
			return getAverageFirst(followFirstBoats);
		case TARGETBLUE:
			return stateLink.getBlueBoatPos() + new Vector3(0.0f, 17, 0.0f);
		case TARGETYELLOW:
			return stateLink.getYellowBoatPos() + new Vector3(0.0f, 17, 0.0f);
		case TARGETMARK:
			return getAverageFirst(followFirstBoats);
		case TARGETTARGET:
			// Falls back to the boat average when no target transform was given.
			return (targetModeFocus) ? targetModeFocus.position : getAverageFirst(followFirstBoats);
		default:
			return getAverageFirst(followFirstBoats);
		}
	}

	/// <summary>
	/// Acts only in random mode: it jumps to SIDE and clears the zoom offset.
	/// </summary>
	public void pingCamera()
	{
		if (random)
		{
			mode = SIDE;
			additiveDist = 0;
		}
	}

	private float getTargetDistance()
	{	
		// Base free-orbit distance for the current target, before LateUpdate adds additiveDist.
		float targDist = 0f;
		switch (currentTarget)
		{
		case TARGETCOURSE:
			targDist = coastlineViewHeight;
			break;
		case TARGETTARGET:
			if (targetModeFocus)
			{
				if (Input.GetAxis ("Mouse ScrollWheel") != 0f)
				{
					if (freeZoom)
						additiveDist = distance - getTargetedDistance (followFirstBoats);
					freeZoom = false;
				}
				// A two-finger touch also ends freeZoom, handing zoom over to pinch.
				if (Input.touchCount == 2)
					freeZoom = false;

				if (freeZoom)
				{
					if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
					{
						// While freeZoom lasts on touch devices, the ratio grows by a factor of
						// 1.2 per call up to zoomMax, which shortens the distance returned below.
						iosZoomRatio = Mathf.Clamp (iosZoomRatio * 1.2f, zoomMin, zoomMax);
						targDist = (stateLink) ? Mathf.Max(minDist, getTargetedDistance(followFirstBoats)*distanceMultiplier) : minDist + 20;
					}
					else 
						targDist = Mathf.Min (minDist, maxHeight);
				}
				else
					targDist = (stateLink) ? Mathf.Max(minDist, getTargetedDistance(followFirstBoats)*distanceMultiplier) : minDist + 20;

			}
			else 
				targDist = Mathf.Max(minDist, maxHeight); // max height should already agree with this no need for max statement

			break;
		case TARGETBLUE:
			goto case TARGETYELLOW;
		case TARGETYELLOW:
			// Boat targets use the same fixed 60 as the boat presets.
			targDist = 60;
			break;
		case TARGETMARK:
			goto default;
		case TARGETCENTRE:
			goto default;
		default:
			targDist = (stateLink) ? Mathf.Max(minDist, getTargetedDistance(followFirstBoats)*distanceMultiplier) : minDist + 20;    		
			break;
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			// Pinch scales the ratio, and the distance is divided by it but never goes below
			// minDist. targDist 600 with ratio 2 gives 300, so spreading the fingers moves the
			// camera closer.
			iosZoomRatio = Mathf.Clamp (iosZoomRatio *= GetPinchRatio (), zoomMin, zoomMax);
			return Mathf.Max (targDist / iosZoomRatio, minDist);
		}

		return targDist;
	}
	
	//========================================================
	// Touch support functions
	//--------------------------------------------------------
	
	Vector2 GetSwipe()
	{
		// Only a single touch counts, and only finger 0; any other touch or phase yields zero.
		Vector2 diff = Vector2.zero;
		if (Input.touchCount == 1)
		{
			foreach (Touch touch in Input.touches)
			{
				diff = Vector2.zero;
				// for for finger zero
				if (touch.fingerId == 0)
				{
					if( touch.phase == TouchPhase.Began )
					{
						lastSwipePos = touch.position;
					}
					
					// if the phase is Moved (finger drag) then calculate how far the finger has moved
					if ( touch.phase == TouchPhase.Moved )
					{
						// Moved reports the drag since the stored position and then advances it,
						// so the same movement is not counted twice.
						diff = touch.position - lastSwipePos;
						lastSwipePos = touch.position;
					}
					else if ( touch.phase == TouchPhase.Ended )
					{
						// Ended reports the remaining movement without updating the stored
						// position.
						diff = touch.position - lastSwipePos;
					}
				}
			}
		}
		return diff;
	}

	public float GetPinchRatio()
	{
        // Returns 1 unless two fingers are down. Otherwise it returns the new spread divided by
        // the previous one; e.g. going from 200 to 250 pixels gives 1.25.
        float ratio = 1;
        if (Input.touchCount == 2)
        {
			Touch touch1 = Input.GetTouch(0);
			Touch touch2 = Input.GetTouch(1);
			
			// if either finger first made contact with the screen, set last pinch distance carefully
			if( touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began )
			{
				// A new contact sets the baseline, so the first movement is measured against the
				// spread at contact.
				lastPinchDist = Vector2.Distance(touch1.position, touch2.position);
				pinching = true;
			}
			
			// if either finger is moving, calculate its new distance from the other one
			if ( touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved )
			{
				// Movement without a baseline, such as a pinch already under way, records one and
				// returns 1 this frame.
				if(!pinching)
				{
					lastPinchDist = Vector2.Distance(touch1.position, touch2.position);
					pinching = true;
				}
				else
				{
					pinchDist = Vector2.Distance(touch1.position, touch2.position);
					ratio = pinchDist / lastPinchDist;
					lastPinchDist = pinchDist;
				}
			}
			
			// if either finger has ended, stop pinching
			if ( touch1.phase == TouchPhase.Ended || touch2.phase == TouchPhase.Ended )
			{
				pinching = false;
			}
		}
		return ratio;
    }
    
	
	//========================================================
	// Angle Wrapping
	//--------------------------------------------------------
	
	// Clamp as an angle within a range.
	static float ClampAngle(float angle, float min, float max) 
	{
		// Wraps by a single turn before clamping: −370 becomes −10 and then clamps to the minimum,
		// which is 1 with the default limits.
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp(angle, min, max);
	}	

}
