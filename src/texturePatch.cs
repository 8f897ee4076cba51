using UnityEngine;

[System.Serializable]
public class texturePatch
{
	public Texture2D patchTexture;
	public Vector4 patchPosition;		
}
