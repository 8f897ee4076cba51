using UnityEngine;

/// <summary>
/// Drives the water material: its texture, texture placement and shader level.
/// </summary>
public class cubeWaterDriver : MonoBehaviour
{
	public static cubeWaterDriver Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void setTexture(Texture2D tex)
	{
	}

	public void setTexPosition(Vector4 position)
	{
	}

	public void setShaderLevel(int level)
	{
	}
}
