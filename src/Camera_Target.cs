/*
 * Orbits a camera around a ground focus point. Input handlers edit a requested yaw, pitch,
 * distance and focus, and LateUpdateCam clamps and applies them once per frame. Left drag, or
 * right drag with left Control held, rotates the view. A plain right drag pans, either by dragging
 * a grabbed ground point or by a screen-relative offset, and scroll and GUI multipliers zoom.
 * setRetarget hands over a Transform to follow, and LateUpdateCam eases focus, distance and pose
 * toward it until lerpValue passes 1, then sets the pose directly. Clip planes are set from the
 * camera height when terrain clipping suggestions are on and a terrain is assigned.
 */
using UnityEngine;
using System;

public class Camera_Target : CameraBehaviour
{
	protected float targetDistance = 20.0f;

	//new variables
	public Transform target;
	public Collider targetCollider;
	public int followTargets = 8;
	public float focusSpeed = 2.0f;
	protected float retargetSpeed = 0.75f;
	public float panSpeed = 0.25f;
	public float distance = 10.0f;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
	public float minZoom = 10.0f;
	public float maxZoom = 4000.0f;
	public float zoomSpeed = 1.0f;
	public float yMinLimit = 5.0f;
	public float yMaxLimit = 89.5f;
	/// <summary>
	/// Multiplier applied to targetDist on every LateUpdateCam until ReceiveMouseScroll replaces
	/// it; a scroll of 0 restores 1 and stops zooming.
	/// </summary>
	private float zoomFactor = 1.0f;
	private float guiZoomFactor = 1.0f;

	//private
	private float tanTheta;
	private float targetDist;
	private float targetX;
	private float targetY;
	public float x, y;
	private Vector3 targetFocus;
	private Vector3 position;

	/// <summary>
	/// Set when a right press lands on the focus plane; while true, right drags move the focus so
	/// the grabbed point stays under the cursor.
	/// </summary>
	private bool draggingGroundPoint = false;
	private double[] clickGroundPt = new double[3];
	public bool doFocusPointRegrounding = true;

	public bool useTerrainClippingSuggestions = true;

    Vector4 cameraLimits;

    // Reorientation of model/fitting card
    Vector3 localCameraOffset;
    Vector3 cameraCenter;

    // If the cameraFraming script is retargeted the camera target will lerp back after the frame is finished
    // This is used to toggle this behaviour
    public bool bLerpZero = true;
    public bool bScaleZero = false;
    public float lerpValue = 0.0f;

    public CTerrainObject terrain;
    public CameraFramer cameraInterfaceLink;

	public Camera_Target(Camera cam, CTerrainObject terrain) : base(cam)
	{
		this.terrain = terrain;

		//use zero point on y=0 plane as focus pt
		float groundYDist = -cam.transform.position.y / cam.transform.forward.y;
		// Focus is where the forward ray meets the y = 0 plane: a camera at height 100 with
		// forward.y = -0.5 gives groundYDist 200, so the focus lies 200 units ahead and distance
		// becomes 200.
		focus = cam.transform.position + cam.transform.forward * groundYDist;

		distance = (focus - cam.transform.position).magnitude;

		Setup();
	}

	public Camera_Target(Camera cam, CTerrainObject terrain, Vector3 startPosition, Quaternion startRotation) : base(cam, startPosition, startRotation)
	{
		this.terrain = terrain;

        focus.Set(444.7f, 122.5f, 328.4f);
        distance = 2000;

        Setup();
	}

	public Camera_Target(Camera cam, CTerrainObject terrain, Vector3 startPosition, Vector3 startFocus) : base(cam, startPosition, startFocus)
	{
		this.terrain = terrain;

        Vector3 vectorBetween = startFocus - startPosition;

        focus = startFocus;
		distance = vectorBetween.magnitude;

		Setup();
	}

    public void setRetarget(Transform newTarget, Collider thisCollider)
    { 
        target = newTarget;
        targetCollider = thisCollider;
        // With a collider, zoom limits scale to its bounds: extents of (3, 4, 0) have length 5,
        // giving minZoom 6 and targetDistance 10. A null collider keeps the previous values.
        if (thisCollider)
        {
            // Dynamically create Zoom interface for framing things
            minZoom = thisCollider.bounds.extents.magnitude * 1.2f;
            targetDistance = thisCollider.bounds.extents.magnitude * 2f;
        }
        lerpValue = 0.0f;
        bLerpZero = true;
        bScaleZero = true;
    }

	/// <summary>
	/// Seeds the requested angles from the inherited startRotation (Euler y as yaw, Euler x as
	/// pitch) and copies the current distance and focus, so the first LateUpdateCam does not jump;
	/// constructors must set focus and distance before calling it.
	/// </summary>
	protected void Setup()
	{
		Vector3 angles = startRotation.eulerAngles;

		x = targetX = angles.y;
		y = targetY = angles.x;

		// Tangent of half the vertical field of view, used to scale panning; a 60 degree view
		// gives about 0.577.
		tanTheta = Mathf.Tan(cam.fieldOfView/2 * Mathf.Deg2Rad);

		targetDist = distance;
		targetFocus = focus;

        cameraInterfaceLink = CameraFramer.Instance;
	}

	Vector3 withinBounds(Vector3 thisVector, Vector4 theseBounds)
	{
		float dist = (new Vector2(theseBounds.x, theseBounds.z)
						- new Vector2(theseBounds.y, theseBounds.w)).magnitude / 2f;
		dist = 0f;
		Vector3 center = new Vector3((theseBounds.x + theseBounds.y) / 2, 0, (theseBounds.z + theseBounds.w) / 2);

		if ((thisVector - center).magnitude > dist)
		{
			return center + ((thisVector - center).normalized * dist);
		}
		else
		{
            return thisVector;
		}
	}

    /// <summary>
    /// Eases a point toward a circle centred at y = 0 between corners (x, z) and (y, w), with
    /// radius half the corner-to-corner length; bounds (0, 100, 0, 100) give centre (50, 0, 50) and
    /// radius about 70.7.
    /// </summary>
    Vector3 softWithinBounds(Vector3 thisVector, Vector4 theseBounds)
    {
        float dist = (new Vector2(theseBounds.x, theseBounds.z)
                        - new Vector2(theseBounds.y, theseBounds.w)).magnitude / 2f;
        Vector3 center = new Vector3((theseBounds.x + theseBounds.y) / 2, 0, (theseBounds.z + theseBounds.w) / 2);

        if ((thisVector - center).magnitude > dist)
        {
            // Each call moves a fraction of the way to the edge: the larger delta time, clamped to
            // 0..1, times 3, which Vector3.Lerp caps at 1; a delta of 0.02 moves it 6%.
            return Vector3.Lerp(thisVector, center + ((thisVector - center).normalized * dist), Mathf.Clamp01(Mathf.Max(Time.deltaTime, StateController.Instance.getActiveYachtRace().RaceTimeLink.raceDeltaTime)) * 3.0f);
        }
        else
        {
            return thisVector;
        }
    }

	public virtual Vector3 idealPosition()
	{
		return Vector3.zero;
	}

	public override Vector3 camTarget()
	{
		return focus;
	}

    // Update is called once per frame
    public override void LateUpdateCam()
    {
        if (StateController.Instance.getActiveYachtRace() == null)
            return;

	    // Check if a target has been set
	    if (cameraInterfaceLink != null && target != null)
	    {
            // While blending, targetFocus moves the current lerpValue fraction toward the target;
            // since lerpValue also grows, it closes in faster, and after blending it tracks the
            // target exactly.
            if (bLerpZero)
            { 
		        targetFocus = Vector3.Lerp(targetFocus, target.position, lerpValue);
		    }
            else
            { 
                targetFocus = target.position;
            }
            
        }
        else
        {
            cameraInterfaceLink = CameraFramer.Instance;
        }

        if (zoomFactor != 1)
        {
            targetDist = targetDist * zoomFactor;
        }

        if (guiZoomFactor != 1)
        {
            targetDist = targetDist * guiZoomFactor;
            guiZoomFactor = 1;
        }

		// Clamping follows zoom, so neither scroll nor GUI zoom can leave minZoom..maxZoom;
		// requested angles are then applied with no smoothing.
		targetDist = Mathf.Clamp(targetDist, minZoom, maxZoom);
		targetY = ClampAngle(targetY, yMinLimit, yMaxLimit);
		x = targetX;
		y = targetY;
		distance = targetDist;

		//dt is the time period which we use to do interpolation/convergence over time for this frame
        float dt = Mathf.Clamp01(Mathf.Max(Time.deltaTime, StateController.Instance.getActiveYachtRace().RaceTimeLink.raceDeltaTime));
		 
		//pan/center:
        focus = targetFocus;

		//translation:
		Quaternion rotation = Quaternion.Euler(y, x, 0);
		position = rotation * new Vector3(0, 0, -distance) + focus;

        if (bLerpZero)
        {
            // dt is the larger of frame and race delta time, clamped to 0..1; at retargetSpeed
            // 0.75 the blend ends after about 1.33 seconds.
            lerpValue += dt * retargetSpeed;
            if (cameraInterfaceLink != null)
            {
                // Distance eases toward targetDistance and is written back to targetDist so later
                // zooming continues from it; frameOffset shifts the camera sideways by that
                // fraction of the distance.
                distance = Mathf.Lerp(distance, targetDistance, lerpValue);
                targetDist = distance;
                position = rotation * new Vector3(0, 0, -distance) + focus + camTrans.right * distance * CameraFramer.Instance.frameOffset;

            }
            camTrans.position = Vector3.Lerp(camTrans.position, position, lerpValue);
            camTrans.rotation = Quaternion.Lerp(camTrans.rotation, rotation, lerpValue);

            if (lerpValue > 1)
            {
                bLerpZero = false;
            }
        }
        else
        {
            camTrans.rotation = rotation;
            camTrans.position = position + camTrans.right * distance * (cameraInterfaceLink != null ? cameraInterfaceLink.frameOffset : 0f);
        }

        if (useTerrainClippingSuggestions && terrain != null)
        {
            float camY = position.y;

            float suggestedNear = 1;
            float halfFOVRad = 0.5f * cam.fieldOfView * Mathf.Deg2Rad;
            float cfov = Mathf.Cos(halfFOVRad);

            // Below y = 0 the far plane is a fixed 20000; otherwise it is sqrt(2*camY*K +
            // camY*camY) with K the sum of the two constants, about 35735 for camY = 100.
            float farClip = camY < 0 ? 20000f : (float)System.Math.Sqrt(2 * camY * (6371000.0 + 14000.0) + camY * camY);
            float guessMinH = -20f;
            //this is to fix the fact our earth surface is considerably lower (beyond max terrain height) than so lets clamp the max far view up from the frustum farthest side
            Ray cameraFarRay = cam.ViewportPointToRay(new Vector3(0.5f, 1, 0));
            // The top-centre ray meets y = guessMinH at a positive distance only when pointing
            // down; the cosine factor gives its length along the view axis. With camY 100 and
            // direction.y -0.1 that is 1200, then about 1039.
            float flatDist = (guessMinH - camY) / cameraFarRay.direction.y;
            flatDist *= cfov;   //scale up to get a true facing camera distance
            if (flatDist > 0 && flatDist < farClip)
                farClip = flatDist;

            cam.nearClipPlane = suggestedNear;
            cam.farClipPlane = farClip;
        }
    }

	public override void UpdateCam()
	{
	}

    /// <summary>
    /// Tightens the near plane: it rises to the terrain's reported distance when that lies inside
    /// the current range, drops to where the bottom view edge meets y = 0 if nearer, and is capped
    /// at half the camera height.
    /// </summary>
    void lateUpdateTerrain()
    {
        if (terrain == null)
            return;

        float flatDist;
        float camY = cam.transform.position.y;
        float nearPlane = cam.nearClipPlane;
        float farClip = cam.farClipPlane;
        float halfFOVRad = 0.5f * cam.fieldOfView * Mathf.Deg2Rad;
        float cfov = Mathf.Cos(halfFOVRad);
        float renderedGeometry = terrain.GetNearClipOfDrawnQuads();
        if (renderedGeometry > nearPlane && renderedGeometry < farClip)
            nearPlane = renderedGeometry;

        float guessMinH = 0f;
        if (camY > guessMinH)
        {
            Ray cameraFarRay = cam.ViewportPointToRay(new Vector3(0.5f, 0, 0));
            flatDist = (guessMinH - camY) / cameraFarRay.direction.y;
            flatDist *= cfov;   //scale up to get a true facing camera distance
            if (flatDist > 0 && flatDist < nearPlane)
                nearPlane = flatDist;
        }

        nearPlane = Mathf.Min(cam.transform.position.y / 2f, nearPlane);

        cam.nearClipPlane = nearPlane;
    }  
		
	/// <summary>
	/// Called to move the focus point using mouse movement (relative): shift the right and up dir values a distance based on movment in screen space
	/// </summary>
	/// <param name="dx">Horizontal shift in viewport space</param>
	/// <param name="dy">Vertical shift in viewport space</param>
	public void MoveFocus(float dx, float dy)
	{
		// Projects the focus to viewport space, displaces it, casts a ray back and intersects the
		// horizontal plane at the focus height; the focus moves opposite to that hit's offset, and
		// targetFocus is synced.
		Vector3 vpFocus = cam.WorldToViewportPoint(focus);

		//shift viewpoint for right dir
		vpFocus.x -= dx;
		// Vertical shift scales with the sine of pitch: full when looking straight down, about
		// 0.09 at 5 degrees.
		vpFocus.y -= dy * Mathf.Sin(y * Mathf.Deg2Rad);

		Ray camray = cam.ViewportPointToRay(vpFocus);

		double surfaceHit = ((double)focus.y - (double)camray.origin.y) / (double)camray.direction.y;
		if (surfaceHit > 0)
		{
			double xPt, yPt;
			xPt = camray.origin.x + surfaceHit * camray.direction.x;
			yPt = camray.origin.z + surfaceHit * camray.direction.z;

			focus.x -= (float)(xPt - focus.x);
			focus.z -= (float)(yPt - focus.z);
            targetFocus.x = focus.x;
            targetFocus.z = focus.z;
		}

		CameraFramer.raceBounds(followTargets, out cameraCenter, out float groupRadius, out cameraLimits);
		targetFocus = softWithinBounds(targetFocus, cameraLimits);	
	}

	public override bool RecieveGUIZoom(float zoomIn)
	{
		// Consumed once by the next LateUpdateCam; 0.5 halves the requested distance.
		guiZoomFactor = zoomIn;
		return true;
	}

	public override bool ReceiveMouseButton(int mb, MouseButtonAction action)
	{

		// && binds before ||, so the Control check applies to button 1 only; rotation is skipped
		// while the pointer is over a UI element.
		if ((Input.GetKey(KeyCode.LeftControl) && mb == 1 && action == MouseButtonAction.HELD) || mb == 0 && action == MouseButtonAction.HELD)
		{
			if (InputManager.Instance.mouseFree())
			{
				targetX += InputX(this.xSpeed);
				targetY -= InputY(this.ySpeed);
			}
		}
		else if (mb == 1 && action == MouseButtonAction.HELD)
		{
			float dx = -0.1f * Input.GetAxis("Mouse X");
			float dy = -0.1f * Input.GetAxis("Mouse Y");
			
			if(draggingGroundPoint && (dx != 0f || dy != 0f))
			{
				Ray camray = cam.ScreenPointToRay(Input.mousePosition);
				// Only rays pointing down by more than 0.1 are used, so near-horizontal rays
				// meeting the plane very far away are ignored.
				if(camray.direction.y < -0.1f)
				{
					double surfaceHit = (clickGroundPt[1] - (double)camray.origin.y) / (double)camray.direction.y;
					if(surfaceHit > 0)
					{
						double xPt, yPt;
						xPt = camray.origin.x + surfaceHit * camray.direction.x;
						yPt = camray.origin.z + surfaceHit * camray.direction.z;
						
						focus.x -= (float)(xPt - clickGroundPt[0]);
						focus.z -= (float)(yPt - clickGroundPt[2]);
                        targetFocus.x = focus.x;
                        targetFocus.z = focus.z;
					}
				}
			}
			else
			{      
				// Pan speed scales with distance and view width: 0.25 times 1000 times 0.577 gives
				// about 144 world units per input unit, rotated by camera yaw into world X and Z.
				float panOnDistanceRatio = this.panSpeed * this.distance * this.tanTheta;
				float rot = this.camTrans.eulerAngles.y * Mathf.Deg2Rad;

				float dtx = dx * 0.3f;
				float dty = dy;

				targetFocus.x += panOnDistanceRatio * (dtx * Mathf.Cos(rot) + dty * Mathf.Sin(rot));
				targetFocus.z += panOnDistanceRatio * (dtx * -Mathf.Sin(rot) + dty * Mathf.Cos(rot));
			}
		}

		// Records where the cursor ray meets the focus-height plane; the HELD branch uses it on
		// later frames.
		if (mb == 1 && action == MouseButtonAction.DOWN)
		{
			draggingGroundPoint = false;
			Ray camray = cam.ScreenPointToRay(Input.mousePosition);
			if(camray.direction.y < -0.1f)
			{
				double planeDist = ((double)focus.y - (double)camray.origin.y) / (double)camray.direction.y;
				if(planeDist > 0)
				{
					draggingGroundPoint = true;
					clickGroundPt[0] = camray.origin.x + planeDist * camray.direction.x;
					clickGroundPt[1] = (double)focus.y;
					clickGroundPt[2] = camray.origin.z + planeDist * camray.direction.z;
				}
			}
		}

		return true;
	}

	public override bool ReceiveMouseScroll(float scrollValue)
	{
		// 0.1 gives 0.9 per frame and -0.1 gives 1.1; a factor of 0 or less sends targetDist to
		// minZoom after clamping. Returning true ends dispatch to later receivers.
		zoomFactor = 1.0f - scrollValue * this.zoomSpeed;
		return true;
	}
}
