/*
 * Bakes a patch into a plane's texture. Pressing Space flags a capture. In LateUpdate, a clone of
 * the base plane is placed and scaled over the first patch rectangle, captureCam renders into a
 * RenderTexture, and the pixels are read back into a new Texture2D that becomes the base
 * material's main texture. Start must run first, because it creates the RenderTexture and sets the
 * base texture.
 */
using UnityEngine;

[System.Serializable]
public class texturePatch
{
	public Texture2D patchTexture;
	/// <summary>
	/// Rectangle as fractions of the plane: x and y are the minimum corner, z and w the maximum
	/// corner.
	/// </summary>
	public Vector4 patchPosition;		
}



public class TexturePatch : MonoBehaviour
{
    public int imageSquare = 1024;
    Material targetMat;
    public GameObject basePlane;
    public Texture2D baseTex;
    public texturePatch[] boatPatches;

    public Camera captureCam;
    public RenderTexture capturedBackground;
    public Texture2D modifiedTex;
    public Vector3 patchOffset = new Vector3(0f, 1f, 0f);
    public bool bTakeImage = false;
    

	// Use this for initialization
	void Start () 
    {
        targetMat = basePlane.GetComponent<Renderer>().sharedMaterial;

        capturedBackground = new RenderTexture(imageSquare, imageSquare, 24);
        targetMat.mainTexture = baseTex;
       
	}

    void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            bTakeImage = true;
        }

        if (bTakeImage)
        {
            processPatches();
        }
    }

    void processPatches()
    {
        // Each capture adds a new clone, without the earlier patches under the plane, and allocates a
        // new Texture2D.
        GameObject patch = (GameObject)Instantiate(basePlane, basePlane.transform.position, basePlane.transform.rotation);
        foreach (Transform earlier in patch.transform) Destroy(earlier.gameObject);
        patch.transform.parent = basePlane.transform; // inherits scale
        
        // Subtraction -> -x/-y = right/up
        for (int i = 0; i < 1; i++)
        {

            // The rectangle's center, measured from the plane's center, is multiplied by 10 and
            // negated in x, and the patch is lifted 1 unit in y. Example: (0.25, 0.25, 0.75, 0.5)
            // gives offset (0, 1, -1.25) and scale (0.5, 1, 0.25).
            patchOffset = new Vector3(( 0.5f - ((boatPatches[i].patchPosition[0] + boatPatches[i].patchPosition[2]) / 2f )) * 10f, 1f, ((boatPatches[i].patchPosition[1] + boatPatches[i].patchPosition[3]) / 2f - 0.5f) * 10);
            patch.transform.position += patchOffset;
            patch.transform.localScale = new Vector3((boatPatches[i].patchPosition[2] - boatPatches[i].patchPosition[0]), 1, (boatPatches[i].patchPosition[3] - boatPatches[i].patchPosition[1]));

            // The clone gets its own copy of the material, so later changes to targetMat do not
            // alter the patch.
            Material newMat = Instantiate(targetMat);
            patch.GetComponent<Renderer>().material = newMat;

                        captureCam.GetComponent<Camera>().targetTexture = capturedBackground;
                    captureCam.GetComponent<Camera>().Render();
                    captureCam.GetComponent<Camera>().targetTexture = null;
                RenderTexture.active = null; //can help avoid errors
            modifiedTex = new Texture2D(imageSquare, imageSquare, TextureFormat.ARGB32, true);
            // ReadPixels copies from the active RenderTexture, so capturedBackground has to be
            // made active before the copy.
            RenderTexture.active = capturedBackground;
            modifiedTex.ReadPixels(new Rect(0, 0, capturedBackground.width, capturedBackground.height), 0, 0);
            modifiedTex.Apply();

            // The base material now shows the captured image, so the next capture starts from a
            // texture that already includes this patch.
            targetMat.mainTexture = modifiedTex;
        }

        bTakeImage = false;
    }
}
