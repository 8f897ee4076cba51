using UnityEngine;

[System.Serializable]
public class teamPatches
{
	public int team;
	public texturePatch[] patches;
}

/// <summary>
/// Applies per-team texture patches to a yacht once it is textured: each patch image is painted onto the
/// team's boat texture over its patchPosition rectangle (x min, y min, x max, y max, 0..1).
/// </summary>
public class PatchImport : MonoBehaviour
{
	public static PatchImport Instance { get; private set; }
	public teamPatches[] teams;

	void Awake()
	{
		Instance = this;
	}

	public void addYachtCall(YachtController yc, int team)
	{
		Texture2D tex = StateController.Instance.textureBank.getSailTexture(yc.boatNum, team);
		if (!tex)
			return;
		foreach (teamPatches t in teams)
		{
			if (t.team != team)
				continue;
			foreach (texturePatch p in t.patches)
			{
				int x0 = (int)(p.patchPosition.x * tex.width), y0 = (int)(p.patchPosition.y * tex.height);
				int w = (int)(p.patchPosition.z * tex.width) - x0, h = (int)(p.patchPosition.w * tex.height) - y0;
				Color[] block = new Color[w * h];
				for (int i = 0; i < block.Length; i++)
					block[i] = p.patchTexture.GetPixel(i % w * p.patchTexture.width / w, i / w * p.patchTexture.height / h);
				tex.SetPixels(x0, y0, w, h, block);
			}
		}
		tex.Apply();
	}
}
