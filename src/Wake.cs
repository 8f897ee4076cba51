using UnityEngine;

/// <summary>
/// Builds mesh on top of YachtController for 3D wake
/// </summary>
public class Wake : MonoBehaviour {
   
    public bool showWakes = true;
    public int MAXLEN = 16; //---not used---
    public int wakeLength = 18; //How far back, and at what density is the mesh drawn
    public float wakeWidthScale = 1f; //Multiplied by calculated size
    public bool offsetZSeq = true; //Used to offset the boats so that the wakes are always drawn on-top of each other. 
    public float waveAmplitude = 0.5f; //Not used
    public float catwidth = 1.0f; // the 'size' of the cat wake
    public bool catamaran = false; //Is the yacht a multihull?
    
    //caching
    private YachtController yachtLink;
    public Renderer rend;
    private Mesh mesh;
    public Vector3[] centralVerts;
    public float centralVel;
    private Vector3[] verts;
    private Vector2[] uv;
    private Vector2[] uv2;
    private static int wakeCount = 0;
    
    
    // Used for final offset - keeps all boats from clipping by slightly offsetting
    
    private void Awake(){
        // The arrays are sized once from wakeLength and hold three rows: centreline at 0, one side
        // at +wakeLength, the other at +2*wakeLength.
        verts = new Vector3[wakeLength * 3];
        uv = new Vector2[wakeLength * 3];
        uv2 = new Vector2[wakeLength * 3];
        
        rend = GetComponent<Renderer>();
        GetComponent<Renderer>().enabled = false;
        
        // offset the boats in z so that the wakes are always drawn ontop of each other consistently
        if (offsetZSeq == true)
        {
            // wakeCount is shared by every Wake, so each new wake sits 0.1 above the previous one; the
            // third is at y 0.2.
            transform.localPosition = new Vector3(0f, wakeCount * 0.1f, 0f);
            wakeCount++;
        }
    }
    
    void Start(){
        yachtLink = transform.parent.GetComponent<YachtController>();
        CreateMesh ();
    }
   
    void CreateMesh(){
        mesh = new Mesh();
        
        centralVerts = new Vector3[wakeLength];
        centralVel = 3f;
        // create fake verts in a line
        for (var i = 0; i < wakeLength; ++i){
            // Placeholder centreline along z at -10, -9.9, and so on. wakeLength must be at least
            // 2, because the first normal reads point 1.
            centralVerts[i] = new Vector3(0,0,-10 + i * 0.1f);
        }
        
        // catamaran option:
        if (catamaran){
            CalculateVerts2();
        }
        else
        {
            CalculateVerts();
        }
        // create our tris
        var triangles = new int[12*(wakeLength-1)]; // for each seg after first, we have two tris * 3 (6) * 2 (top and bottom)
        for (var i = 1; i < wakeLength-1; ++i){
            // bottom tri A
            var tt = i * 12;
            // Segment i joins centre points i and i+1 with the matching side points. The order is
            // reversed on the mirrored side so both halves face the same way.
            triangles[tt + 0] = i;
            triangles[tt + 1] = wakeLength + i;
            triangles[tt + 2] = wakeLength + 1 + i;
            
            // bottom tri B
            triangles[tt + 3] = i;
            triangles[tt + 4] = wakeLength + 1+ i; // (i+1) + ...
            triangles[tt + 5] = i + 1;// + 0 (i+1) + ...
            
            // top tri A
            triangles[tt + 6] = i;
            triangles[tt + 7] = i + wakeLength * 2 + 1; // irregularity in tri formation
            triangles[tt + 8] = i + wakeLength * 2;
            
            // top tri B
            triangles[tt + 9] = i;
            triangles[tt + 10] = i + 1;
            triangles[tt + 11] = i + wakeLength * 2+ 1; // irregularity in tri formation
            
        }
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        GetComponent<MeshFilter>().sharedMesh = mesh;
    }
    
    // catamaran mesh formation, fixed width
    void CalculateVerts2(){
        Vector3 normDir;
        int i = 0;
        float udata = 0;
        
        for (i = 0; i < wakeLength; i++){
            if (i == 0){
                // U starts at distance travelled / 26 and falls by each segment length / 26, which
                // ties the texture to the track. With 52 travelled, the bow gets 2, and a 13-long
                // segment lowers the next point to 1.5.
                udata = yachtLink.distTravelled / 26f;
            }
            else {
                udata -= (centralVerts[i] - centralVerts[i-1]).magnitude / 26f;
            }
            
            uv[i] = new Vector2(udata, 0.5f);
            uv2[i] = new Vector2(1f * i / (wakeLength - 1), 0.5f);
            verts[i] = centralVerts[i]; // same for both

            if (i == 0){
                // End points use a one-sided direction, while inner points use the difference of
                // their two neighbours.
                normDir = (centralVerts[1] - centralVerts[0]).normalized;
            }
            else if (i < wakeLength-1 && i > 0){
                normDir = (centralVerts[i+1] - centralVerts[i-1]).normalized;
            }
            else {
                normDir = (centralVerts[i] - centralVerts[i-1]).normalized;
            }
            float WakeLengthDist = 0.2f*(centralVerts[wakeLength - 1] - centralVerts[0]).magnitude;
            // Turning (x,z) into (-z,x) gives the sideways direction, and catamaran wakes keep a
            // fixed half-width of catwidth.
            normDir = catwidth * new Vector3(-normDir.z, 0, normDir.x);
            if (i > 0){
                // Side points sit halfway between points i-1 and i.
                verts[i + wakeLength] = (centralVerts[i-1] + centralVerts[i]) / 2 + normDir;
                verts[i + 2 * wakeLength] = (centralVerts[i-1] + centralVerts[i]) / 2 - normDir;
                
                uv[i + wakeLength] = new Vector2(udata - 0.2f, 1f);
                uv2[i + wakeLength] = new Vector2(1f * i / (wakeLength - 1), 1f);
                
                uv[i + 2*wakeLength] = new Vector2(udata - 0.2f, 0f);
                uv2[i + 2*wakeLength] = new Vector2(1f * i / (wakeLength - 1), 0f);
            }
    
            
        }
        mesh.vertices = verts;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        mesh.RecalculateBounds();
    }
    
    void CalculateVerts(){
    
        Vector3 normDir;
        int i = 0;
        float udata = 0;
        
        for (i = 0; i < wakeLength; i++){
            if (i == 0){
                udata = yachtLink.distTravelled / 26f;
            }
            else {
                udata -= (centralVerts[i] - centralVerts[i-1]).magnitude / 26f;
            }
            
            uv[i] = new Vector2(udata, 0.5f);
            uv2[i] = new Vector2(1f * i / (wakeLength - 1), 0.5f);
            verts[i] = centralVerts[i]; // same for both

            if (i == 0){
                normDir = (centralVerts[1] - centralVerts[0]).normalized;
            }
            else if (i < wakeLength-1 && i > 0){
                normDir = (centralVerts[i+1] - centralVerts[i-1]).normalized;
            }
            else {
                normDir = (centralVerts[i] - centralVerts[i-1]).normalized;
            }
            float WakeLengthDist = 0.2f*(centralVerts[wakeLength - 1] - centralVerts[0]).magnitude;
            // The half-width grows with distance back by 0.05 of the wake's end-to-end length per
            // step. The 5*i cap only applies past length 100, so length 40 gives 2*i times
            // wakeWidthScale.
            normDir = wakeWidthScale * Mathf.Clamp(WakeLengthDist * 0.25f * i,0,5*i) * new Vector3(-normDir.z, 0, normDir.x);
            if (i > 0){
                verts[i + wakeLength] = (centralVerts[i-1] + centralVerts[i]) / 2 + normDir;
                verts[i + 2 * wakeLength] = (centralVerts[i-1] + centralVerts[i]) / 2 - normDir;
                
                uv[i + wakeLength] = new Vector2(udata - 0.2f, 1f);
                uv2[i + wakeLength] = new Vector2(1f * i / (wakeLength - 1), 1f);
                
                uv[i + 2*wakeLength] = new Vector2(udata - 0.2f, 0f);
                uv2[i + 2*wakeLength] = new Vector2(1f * i / (wakeLength - 1), 0f);
            }
    
            
        }
        mesh.vertices = verts;
        mesh.uv = uv;
        mesh.uv2 = uv2;
        mesh.RecalculateBounds();
    }
    
    void LateUpdate(){
        // recalc each frame
        if (catamaran){
            CalculateVerts2();
        }
        else
        {
            CalculateVerts();
        }
    }
}
