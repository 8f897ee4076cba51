using UnityEngine;
using UnityEngine.UI;

public class TextureBank : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector; other scripts read textures from this array.
    /// </summary>
    public Texture2D[] LinkedTextures; 
    /// <summary>
    /// Terrain whose surface textures other scripts paint or swap.
    /// </summary>
    public Terrain thisTerrain;

	// Use this for initialization
	void Start ()
    {

    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
