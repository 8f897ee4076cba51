using UnityEngine;

/// <summary>
/// Root of the streamed quadtree terrain; its quads read the camera, frustum and file location from here.
/// </summary>
public class CTerrainObject : MonoBehaviour
{
	public string terrainFolder;
	public double mWorldOffsetX, mWorldOffsetY;
	public Plane[] frustrumPlanes;
	public Camera sceneCamara;
	public double mOneScreenPixelWidthB;
	public bool mDisableQuadLoading;
	public int mFrameCount;
	public bool AddMeshColliders;

	public void GetCellOriginWidthAndMPP(int level, int cellX, int cellY, out double leftX, out double botY, out double width, out double metresPerPixel)
	{
		leftX = botY = width = metresPerPixel = 0;
	}

	public void AddQuadToListOfLoadedQuads(CTerrainQuad quad)
	{
	}

	public void KeepTrackOfNearestDistance(Bounds bounds)
	{
	}

	public float GetNearClipOfDrawnQuads()
	{
		return 0;
	}

	public static CTerrainQuad ReadQuadTree(byte[] bytes, int level, int cellX, int cellY, CTerrainObject tObj, Transform parent)
	{
		return null;
	}
}
