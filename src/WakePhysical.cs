/*
 * Builds a strip mesh along the points in centralVerts and reshapes it every frame. Each row
 * follows one point and has one vertex per WakeShape key, spread across the wake and raised by
 * WakeShape. WakeWidth and WakeHeight scale each row along the length of the wake. StartWake must
 * run first, because it allocates the arrays and the mesh that LateUpdate refills. In this class
 * the renderer, disabled in Awake, is only switched on by the camera-fade branch.
 */
using UnityEngine;

/// <summary>
/// Builds a wake mesh behind the yacht whose shape, height and width come from animation curves. The wake's transparency depends on its length and on the boat's speed, and it can fade out and hide as the camera rises.
/// </summary>
public class WakePhysical : MonoBehaviour {
   
    public WakeNormal ourWakeNormal;  
    /// <summary>
    /// Boat speed is divided by this before speedAlpha is read, so speed 5 with the default 10
    /// reads the curve at 0.5.
    /// </summary>
    public float speedScale = 10;
    public bool showWakes = true;
    public int iNumber;
    public float baseWidth = 0.6f;
    public float baseHeight = 0.05f;
    private float HeelFlat = 0.5f; //This value specifies when the waves are no longer affected by the yachts heel (i.e costal boats are more affected, fast boats heel less). 
    public float wakeWidthScale = 1f;
    public float boatSpeed = 1f;
    public int MultiHull_Center = 2;
    public int MultiHull_LeftPeak = 1;
    public int MultiHull_RightPeak = 4;
    public int MAXLEN = 16;
    public int wakeLength = 17;
    public float waveAmplitude = 0.5f;
    /// <summary>
    /// Distance the whole wake is pushed along the direction from the second point to the first.
    /// </summary>
    public float WakeForwardOffset = .63f;
    public AnimationCurve WakeShape; // draw is based on keys, we absolutely need 5
    public AnimationCurve WakeHeight;
    public AnimationCurve WakeWidth;
    public bool  bMultiHull = false;
    public AnimationCurve WakeAlpha;
    public AnimationCurve speedAlpha;
    public float WakeMovementSpeed = -0.03f;
    private float splashOffset = 1f;
	private float SplashEdging = 0.7f;
	private float PeakPeriod = 1.0f;
    public Material ourMat;
    public Color matCol;
    /// <summary>
    /// With 300 and 600, a camera at height 450 gives a tint halfway to transparent, and above 600
    /// the wake is hidden.
    /// </summary>
    public float fadeMin = 300;
    public float fadeMax = 600;
	public bool bWillFade;
    
    //caching
    public Renderer rend;
    private Mesh mesh;
    private YachtController yachtLink;
    public Vector3[] centralVerts;
    public float[] heelAng;
    public float centralVel;
    private Vector3[] verts;
    private Vector2[] uv;
    private Vector2[] uv2;
    private Color[] colors;
    private Vector3 WakeForward;
    private static int wakeCount = 0;
    private Color matFade;
    // optimisations
    private int pointKeys;

    Quaternion quat;
    float t;
    float texOffset;
    float secondaryOffset;
    float distortionOffset;
    float timeOffset;

    // splash variables
    float SplashEffect;
    float SplashTimeOffset;
    Vector3 LastPosition;
    Vector3 tempV;

	

    // pre-allocate
    Vector3 lineDirection; 
    Vector3 tDir; 
    
    

    private void Awake(){
        // A quarter turn about the up axis turns a direction along the wake into one across it.
        quat = Quaternion.AngleAxis(90, Vector3.up);
        rend = GetComponent<Renderer>();
        GetComponent<Renderer>().enabled = false;
        wakeCount++;
    }

    /// <summary>
    /// Every per-vertex array has one row per point and one vertex per WakeShape key, so the key
    /// count must not change after this call.
    /// </summary>
    public void StartWake(){
        centralVerts = new Vector3[wakeLength];
        pointKeys = WakeShape.keys.Length;
        verts = new Vector3[wakeLength*pointKeys];
        heelAng = new float[wakeLength];
        uv = new Vector2[wakeLength*pointKeys];
        colors = new Color[wakeLength*pointKeys];
        ourMat = GetComponent<Renderer>().sharedMaterial;
        // The target of the camera fade: matCol with zero alpha.
        matFade = new Color(matCol[0],matCol[1],matCol[2],0);
        
        distortionOffset = Random.value;
        yachtLink = transform.parent.GetComponent<YachtController>();
        CreateMesh ();
    }
    
    void CreateMesh(){
    	print("Created Mesh");
        mesh = new Mesh();
        
        centralVerts = new Vector3[wakeLength];
        centralVel = 3f;
        // create fake verts in a line
        for (var i = 0; i < wakeLength; ++i){
            // Placeholder points 0.1 apart give neighbouring points distinct positions, so the
            // first directions are not zero.
            centralVerts[i] = new Vector3(0,0,-10 + i * 0.1f);
        }
        CalculateVerts();
        
        var numPntDiff = pointKeys-1;
        // Each pair of neighbouring rows is joined by one quad per gap between keys, two triangles
        // each; with 5 keys and 17 rows that is 16 × 24 = 384 indices.
        var triangles = new int[(wakeLength-1) * (numPntDiff * 2) * 3]; // for each segment, two tris * 3 indices per gap between keys
        var indicesPerSegment = numPntDiff * 2 * 3;
        for (var j = 0; j < triangles.Length/(indicesPerSegment); j++)
        {
            for (var i = 0; i < numPntDiff; ++i){
                // Even and odd gaps split their quads along opposite diagonals.
                if (i % 2 ==0){
                    triangles[(j*indicesPerSegment) + i * 6 + 0] = j * pointKeys + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 1] = j * pointKeys + 1 + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 2] = j * pointKeys + pointKeys + i;
                    
                    triangles[(j*indicesPerSegment) + i * 6 + 3] = j * pointKeys + pointKeys + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 4] = j * pointKeys + 1 + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 5] = j * pointKeys + 1 + pointKeys + i;
                }
                else
                {
                    triangles[(j*indicesPerSegment) + i * 6 + 0] = j * pointKeys + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 1] = j * pointKeys + 1 + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 2] = j * pointKeys + 1 + pointKeys + i;
                    
                    triangles[(j*indicesPerSegment) + i * 6 + 3] = j * pointKeys + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 4] = j * pointKeys + 1 + pointKeys + i;
                    triangles[(j*indicesPerSegment) + i * 6 + 5] = j * pointKeys + pointKeys + i;
                }
            }
        }	
        mesh.triangles = triangles;
        
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        
        GetComponent<MeshFilter>().sharedMesh = mesh;
    }
    

    void CalculateVerts(){
	    float udata = 0;
	    WakeForward = (centralVerts[0] - centralVerts[1]).normalized*WakeForwardOffset;
	
	    
	    
	    for (var i = 0; i < wakeLength; i++){
	        
	        if (i==0){
	            lineDirection = (centralVerts[i+1] - centralVerts[i]).normalized;
	            tDir = quat * lineDirection;
	        }
	        else {
	            lineDirection = (centralVerts[i] - centralVerts[i-1]).normalized;
	            tDir = quat * lineDirection;
	        }
	        
	        
	        // t runs from 0 at the first row to (wakeLength-1)/wakeLength at the last, so the
	        // curves are never read at 1.
	        t = i/(float)wakeLength;
	        
	        if (i == 0)
	        {
	            // V starts at distance travelled / 26 and falls by each segment's length / 26, so
	            // it shifts with the yacht's distance travelled.
	            udata = yachtLink.distTravelled / 26f;
	        }
	        else 
	        {
	            udata -= (centralVerts[i] - centralVerts[i-1]).magnitude / 26f;
	        }
	        
	        for (var j = 0; j < pointKeys; j++)
	        {
	            var timeKey = WakeShape[j].time;
	            // For multihulls, the first four rows pull keys 0–2 toward key 1 and later keys
	            // toward key 4. The pull is 0.8 at row 0 and falls to 0.2 at row 3.
	            if (i < 4 && bMultiHull)
	            {
	                // pull the first segments towards the hull peaks
	                if (j <= 2)
	                {
	                    timeKey = Mathf.Lerp(timeKey, WakeShape[1].time, 0.8f - 0.2f*i);
	                }
	                else
	                {
	                    timeKey = Mathf.Lerp(timeKey, WakeShape[4].time, 0.8f - 0.2f*i);
	                }
	            }
	            // Key time 0 lands at -tDir, 0.5 on the centre line and 1 at +tDir, scaled by
	            // WakeWidth and baseWidth. With baseWidth 0.6 and WakeWidth 1, time 0.25 sits 0.3
	            // to one side.
	            verts[i*pointKeys + j] = WakeForward + centralVerts[i] + (-tDir + tDir * 2*timeKey)*WakeWidth.Evaluate(t)*baseWidth + Vector3.up * baseHeight * WakeShape.Evaluate(timeKey)*WakeHeight.Evaluate(t);
	            uv[i*pointKeys + j] = new Vector2(timeKey, udata);
	            
	            
	            // for normal wakes, colors is only one
	            colors[i*pointKeys + j] = new Color(1f,1f,1f, WakeAlpha.Evaluate(t) * speedAlpha.Evaluate(yachtLink.getBoatSpd()/speedScale));
				
	        }
	    }
    	
	    udata = yachtLink.distTravelled / 26f;
	    mesh.vertices = verts;
	    mesh.uv = uv;
	    mesh.colors = colors;
	    
	    mesh.RecalculateBounds();
	}

	private void LateUpdate(){
	    if (bWillFade)
	    {
	        // Above fadeMax the wake is hidden and its vertices are not recomputed.
	        if (Camera.main.transform.position[1] > fadeMax)
	        {
	            GetComponent<Renderer>().enabled = false;
	        }
	        else 
	        {
	            // Below fadeMin the fraction clamps to 0, giving the full matCol. The tint is set
	            // on the shared material, so every renderer using that material changes.
	            ourMat.SetColor ("_TintColor", Color.Lerp(matCol,matFade, Mathf.Clamp01((Camera.main.transform.position[1] - fadeMin)/ (fadeMax - fadeMin))));
	            GetComponent<Renderer>().enabled = true;
	            CalculateVerts();
	        }
	    }
	    else 
	    {
	        // recalc each frame
	        CalculateVerts();
	    }
	}
    
   
}
