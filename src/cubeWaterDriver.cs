using UnityEngine;

/// <summary>
/// Drives the water material of the ocean renderer: its texture, texture placement and shader level.
/// </summary>
public class cubeWaterDriver : MonoBehaviour
{
	public static cubeWaterDriver Instance { get; private set; }

	// shader LOD per water detail level; level 0, the settings' default, is the highest
	public int[] shaderLODs = { 300, 200, 100 };

	Material waterMaterial;

	void Awake()
	{
		Instance = this;
		waterMaterial = GetComponent<Renderer>().material;
	}

	public void setTexture(Texture2D tex)
	{
		waterMaterial.mainTexture = tex;
	}

	// x, y, z, w as the ocean details file gives them, for the shader to place the texture
	public void setTexPosition(Vector4 position)
	{
		waterMaterial.SetVector("_TexPosition", position);
	}

	public void setShaderLevel(int level)
	{
		waterMaterial.shader.maximumLOD = shaderLODs[level];
	}
}
