/*
 * Draws a ribbon-shaped trail behind a yacht as one mesh made of a ring buffer of trailNumPoints
 * segments. LateUpdate samples the yacht's position curves every setFrequency seconds of race time
 * and tracks the newest sampled time in floatingPointTime. It calls AddTrailPoint forward to
 * extend the head, or backward when time is scrubbed back. AddTrailPoint moves a wrapping cursor
 * (trailPointCurrent, trailPoint0Idx) and rewrites that slot's six vertices, then re-uploads them.
 * handleAlphas fades the shared material by trail setting, label state and camera altitude.
 * MakeStart must run before any AddTrailPoint call, because it allocates the arrays and the mesh
 * that the later calls write into.
 */
using UnityEngine;
using System;

[RequireComponent (typeof (MeshFilter))]
[RequireComponent (typeof (MeshRenderer))]
[Serializable]
public class TrailMeshLine : MonoBehaviour {

    public YachtController ourYachtController;

    private float lastPointTime = 0f;
    /// <summary>
    /// Race time between the yacht's current time and floatingPointTime; positive when the trail
    /// lags behind.
    /// </summary>
    private float timeDistance;
    private float currentTime;
    /// <summary>
    /// Smoothed alpha actually sent to the material; it eases toward intendedAlpha in handleAlphas.
    /// </summary>
    private float trailAlpha;
    private float intendedAlpha;

    public StateController stateLink;

    public Color colour;

    /// <summary>
    /// Capacity of the ring buffer; MakeStart sizes every geometry array from it, so changing it
    /// later does not resize them.
    /// </summary>
    public int trailNumPoints = 150;
    /// <summary>
    /// Upper bound on how many points one LateUpdate may add while catching up.
    /// </summary>
    public int trailJumpFill = 50;
    /// <summary>
    /// Six vertices per point: 0-2 are the left, centre and right of the older cross-section, and
    /// 3-5 the same for the newer one.
    /// </summary>
    int trailPointVertCount;
    public int trailPointSideCount = 10;
    public float trailPointRadius = 2.0f;
    /// <summary>
    /// Subtracted from the radius to give SetCircle's inner ring.
    /// </summary>
    float trailPointThickness = 0.8f;

    /// <summary>
    /// Constant shift subtracted into _gradOffset wherever that value is computed.
    /// </summary>
    public float trailOffset = -1.01f;
    /// <summary>
    /// Alpha multiplier applied while the yacht's label is off.
    /// </summary>
    public float labelFadeDown = 0.33f;
    /// <summary>
    /// Time of the most recent sample. Starting at float.MinValue makes the first valid LateUpdate
    /// see a huge gap, which is then clamped into the sampling window.
    /// </summary>
    float floatingPointTime = float.MinValue;

    /// <summary>
    /// Camera height below which the trail is hidden; above it _texOffset ramps from -1 toward 0
    /// over trailMax more units.
    /// </summary>
    public float trailIn = 200.0f;
    public float trailMax = 2600.0f;

    /// <summary>
    /// Seconds of race time between consecutive trail samples.
    /// </summary>
    public float setFrequency = 2.0f;

    private bool bFirstPoint = true;
    /// <summary>
    /// Race time of the last AddTrailPoint; handleAlphas uses it to slide the gradient between
    /// samples.
    /// </summary>
    private float lastUpdateTime = -1.0f;

    private Material mat;
    public Vector3[] verts;
    public Vector3[] normals;
    public Vector2[] uvs;
    public Vector2[] uv2s;
    public int[] tris;
    public Color[] cols;

    /// <summary>
    /// Wrapped slot index, 0..trailNumPoints-1, of the slot written last.
    /// </summary>
    public int trailPoint0Idx = 0;
    /// <summary>
    /// Unwrapped cursor that can grow or go negative; trailPoint0Idx is its wrapped value.
    /// </summary>
    public int trailPointCurrent = 0;
    /// <summary>
    /// Current travel direction, clamped to -1..1; a reversal first passes through 0.
    /// </summary>
    int trailDirection = 0;

    private Vector3[] circle;
    private Vector2[] circleUV;
    /// <summary>
    /// 90 degree turn about the up axis, used to turn a travel direction into the ribbon's sideways
    /// direction.
    /// </summary>
    Quaternion quat;
    Vector3 lineDirection;
    private Vector3 baseLineDir = Vector3.zero, basetDir = Vector3.zero;
    Vector3 tDir;


    private Mesh mesh;
    bool shouldSetBounds = true;

    /// <summary>
    /// Releases the runtime mesh and the per-renderer material copy that this component created.
    /// </summary>
    private void OnDestroy()
    {
        if (mesh)
        {
            DestroyImmediate(mesh, true);
        }
        if (mat)
            Destroy(mat);
    }

    void Start()
    {

        // Non-web devices get a 1.5x wider ribbon; this must happen before MakeStart, because
        // vertex offsets read trailPointRadius.
        if (StateController.Instance.deviceType != StateController.enDeviceType.WEB)
            trailPointRadius *= 1.5f;
        MakeStart(ourYachtController.colour);
    }

    public void MakeStart(Color col)
    {
        quat = Quaternion.AngleAxis(90, Vector3.up);

        colour = col;

        stateLink = StateController.Instance;

        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;

        // 150 points give 900 vertices and 1800 triangle indices.
        trailPointVertCount = trailNumPoints * 6;
        SetCircle(trailPointSideCount, transform.position, trailPointRadius);

        // INIT GEOMETRY
        // -------------
        verts = new Vector3[trailPointVertCount];
        uvs = new Vector2[trailPointVertCount];
        uv2s = new Vector2[trailPointVertCount];
        // Twelve indices per point form four triangles, (0,3,4), (0,4,1), (1,4,2) and (2,4,5),
        // joining the older cross-section to the newer one through the centre vertices.
        tris = new int[trailNumPoints * 3 * 4];
        normals = new Vector3[trailPointVertCount];
        cols = new Color[trailPointVertCount];

        for (int i = 0; i < trailPointVertCount; i++)
            {
                normals[i] = Vector3.up;
                cols[i] = col;

            }

            for (int i = 0; i < (trailNumPoints); i++)
            {
                tris[i * 12 + 0] = i * 6;
                tris[i * 12 + 1] = i * 6 + 3;
                tris[i * 12 + 2] = i * 6 + 4;

                tris[i * 12 + 3] = i * 6;
                tris[i * 12 + 4] = i * 6 + 4;
                tris[i * 12 + 5] = i * 6 + 1;

                tris[i * 12 + 6] = i * 6 + 1;
                tris[i * 12 + 7] = i * 6 + 4;
                tris[i * 12 + 8] = i * 6 + 2;

                tris[i * 12 + 9] = i * 6 + 2;
                tris[i * 12 + 10] = i * 6 + 4;
                tris[i * 12 + 11] = i * 6 + 5;
            }


        // u runs along the trail: slot i spans from i/(N+1) to (i+1)/(N+1). With N = 150, slot 0
        // covers 0 to 1/151; the material's _gradOffset scrolls this so the gradient follows the
        // newest slot.
        float u = 0.0f;
        for (int i = 0; i < (trailNumPoints); i++)
            {
                u = i / (trailNumPoints + 1.0f);
                // uv2.y is 1 on the centre vertices (1 and 4) and 0 on the edges, giving the
                // shader a coordinate across the ribbon.
                uv2s[i * 6] = new Vector2(0.0f, 0.0f);
                uv2s[i * 6 + 1] = new Vector2(0.0f, 1.0f);
                uv2s[i * 6 + 2] = new Vector2(0.0f, 0.0f);
                uv2s[i * 6 + 3] = new Vector2(0.0f, 0.0f);
                uv2s[i * 6 + 4] = new Vector2(0.0f, 1.0f);
                uv2s[i * 6 + 5] = new Vector2(0.0f, 0.0f);

                uvs[i * 6] = new Vector2(u, 0.0f);
                uvs[i * 6 + 1] = new Vector2(u, 0.0f);
                uvs[i * 6 + 2] = new Vector2(u, 0.0f);
                uvs[i * 6 + 3] = new Vector2(u + 1.0f / (trailNumPoints + 1), 0.0f);
                uvs[i * 6 + 4] = new Vector2(u + 1.0f / (trailNumPoints + 1), 0.0f);
                uvs[i * 6 + 5] = new Vector2(u + 1.0f / (trailNumPoints + 1), 0.0f);
            }

            // uv2s.Length equals trailPointVertCount, so this clears every vertex.
            for (int i = 0; i < (uv2s.Length); i++)
            {
                verts[i] = new Vector3(0, 0, 0);
            }

            InstantiateMesh();

        }


    /// <summary>
    /// Uploads every array; vertices go first, so the triangle indices are in range of the vertex
    /// count when they are assigned.
    /// </summary>
    protected void InstantiateMesh()
    {
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.uv2 = uv2s;
        mesh.colors = cols;
        mesh.triangles = tris;
        mesh.normals = normals;

        mesh.RecalculateBounds();
    }

    public void ToggleTrail(bool isOn)
    {
        if (isOn)
            intendedAlpha = 1f;
        else
            intendedAlpha = 0f;
    }
    /// <summary>
    /// Only positions change after MakeStart, so only vertices are re-uploaded; bounds are
    /// recomputed so culling follows the moved trail.
    /// </summary>
    protected void UpdateMesh()
    {
        //recalc all positions (vert edges can changes when other verts added) and tris not required as we just add points not change
        mesh.vertices = verts;

        mesh.RecalculateBounds();
    }   // UpdateMesh



    /// <summary>
    /// posA is the newest sample, posB one interval older and posC two intervals older. direction
    /// is +1 to add at the head and -1 to add backward. bUpdate forces shouldSetBounds to true.
    /// </summary>
    public void AddTrailPoint(Vector3 posA, Vector3 posB, Vector3 posC, int direction, bool visible , bool setBounds , bool bUpdate )
    {
        shouldSetBounds = setBounds;
        if (bUpdate)
            shouldSetBounds = true;

        // Renderer.material creates this renderer's own material copy, which gets tinted once;
        // OnDestroy destroys it.
        if (!mat)
        {
            mat = GetComponent<Renderer>().material;
            mat.color = colour;
        }
        // Clamped accumulation: if trailDirection is 1 and a -1 arrives, it becomes 0, so the
        // cursor stays put and the same slot is rewritten; only the next -1 moves it backward.
        trailDirection = Mathf.Clamp(trailDirection + direction, -1, 1);
        trailPointCurrent += trailDirection;
        // Repeat also wraps negatives: current -1 with N = 150 gives slot 149.
        trailPoint0Idx = Mathf.RoundToInt(Mathf.Repeat(trailPointCurrent, trailNumPoints));
        // Aligns the u gradient with the newest slot; with trailOffset -1.01 and slot 0 the value
        // is 1.01.
        mat.SetFloat("_gradOffset", -(trailPoint0Idx / (trailNumPoints + 1.0f)) - trailOffset);
        lastUpdateTime = ourYachtController.getRaceTime() ;
        UpdateTrailPointVerts(posA, posB, posC, trailPoint0Idx, trailPointCurrent, visible, trailDirection, direction);
    }

    /// <summary>
    /// Vertices depend only on pos, posB, posC, the slot index and trailPointRadius; vindex picks
    /// the slot's six-vertex block.
    /// </summary>
    protected void UpdateTrailPointVerts(Vector3 pos, Vector3 posB, Vector3 posC, int trailPoint, int trailPointCurrent, bool visible, int direction, int trueDirection)
    {
        int vindex = trailPoint * 6;

        // The newer cross-section is perpendicular to posB to pos, and the older one to posC to
        // posB. With evenly spaced samples, the older end then matches the previous slot's newer
        // end, so adjacent segments meet without a seam. If two samples coincide, normalized
        // yields zero and both side vertices collapse onto the centre.
        lineDirection = (pos - posB).normalized;
        baseLineDir = (posB - posC).normalized;

        tDir = quat * lineDirection;
        basetDir = quat * baseLineDir;

        float offsetVal = (float)trailPointCurrent / (float)trailNumPoints;
        if (direction < 0) offsetVal = (float)(trailPointCurrent - trailNumPoints + 1) / (float)trailNumPoints;
        if (direction > 0) offsetVal = (float)(trailPointCurrent + trailNumPoints * 2) / (float)trailNumPoints;

        int nextPoint, nextPoint2;
        if (direction > 0)
        {
            offsetVal = (float)(trailPointCurrent + trailNumPoints * 2) / (float)trailNumPoints;
            nextPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint + 1, trailNumPoints)) * 3;
            nextPoint2 = Mathf.RoundToInt(Mathf.Repeat(trailPoint + direction * 2, trailNumPoints)) * 3;
        }
        else if (direction < 0)
        {
            offsetVal = (float)(trailPointCurrent - trailNumPoints * 2) / (float)trailNumPoints;
            nextPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint - 1, trailNumPoints)) * 3;
            nextPoint2 = Mathf.RoundToInt(Mathf.Repeat(trailPoint -2 , trailNumPoints)) * 3;
        }
        else
        {

            if (trueDirection == -1)
            {
                offsetVal = (float)(trailPointCurrent - trailNumPoints + 1) / (float)trailNumPoints;
                nextPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint, trailNumPoints)) * 3;
                offsetVal = (float)(trailPointCurrent - trailNumPoints * 2) / (float)trailNumPoints;
                nextPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint - 1, trailNumPoints)) * 3;
                offsetVal = (float)(trailPointCurrent - trailNumPoints + 1) / (float)trailNumPoints;
                nextPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint + 1, trailNumPoints)) * 3;

                int prevPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint - 2, trailNumPoints)) * 3;
            }
            if (trueDirection == 1)
            {
                offsetVal = (float)(trailPointCurrent - 1) / (float)trailNumPoints;
                int prevPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint - 1, trailNumPoints)) * 3;
               
                offsetVal = (float)(trailPointCurrent + 1) / (float)trailNumPoints;
                nextPoint = Mathf.RoundToInt(Mathf.Repeat(trailPoint + 1, trailNumPoints)) * 3;
                nextPoint2 = Mathf.RoundToInt(Mathf.Repeat(trailPoint + 2, trailNumPoints)) * 3;
            }
        }
        // On the first sample every vertex of the buffer is collapsed onto pos.
        // Without this, the unused slots would stretch triangles back to the origin.
        if (bFirstPoint)
        {

            for (int i = 0; i < trailPointVertCount; i++)
            {
                verts[i] = pos;
            }
            bFirstPoint = false;
        }

        // Side vertices sit trailPointRadius either side of the centre along the horizontal
        // perpendicular.
        verts[vindex + 3] = pos - tDir * trailPointRadius;
        verts[vindex + 4] = pos;
        verts[vindex + 5] = pos + tDir * trailPointRadius;

        verts[vindex + 0] = posB - basetDir * trailPointRadius;
        verts[vindex + 1] = posB;
        verts[vindex + 2] = posB + basetDir * trailPointRadius;

        UpdateMesh();
        
    }

    #region private-calls
    /// <summary>
    /// Builds an outer ring of radius rad and an inner ring of radius rad minus
    /// trailPointThickness, each with pntCount points and matching UVs; the angle step is in
    /// radians, for example 36 degrees for 10 points.
    /// </summary>
    private void SetCircle(int pntCount, Vector3 location, float rad)
    {

        float offset = 360.0f / pntCount * Mathf.Deg2Rad;

        circle = new Vector3[pntCount * 2];
        circleUV = new Vector2[pntCount * 2];

        for (int i = 0; i < (pntCount); i++)
        {

            circleUV[i] = new Vector2(0.5f + Mathf.Sin(i * offset) / 2, 0.5f + Mathf.Cos(i * offset) / 2);
            circleUV[i + pntCount] = new Vector2(0.5f + 0.3f * Mathf.Sin(i * offset) / 2, 0.5f + 0.3f * Mathf.Cos(i * offset) / 2);

            circle[i] = new Vector3(rad * Mathf.Sin(i * offset), 0, rad * Mathf.Cos(i * offset));
            circle[i + pntCount] = new Vector3((rad - trailPointThickness) * Mathf.Sin(i * offset), 0, (rad - trailPointThickness) * Mathf.Cos(i * offset));

        }
    }
    #endregion private-calls
    /// <summary>
    /// Runs each valid LateUpdate: it sets the target alpha from the global trail switch, applies
    /// the altitude fade, and then smooths alpha and the gradient offset.
    /// </summary>
    void handleAlphas()
    {
        if (StateController.Instance.bTrailsOn)
            intendedAlpha = 1.0f;
        else
            intendedAlpha = 0.0f; ;
        // handle trail fade in with altitude
        if (mat)
        {
            // Example with trailIn 200 and trailMax 2600: at height 1500, t = 0.5 and _texOffset
            // is -0.5. Lerp clamps t, so heights above 2800 stay at 0.
            float camAlt = Camera.main.transform.position[1];
            if (camAlt > trailIn)
            {
                mat.SetFloat("_texOffset", Mathf.Lerp(-1.0f, 0f, (camAlt - trailIn) / trailMax));
                gameObject.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                mat.SetFloat("_texOffset", -1f);
                gameObject.GetComponent<Renderer>().enabled = false;
            }
        }



        // Eases toward 1 or 0 at a rate of 3 per second, scaled down to labelFadeDown while the
        // label is hidden.
        trailAlpha = Mathf.Lerp(trailAlpha, intendedAlpha * ( ourYachtController.LabelOn() ? 1.0f : labelFadeDown ), Time.deltaTime * 3.0f);
        if (mat)
            mat.SetFloat("_ForceAlpha", trailAlpha);

        // handle gradient offset interpolation
        if (mat)
        {
            // Adds half a slot step per second since the last point; with setFrequency 2, the
            // gradient has moved exactly one slot when the next point arrives, so it scrolls
            // smoothly.
            float offsetTime = (1.0f / (trailNumPoints + 1)) * (ourYachtController.getRaceTime()- lastUpdateTime) * 0.5f;
            mat.SetFloat("_gradOffset", -(trailPoint0Idx / (trailNumPoints + 1.0f)) - trailOffset - offsetTime);
        }
    }

    /// <summary>
    /// Vertices are stored in world coordinates, so the transform is kept at identity every frame.
    /// </summary>
    void LateUpdate()
    {
        // RESET TRANS
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // With no valid data, no points are added and handleAlphas does not run this frame.
        if (!ourYachtController.posCurves.bDataValid())
        {
            return;
        }

        currentTime = ourYachtController.getCurrentTime();
        timeDistance = ourYachtController.getCurrentTime() - floatingPointTime;


        int i = 0;

        // ADD POINTS
        if ( timeDistance > setFrequency || timeDistance < 0 )
        {
            //if data not streamed in properly, set to earliest time
            if (floatingPointTime < ourYachtController.posCurves.getEarliestTime())
                floatingPointTime = ourYachtController.posCurves.getEarliestTime();

            // restrain the floating point within a more desirable radius of the currentTime
            if (floatingPointTime < currentTime - (trailNumPoints * setFrequency))
                floatingPointTime = currentTime - (trailNumPoints * setFrequency);
            else if (floatingPointTime > currentTime + (trailNumPoints * setFrequency))
                floatingPointTime = currentTime + ((trailNumPoints + 1) * setFrequency);

            // if we get behind, catch up by adding instantly several points
            if (ourYachtController.getCurrentTime() > floatingPointTime)
            {
                // Each iteration advances one interval and writes a new head point, until the
                // trail is within one interval of current time or trailJumpFill is reached.
                // Example: a 300 s window (150 x 2) refills in three frames of 50. bUpdate is true
                // on the point nearest current time or on the second-to-last allowed iteration.
                for (; i < trailJumpFill && ourYachtController.getCurrentTime() - floatingPointTime > setFrequency; i++)
                {
                    floatingPointTime += setFrequency;
                    AddTrailPoint(ourYachtController.posCurves.getPosition(floatingPointTime), ourYachtController.posCurves.getPosition(floatingPointTime - setFrequency), ourYachtController.posCurves.getPosition(floatingPointTime - setFrequency * 2), 1, true, false , Mathf.Abs(currentTime - floatingPointTime) < setFrequency || i + 2 == trailJumpFill);


                }
            }
            else
            {
                // Scrubbing back: each iteration writes the sample that leaves the tail, at
                // floatingPointTime - (N-1) x setFrequency, moving the cursor backward before
                // stepping back one interval.
                for (; i < trailJumpFill && ourYachtController.getCurrentTime() - floatingPointTime < -setFrequency; i++) // start and create old points
                {
                    // get data from floatingPoint, but as if its still going backwards in time
                    if (floatingPointTime - trailNumPoints * setFrequency > ourYachtController.posCurves.getEarliestTime())
                        AddTrailPoint(ourYachtController.posCurves.getPosition(floatingPointTime - ((trailNumPoints - 1) * setFrequency)), ourYachtController.posCurves.getPosition(floatingPointTime - ((trailNumPoints - 1) * setFrequency) - setFrequency), ourYachtController.posCurves.getPosition(floatingPointTime - ((trailNumPoints - 1) * setFrequency) - setFrequency * 2), -1, true, false, Mathf.Abs(currentTime - floatingPointTime) < setFrequency || i + 2 == trailJumpFill);
                    else
                        AddTrailPoint(ourYachtController.posCurves.getPosition(floatingPointTime - ((trailNumPoints - 1) * setFrequency)), ourYachtController.posCurves.getPosition(floatingPointTime - ((trailNumPoints - 1) * setFrequency) - setFrequency), ourYachtController.posCurves.getPosition(floatingPointTime - ((trailNumPoints - 1) * setFrequency) - setFrequency * 2), -1, false, false, Mathf.Abs(currentTime - floatingPointTime) < setFrequency|| i+2 == trailJumpFill);

                    // Stepped after writing, so the next iteration samples one interval earlier.
                    floatingPointTime -= setFrequency;

                }
            }                        
        }

        handleAlphas();
    }

}
