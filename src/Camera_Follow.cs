using System;
using UnityEngine;


/// <summary>
/// Follows a group of boats picked by CameraFramer, easing focus, distance and angle toward the
/// group, and supports mouse orbit, pan and zoom around the focus point.
/// </summary>
public class Camera_Follow : CameraBehaviour
{

    
    private Quaternion targetAngle;

    private bool bLerpAngle = false;


    public int followTargets = 14;
	public float x, y;
	public float focusSpeed = 2f;
	public float panSpeed = 0.25f;
	public float distance = 10f;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
    public float minZoom = 50.0f;
    public float maxZoom = 4000.0f;
    public float zoomSpeed = 1.0f;
    public float yMinLimit = 15f;
	public float yMaxLimit = 89.5f;
	
	public bool doFocusPointRegrounding = true;
    public bool useTerrainClippingSuggestions = true;
	
	private float zoomFactor = 1f;
    private float guiZoomFactor = 1f;
    private float tanTheta;

    private float targetDist;
    private float targetX, targetY;
    private Vector3 targetFocus;

    private double[] clickGroundPt = new double[3];
    private bool draggingGroundPoint = false;
    public bool bLerpZero = true;
    public bool bScaleZero = false;

    protected float retargetSpeed = 0.75f;

    private Vector4 cameraLimits;
    private Vector3 localCameraOffset;

    private Vector3 cameraCenter;

    protected float groupRadius;
    public float lerpValue;

    public CTerrainObject terrain;

    public CameraFramer cameraInterfaceLink;

    private Vector3 position;

    public Camera_Follow(Camera cam, CTerrainObject terrain)
        : base(cam)
    {
        this.terrain = terrain;

        // Default focus and distance are used when no start focus is given; the orbit angles still
        // come from startRotation in Setup.
        focus.Set(444.7f, 122.5f, 328.4f);
        distance = 2000.0f;

        Setup();
    }

    public Camera_Follow(Camera cam, CTerrainObject terrain, Vector3 startPosition, Quaternion startRotation)
        : base(cam, startPosition, startRotation)
    {
        this.terrain = terrain;

        focus.Set(444.7f, 122.5f, 328.4f);
        distance = 2000.0f;

        Setup();
    }

    public Camera_Follow(Camera cam, CTerrainObject terrain, Vector3 startPosition, Vector3 startFocus) : base(cam, startPosition, startFocus)
    {
        this.terrain = terrain;

        Vector3 dist = startFocus - startPosition;
        focus = startFocus;
        // Distance is derived from the two points, so equal start position and focus give a
        // distance of zero until UpdateCam clamps it to minZoom.
        distance = dist.magnitude;

        Setup();
    }

    /// <summary>
    /// Restarts the eased transition from lerpValue 0, so the next frames pull the focus back
    /// toward the group centre.
    /// </summary>
    public void setRetarget()
    {
        lerpValue = 0;
        bLerpZero = true;
        bScaleZero = true;
    }

    public void setTargetAngle(Quaternion newAngle)
    {
        bLerpAngle = true;
        // Pitch is read as -180..180 and clamped before storing, so a target angle below yMinLimit
        // still ends the transition at a legal pitch.
        newAngle = Quaternion.Euler(Mathf.Clamp(Mathf.Repeat(newAngle.eulerAngles[0] + 180f, 360f) - 180f, yMinLimit, yMaxLimit), newAngle.eulerAngles[1], newAngle.eulerAngles[2]);
        targetAngle = newAngle;
        bLerpZero = true;
        lerpValue = 0f;
    }

    protected void Setup()
    {
        Vector3 angles = startRotation.eulerAngles;
        x = targetX = angles.y;
        y = targetY = angles.x;
        // Half the vertical field of view is used, so at 60 degrees tanTheta is tan(30) or about
        // 0.577; the pan factor scales with it.
        tanTheta = Mathf.Tan(cam.fieldOfView / 2f * Mathf.Deg2Rad);
        targetDist = distance;
        targetFocus = focus;

        cameraInterfaceLink = CameraFramer.Instance;
	}

    private void getCameraInterfaceValues()
    {
            // The framer fills in centre, radius and limits for the first followTargets boats; all
            // three out values are overwritten every call.
            cameraInterfaceLink.getListBounds(out cameraCenter, out groupRadius, out cameraLimits, followTargets);
            
    }

    private Vector3 withinBounds(Vector3 thisVector, Vector4 theseBounds)
    {
        float radius = (new Vector2(theseBounds.x, theseBounds.z) - new Vector2(theseBounds.y, theseBounds.w)).magnitude /2;
        // With the radius forced to zero, any vector away from the centre is snapped onto the
        // centre.
        radius = 0; //Temp to turn off wonky panning stuff.
        Vector3 center = new Vector3((theseBounds.x + theseBounds.y) /2, 0 , (theseBounds.z + theseBounds.w) /2);
        if ((thisVector - center).magnitude > radius)
            return (center + (thisVector - center).normalized * (radius));
        return (thisVector);
    }

    public override Vector3 camTarget()
    {
        return focus;    
    }

    public override bool RecieveGUIZoom(float zoomIn)
    {
        guiZoomFactor = zoomIn;
        return true;
    }


    public override bool ReceiveMouseButton(int mb, MouseButtonAction action)
    {
        if (!(Input.GetMouseButtonDown(mb) || Input.GetMouseButton(mb)))
            return false;

        // Left button held, or right button held with left Control, orbits; right button alone
        // pans.
        if ((Input.GetKey(KeyCode.LeftControl) && (mb == 1 && action == MouseButtonAction.HELD)) ||
            (mb == 0 && action == MouseButtonAction.HELD))
        {
            if (InputManager.Instance.mouseFree())
            {
                // Orbit camera.
                targetX += InputX(xSpeed);
                // Mouse up lowers targetY; the pitch is clamped only later in UpdateCam.
                targetY -= InputY(ySpeed);
            }
        }
        else if (mb == 1 && action == MouseButtonAction.HELD)
        {
            // Pan the camera.
            float inputX = -0.1f * Input.GetAxis("Mouse X");
            float inputY = -0.1f * Input.GetAxis("Mouse Y");
            if (draggingGroundPoint && (inputX != 0 || inputY != 0))
            {
                // If we are tracking the ground, check the ground to see where it's
                // moved to and update the focus and target focus accordingly.
                Ray pickRay = cam.ScreenPointToRay(Input.mousePosition);
                if (pickRay.direction.y < -0.1f)
                {
                    // The ray is intersected with the horizontal plane at the height stored on
                    // click, so the ground point stays under the cursor while dragging.
                    double pickDist = (clickGroundPt[1] - pickRay.origin.y) / pickRay.direction.y;
                    if (pickDist > 0)   // It should always do this.  If (y<-0.1) then ((Y - Y0) / direction.y) < 0 => pickDist > 0.
                    {
                        double newX = pickRay.origin.x + pickDist * pickRay.direction.x;
                        double newZ = pickRay.origin.z + pickDist * pickRay.direction.z;
                        // Focus moves opposite to how far the picked point slid, which keeps the
                        // clicked point fixed under the mouse.
                        focus.x = (float)(focus.x - (newX - clickGroundPt[0]));
                        focus.z = (float)(focus.z - (newZ - clickGroundPt[2]));
                        targetFocus.x = focus.x;
                        targetFocus.z = focus.z;
                    }
                }
            }
            else
            {
                // Hack solution:

                // Panning "factor" is what converts the mouse movement (in pixels) into a movement
                // of the camera target point across the terrain.  It's a somewhat hacky linear
                // function of the distance from the camera.
                float factor = panSpeed * distance * tanTheta;

                // Screen motion is rotated by camera yaw so that dragging up always moves along
                // the view direction on the ground plane.
                float yawRad = (this.camTrans.eulerAngles.y * Mathf.Deg2Rad);

                // Projects into X/Z space, containing 
                float localMovementX = inputX * 0.3f;
                float localMovementZ = inputY;

                this.targetFocus.x += factor * (localMovementX * Mathf.Cos(yawRad) + localMovementZ * Mathf.Sin(yawRad));
                this.targetFocus.z += factor * (-localMovementX * Mathf.Sin(yawRad) + localMovementZ * Mathf.Cos(yawRad));
            }
        }

        // Keep track of the terrain point under the mouse when clicking.
        if (mb == 1 && action == MouseButtonAction.DOWN)
        {
            draggingGroundPoint = false;
            Ray pickRay = cam.ScreenPointToRay(Input.mousePosition);
            // Rays at or above about 6 degrees below horizontal are ignored, since they meet the
            // plane far away or never.
            if (pickRay.direction.y < -0.1f)
            {
                double pickDist = (double)(focus.y - pickRay.origin.y) / (double)pickRay.direction.y;
                if (pickDist > 0)   // It should always do this.  If (y<-0.1) then ((Y - Y0) / direction.y) < 0 => pickDist > 0.
                {
                    draggingGroundPoint = true;
                    clickGroundPt[0] = pickRay.origin.x + pickDist * pickRay.direction.x;
                    clickGroundPt[1] = focus.y;
                    clickGroundPt[2] = pickRay.origin.z + pickDist * pickRay.direction.z;
                }
            }
        }
        return true;
    }

	public override void UpdateCam()
    {

        // Nothing moves without an active race; the race clock is needed below for the time step.
        if (StateController.Instance.getActiveYachtRace() == null)
            return;

        if (cameraInterfaceLink)
        {
            if (bLerpZero)
            {
                getCameraInterfaceValues();
                // During a transition the focus eases toward the group centre; otherwise it snaps
                // to it every frame, so pan changes to targetFocus do not last.
                targetFocus = Vector3.Lerp(targetFocus, cameraCenter, lerpValue);
            }
            else
            {
                localCameraOffset = Vector3.zero;
                getCameraInterfaceValues();
                targetFocus = cameraCenter;
            }
        }
        else
           cameraInterfaceLink = CameraFramer.Instance;

        // zoomFactor is not reset here, so a scroll value keeps zooming every frame until the next
        // ReceiveMouseScroll call sets it back.
        if (zoomFactor != 1.0f)
            targetDist = targetDist * zoomFactor;
        if (guiZoomFactor != 1.0f)
        {
            targetDist = targetDist * guiZoomFactor;
            // GUI zoom is applied once and then cleared.
            guiZoomFactor = 1.0f;
        }
        targetDist = Mathf.Clamp(targetDist, minZoom, maxZoom);

        targetY = ClampAngle(targetY, yMinLimit, yMaxLimit);
        x = targetX;
        y = targetY;
        distance = targetDist;

        // Focus on a certain quantity of the desired term, when they are close to each other.
        focus = Vector3.Lerp(focus, targetFocus, focusSpeed * Mathf.Clamp01(Mathf.Max(Time.deltaTime, StateController.Instance.getActiveYachtRace().RaceTimeLink.raceDeltaTime)));

        Quaternion rotation = Quaternion.Euler(y, x, 0);

        if (bLerpZero && bLerpAngle)        // clamp x with lerp, and angle
        {
            // Rotation is blended toward the target angle and written back into targetX and
            // targetY, so the orbit state keeps what the blend reached.
            rotation = Quaternion.Lerp(rotation, targetAngle, lerpValue);

            targetX = rotation.eulerAngles.y;
            targetY = ClampAngle(rotation.eulerAngles.x, yMinLimit, yMaxLimit);

        }

        // The camera sits distance units behind the focus along the view, shifted sideways by
        // frameOffset times distance.
        position = rotation * new Vector3(0.0f, 0.0f, -distance) + focus + (camTrans.right * distance * (cameraInterfaceLink ? cameraInterfaceLink.frameOffset : 0f));
        
        if (bLerpZero)          // lerping scale
		{
			// lerpValue grows by about retargetSpeed per second and is clamped to 1, ending the
			// transition after roughly 1.33 seconds at 0.75.
			lerpValue = Mathf.Clamp01(lerpValue + Mathf.Clamp01(Mathf.Max(Time.deltaTime, StateController.Instance.getActiveYachtRace().RaceTimeLink.raceDeltaTime)) * retargetSpeed);
            if (cameraInterfaceLink)
            {
                if (groupRadius < 10)
                    groupRadius = 10;
                
                // The target distance is three times the group radius, for example radius 200
                // gives 600.
                distance = Mathf.Lerp(distance, groupRadius*3, lerpValue);
                targetDist = distance;

                position = rotation * new Vector3(0.0f, 0.0f, -distance) + focus + (camTrans.right * distance * CameraFramer.Instance.frameOffset);
            }

            camTrans.position = Vector3.Lerp(camTrans.position, position, lerpValue);
            camTrans.rotation = Quaternion.Lerp(camTrans.rotation, rotation, lerpValue);

            if (lerpValue >= 1)
            {
                bLerpZero = false;
                bLerpAngle = false;
            }
        }
        else
		{
            // When not pointing / transitioning, the camera can simply
            // be positioned with no clamping.
            camTrans.rotation = rotation;
            camTrans.position = position;
		}

        // Add clipping strategy suggestions.
        if (useTerrainClippingSuggestions && terrain != null)
        {
            // Assume focus at 0-height sea plane...find a radius that would include almost all on-screen
            // terrain in that plane.

            float cameraHeight = position.y;

            float nearClip = 1.0f;
            float halfFOVRad = 0.5f * cam.fieldOfView * Mathf.Deg2Rad;
            float cosTheta = Mathf.Cos(halfFOVRad);

            // Horizon distance on a sphere of radius 6,380,000: at 100 m height this is about
            // 35,700 units.
            float farClip = cameraHeight < 0 ? 20000.0f : (float)Math.Sqrt(2.0 * cameraHeight * 6380000.0 + cameraHeight * cameraHeight);

            // Slightly improved farClip estimate...
            float seaLevel = -20;
            Ray screenTop = cam.ViewportPointToRay(new Vector3(0.5f, 1.0f, 0.0f));
            // Where the top-centre ray meets a plane 20 below sea level; a ray pointing upward
            // gives a negative value and keeps the horizon estimate.
            float seaPlaneIntercept = (seaLevel - cameraHeight) / screenTop.direction.y;
            seaPlaneIntercept *= cosTheta;       // Account for fairly large error on the edge of the viewport.
            if (seaPlaneIntercept > 0 && seaPlaneIntercept < farClip)
                farClip = seaPlaneIntercept;

            cam.nearClipPlane = nearClip;
            cam.farClipPlane = farClip;
        }
    }

    /// <summary>
    /// Runs after UpdateCam so the near plane is set from the camera position of this frame.
    /// </summary>
    public override void LateUpdateCam()
    {
        if (terrain == null)
            return;

        // if the camera is below ground, that need is less, so use the terrain mesh to determine an even closer clip plane (gives best quality)

        float dist;

        float camY = this.cam.transform.position.y;

        float nearClip = cam.nearClipPlane;
        float farClip = cam.farClipPlane;
        float halfFOVRad = 0.5f * cam.fieldOfView * Mathf.Deg2Rad;
        float cosTheta = Mathf.Cos(halfFOVRad);

        // get the min height (or max depth) of the drawn quads - query of clippable quads should be less intensive than a terrain height query
        float minObjectOrGroundClip = terrain.GetNearClipOfDrawnQuads();
        // Terrain only raises the near plane, and only while it stays under the far plane.
        if (minObjectOrGroundClip > nearClip && minObjectOrGroundClip < farClip)
            nearClip = minObjectOrGroundClip;

        float seaLevel = 0.0f;
        // Assume focus at 0-height sea plane...find a radius that would include almost all on-screen
        if (camY > seaLevel)
        {
            // can intersect ocean, so constrain FOV by intersectino with ocean

            Ray screenMiddleBottom = cam.ViewportPointToRay(new Vector3(0.5f, 0.0f, 0.0f));
            // The bottom-centre ray is used because it hits the sea nearest the camera.
            dist = (seaLevel - camY) / screenMiddleBottom.direction.y;
            dist *= cosTheta;       // Account for fairly large error on the edge of the viewport.
            if (dist > 0 && dist < nearClip)
                nearClip = dist;
        }

        // be conservative - never make the near clip plane too large, or you will clip rendering of things like helicopter tail, etc
        nearClip = Mathf.Min(cam.transform.position.y / 2, nearClip);

        cam.nearClipPlane = nearClip;
        
    }

    public void MoveFocus(float dx, float dy)
    {
    }
	
    public override bool ReceiveMouseScroll(float scrollValue)
    {
        // A positive scroll value shrinks distance: scroll 0.1 with zoomSpeed 1 gives a factor of
        // 0.9 per frame.
        zoomFactor = 1.0f - scrollValue * zoomSpeed;
        return true;
    }
}
