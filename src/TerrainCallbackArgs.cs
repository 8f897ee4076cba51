using UnityEngine;

/// <summary>
/// The quad slot a requested subtree file belongs to, handed back with the downloaded file.
/// </summary>
public class TerrainCallbackArgs
{
	public CTerrainObject tObj;
	public int quadRefIdx;
	public Transform parent;
	public int level, cellX, cellY;
}
