/*
 * Moves a camera toward a requested view, made of a focus point, a rotation and a distance, then
 * holds it there while mouse input orbits, pans and zooms. setCameraView or setRetarget zero
 * lerpValue and set bLerpZero; UpdateCam then raises lerpValue every frame and blends focus,
 * distance and rotation until lerpValue passes 1. After that, orbit input that moves targetX or
 * targetY more than movementThreshold degrees from the last transition angles calls
 * CameraManager.Instance.retargetCamera. The input handlers only write fields that UpdateCam reads
 * on later frames, and LateUpdateCam sets the near clip plane from terrain and sea level.
 */
using UnityEngine;



    
    public class Camera_Position : CameraBehaviour
    {

        
        private Quaternion targetAngle;

        /// <summary>
        /// Focus point the transition moves toward, not the camera position; the camera is placed
        /// distance units behind it.
        /// </summary>
        private Vector3 targetPosition;


        private bool bLerpAngle = false;

        /// <summary>
        /// Restarts the transition but keeps the previous targetAngle, targetPosition and
        /// targetDist, so UpdateCam eases again toward the last requested view.
        /// </summary>
        public void setRetarget()
        {
            lerpValue = 0;
            bLerpZero = true;
            bScaleZero = true;
        }

        /// <summary>
        /// newPosition becomes the focus to orbit around and newDistance the distance back from it;
        /// lerpValue 0 restarts the blend from the current view.
        /// </summary>
        public void setCameraView(Vector3 newPosition, Quaternion newAngle, float newDistance)
        {
            bLerpAngle = true;
            bLerpZero = true;
            targetAngle = newAngle;
            targetPosition = newPosition;
            // UpdateCam clamps targetDist to minZoom..maxZoom only after its lerp, so a request of
            // 5 is used unclamped for one frame and as 10 afterwards.
            targetDist = newDistance;
            lerpValue = 0f;
        }

        /// <summary>
        /// Degrees of yaw or pitch that orbit input may move targetX or targetY away from
        /// baseTargetX or baseTargetY before a retarget is requested.
        /// </summary>
        private float movementThreshold = 3f;
        private float baseTargetX;
        private float baseTargetY;
	    public float x, y;
        public float focusSpeed = 2f;
        public float panSpeed = 0.25f;
        public float distance = 10f;
        public float xSpeed = 250.0f;
        public float ySpeed = 120.0f;
        public float minZoom = 10.0f;
        public float maxZoom = 10000.0f;
        public float zoomSpeed = 1.0f;
        public float yMinLimit = 5f;
        public float yMaxLimit = 89.5f;
	
        public bool doFocusPointRegrounding = true;
        public bool useTerrainClippingSuggestions = true;
	
        private float zoomFactor = 1f;
        private float guiZoomFactor = 1f;
        /// <summary>
        /// Tangent of half the vertical field of view, computed once in Setup, so pan speed does
        /// not follow later field of view changes.
        /// </summary>
        private float tanTheta;

        private float targetDist;
        private float targetX, targetY;
        private Vector3 targetFocus;

        /// <summary>
        /// World x, y, z where the right-click ray met the horizontal plane at focus height;
        /// ground-drag panning keeps this point under the cursor.
        /// </summary>
        private double[] clickGroundPt = new double[3];
        private bool draggingGroundPoint = false;
        /// <summary>
        /// Starts true, so the first frames run the transition branch of UpdateCam even before
        /// setCameraView is called.
        /// </summary>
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
        
        /// <summary>
        /// Setup must run last because it copies focus and distance into the target fields.
        /// </summary>
        public Camera_Position(Camera cam, CTerrainObject terrain)
            : base(cam)
        {
            this.terrain = terrain;

            focus.Set(444.7f, 122.5f, 328.4f);
            distance = 2000.0f;

            Setup();
        }

        public Camera_Position(Camera cam, CTerrainObject terrain, Vector3 startPosition, Quaternion startRotation)
            : base(cam, startPosition, startRotation)
        {
            this.terrain = terrain;

            focus.Set(444.7f, 122.5f, 328.4f);
            distance = 2000.0f;

            Setup();
        }

        public Camera_Position(Camera cam, CTerrainObject terrain, Vector3 startPosition, Vector3 startFocus) : base(cam, startPosition, startFocus)
        {
            this.terrain = terrain;

            // For a start at (0,100,0) and a focus at (0,0,100) this gives a distance of about
            // 141.4.
            Vector3 dist = startFocus - startPosition;
            focus = startFocus;
            distance = dist.magnitude;

            Setup();
        }



        protected void Setup()
        {
            // startRotation comes from the base constructor; its yaw seeds x and targetX and its
            // pitch seeds y and targetY.
            Vector3 angles = startRotation.eulerAngles;
            x = targetX = angles.y;
            y = targetY = angles.x;
            tanTheta = Mathf.Tan(cam.fieldOfView / 2f * Mathf.Deg2Rad);
            targetDist = distance;
            targetFocus = focus;

            cameraInterfaceLink = CameraFramer.Instance;

        }

        private Vector3 withinBounds(Vector3 thisVector, Vector4 theseBounds)
        {
            float radius = (new Vector2(theseBounds.x, theseBounds.z) - new Vector2(theseBounds.y, theseBounds.w)).magnitude / 2;
            radius = 0; //Temp to turn off wonky panning stuff.
            Vector3 center = new Vector3((theseBounds.x + theseBounds.y) / 2, 0, (theseBounds.z + theseBounds.w) / 2);
            if ((thisVector - center).magnitude > radius)
                return (center + (thisVector - center).normalized * (radius));
            return (thisVector);
        }

        public override Vector3 camTarget()
        {
            return focus;    
        }

	public override void UpdateCam ()
		{

            if (bLerpZero)
            {
                // The step is the larger of frame time and race delta time, capped at 1, times
                // 0.75; at 60 fps lerpValue gains 0.0125 per frame and passes 1 after about 80
                // frames. Because each lerp below covers a growing fraction of the remaining gap,
                // the approach speeds up toward the end.
                lerpValue += Mathf.Clamp01(Mathf.Max(Time.deltaTime, StateController.Instance.getActiveYachtRace().RaceTimeLink.raceDeltaTime)) * retargetSpeed;
		
                targetY = ClampAngle(targetY, yMinLimit, yMaxLimit);
                x = targetX;
                y = targetY;
                
                
                Quaternion rotation = Quaternion.Euler(y, x, 0);
                // The slerped result is written back into targetX and targetY, so the next frame
                // starts from here; pitch stays within yMinLimit..yMaxLimit, 5 to 89.5 by default.
                rotation = Quaternion.Slerp(rotation, targetAngle, lerpValue);
                targetX = rotation.eulerAngles.y;
                targetY = ClampAngle(rotation.eulerAngles.x, yMinLimit, yMaxLimit);

                // Recording these angles lets the hold branch measure how far orbit input has
                // moved since the transition.
                baseTargetX = targetX;
                baseTargetY = targetY;

                focus = Vector3.Lerp(focus, targetPosition, lerpValue);
                distance = Mathf.Lerp(distance, targetDist, lerpValue);

                // The camera rotation is eased separately, and the position below uses this eased
                // rotation rather than the slerped one.
                cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, rotation, lerpValue);

                // Places the camera distance units behind focus along its own forward axis, then
                // shifts it sideways by distance times the CameraFramer frameOffset, or by nothing
                // when there is no CameraFramer.
                position = cam.transform.rotation * new Vector3(

                    0.0f,
                    0.0f,
                    -distance) +
                    focus + (camTrans.right * distance * (cameraInterfaceLink ? cameraInterfaceLink.frameOffset : 0f));

                cam.transform.position = position;
            }
            else
            {
                // Example: baseTargetX 30 and targetX 34 differ by 4, which is more than the
                // default 3, so a retarget is requested.
                if (Mathf.Abs(baseTargetX - targetX) > movementThreshold || Mathf.Abs(baseTargetY - targetY) > movementThreshold)
                {
                    CameraManager.Instance.retargetCamera();
                }

                // Distance snaps to targetDist with no easing here, and the position keeps the
                // current rotation.
                distance = targetDist;

                position = cam.transform.rotation * new Vector3(

                    0.0f,
                    0.0f,
                    -distance) +
                    focus + (camTrans.right * distance * (cameraInterfaceLink ? cameraInterfaceLink.frameOffset : 0f));

                cam.transform.position = position;

            }



            // Unlike guiZoomFactor, zoomFactor is not reset, so it multiplies targetDist on every
            // frame until ReceiveMouseScroll writes a new value.
            if (zoomFactor != 1.0f)
                targetDist = targetDist * zoomFactor;
            if (guiZoomFactor != 1.0f)
            {
                targetDist = targetDist * guiZoomFactor;
                guiZoomFactor = 1.0f;
            }
            targetDist = Mathf.Clamp(targetDist, minZoom, maxZoom);

          

            
            // The test is strictly greater than 1, and lerpValue is never clamped, so it can go
            // beyond 1; Lerp and Slerp clamp t to 1.
            if (lerpValue > 1)
            {
                bLerpZero = false;
            }
        }


    /// <summary>
    /// Stores a multiplier that the next UpdateCam applies once to targetDist.
    /// </summary>
    public override bool RecieveGUIZoom(float zoomIn)
    {
        guiZoomFactor = zoomIn;
        return true;
    }


    public override bool ReceiveMouseButton(int mb, MouseButtonAction action)
    {
        // Returns false only when the button is neither pressed this frame nor held; every other
        // path returns true.
        if (!(Input.GetMouseButtonDown(mb) || Input.GetMouseButton(mb)))
            return false;

        // Orbit runs on a held left button, or on a held right button with left Control down.
        if ((Input.GetKey(KeyCode.LeftControl) && (mb == 1 && action == MouseButtonAction.HELD)) ||
            (mb == 0 && action == MouseButtonAction.HELD))
        {
            if (InputManager.Instance.mouseFree())
            {
                // Orbit camera.
                targetX += InputX(xSpeed);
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
                // Only rays that point clearly downward give a usable hit on the plane at the
                // clicked height.
                if (pickRay.direction.y < -0.1f)
                {
                    double pickDist = (clickGroundPt[1] - pickRay.origin.y) / pickRay.direction.y;
                    if (pickDist > 0)   // It should always do this.  If (y<-0.1) then ((Y - Y0) / direction.y) < 0 => pickDist > 0.
                    {
                        double newX = pickRay.origin.x + pickDist * pickRay.direction.x;
                        double newZ = pickRay.origin.z + pickDist * pickRay.direction.z;
                        // Moves focus against the ground point's drift so the clicked spot stays
                        // under the cursor; focus height does not change.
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

                // Example: panSpeed 0.25, distance 2000 and a 60 degree field of view give a
                // factor of about 288.7 world units per unit of input.
                float yawRad = (this.camTrans.eulerAngles.y * Mathf.Deg2Rad);

                // Projects into X/Z space, containing 
                float localMovementX = inputX * 0.3f;
                float localMovementZ = inputY;

                // Rotates the screen-space movement by the camera yaw into world x and z.
                this.targetFocus.x += factor * (localMovementX * Mathf.Cos(yawRad) + localMovementZ * Mathf.Sin(yawRad));
                this.targetFocus.z += factor * (-localMovementX * Mathf.Sin(yawRad) + localMovementZ * Mathf.Cos(yawRad));
            }
        }

        // Keep track of the terrain point under the mouse when clicking.
        if (mb == 1 && action == MouseButtonAction.DOWN)
        {
            // Cleared on each right-click, so a ray that misses the plane falls back to
            // factor-based panning.
            draggingGroundPoint = false;
            Ray pickRay = cam.ScreenPointToRay(Input.mousePosition);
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


    /// <summary>
    /// Starts from the current clip planes, raises the near plane to the terrain's value, lowers it
    /// to the sea hit, then caps it at half the camera height.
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
        // The terrain value is taken only if it lies strictly between the current near and far
        // planes.
        if (minObjectOrGroundClip > nearClip && minObjectOrGroundClip < farClip)
            nearClip = minObjectOrGroundClip;

        float seaLevel = 0.0f;
        // Assume focus at 0-height sea plane...find a radius that would include almost all on-screen
        if (camY > seaLevel)
        {
            // can intersect ocean, so constrain FOV by intersectino with ocean

            Ray screenMiddleBottom = cam.ViewportPointToRay(new Vector3(0.5f, 0.0f, 0.0f));
            // Example: camera at y 100 with a ray direction y of -0.5 gives 200, and a 60 degree
            // field of view scales that to about 173.2.
            dist = (seaLevel - camY) / screenMiddleBottom.direction.y;
            dist *= cosTheta;       // Account for fairly large error on the edge of the viewport.
            if (dist > 0 && dist < nearClip)
                nearClip = dist;
        }

        // be conservative - never make the near clip plane too large, or you will clip rendering of things like helicopter tail, etc
        nearClip = Mathf.Min(cam.transform.position.y / 2, nearClip);

        // Because of the cap, a camera at y 10 ends with a near plane of at most 5.
        cam.nearClipPlane = nearClip;
        
    }

    public void MoveFocus(float dx, float dy)
    {
    }
	
    public override bool ReceiveMouseScroll(float scrollValue)
    {
        // A scroll of 0.2 with zoomSpeed 1 gives 0.8, shrinking targetDist by 20% each time
        // UpdateCam applies it; negative scroll values enlarge it.
        zoomFactor = 1.0f - scrollValue * zoomSpeed;
        return true;
    }

}
