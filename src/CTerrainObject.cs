using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Root of the streamed quadtree terrain; its quads read the camera, frustum and file location from here.
/// Each frame it runs the root quad's update and unloads the quads that have not been drawn for unloadAfterFrames.
/// </summary>
public class CTerrainObject : MonoBehaviour
{
	public string terrainFolder;
	public double mWorldOffsetX, mWorldOffsetY;
	// Corner and width of the level 0 cell; each level halves the cell width.
	public double mOriginX, mOriginY, mRootWidth = 1024;
	public Plane[] frustrumPlanes;
	public Camera sceneCamara;
	public double mOneScreenPixelWidthB;
	public bool mDisableQuadLoading;
	public int mFrameCount;
	public bool AddMeshColliders;
	public int unloadAfterFrames = 100;

	CTerrainQuad rootQuad;
	List<CTerrainQuad> loadedQuads = new List<CTerrainQuad>();
	float nearestDistance = float.MaxValue;

	void Start()
	{
		FileLoadManager.Instance.GetFile(FileType.Data, terrainFolder + CTerrainQuad.GenerateQuadFilename(0, 0, 0), RootLoaded, null);
	}

	void RootLoaded(WWW www, object args)
	{
		if (www != null)
			rootQuad = ReadQuadTree(www.bytes, 0, 0, 0, this, transform);
	}

	void Update()
	{
		if (!rootQuad)
			return;
		mFrameCount++;
		nearestDistance = float.MaxValue;
		frustrumPlanes = GeometryUtility.CalculateFrustumPlanes(sceneCamara);
		// World size of one screen pixel at unit distance.
		mOneScreenPixelWidthB = 2.0 * System.Math.Tan(0.5 * sceneCamara.fieldOfView * Mathf.Deg2Rad) / sceneCamara.pixelHeight;
		rootQuad.SetActive(true);
		rootQuad.QuadUpdate();
		loadedQuads.RemoveAll(q =>
		{
			if (q && mFrameCount - q.mLastRendered <= unloadAfterFrames)
				return false;
			if (q)
				q.UnloadMeshAndTexture();
			return true;
		});
	}

	/// <summary>
	/// Texels are 512 to a cell side, so the metres per texel halve with each level.
	/// </summary>
	public void GetCellOriginWidthAndMPP(int level, int cellX, int cellY, out double leftX, out double botY, out double width, out double metresPerPixel)
	{
		width = mRootWidth / (1 << level);
		leftX = mOriginX + cellX * width;
		botY = mOriginY + cellY * width;
		metresPerPixel = width / 512;
	}

	public void AddQuadToListOfLoadedQuads(CTerrainQuad quad)
	{
		loadedQuads.Add(quad);
	}

	public void KeepTrackOfNearestDistance(Bounds bounds)
	{
		nearestDistance = Mathf.Min(nearestDistance, Mathf.Sqrt(bounds.SqrDistance(sceneCamara.transform.position)));
	}

	/// <summary>
	/// Distance from the camera to the nearest quad drawn this frame; float.MaxValue when none is drawn.
	/// </summary>
	public float GetNearClipOfDrawnQuads()
	{
		return nearestDistance;
	}

	/// <summary>
	/// A quadtree file is one depth byte (how many levels of node records it holds) and the records.
	/// </summary>
	public static CTerrainQuad ReadQuadTree(byte[] bytes, int level, int cellX, int cellY, CTerrainObject tObj, Transform parent)
	{
		GameObject go = new GameObject(CTerrainQuad.GenerateQuadFilename(level, cellX, cellY));
		go.layer = 8;
		CTerrainQuad quad = go.AddComponent<CTerrainQuad>();
		int idx = 1;
		quad.CreateQuad(bytes, ref idx, bytes[0], level, cellX, cellY, tObj);
		go.transform.parent = parent;
		return quad;
	}
}
