using UnityEngine;
using System;

/// <summary>
/// Builds a venue terrain patch from map images; the coords file sets its area and zoom. The patch is one
/// textured quad per map tile (z/x/y.png under the terrain's folder in the event's data folder) from the tile
/// holding startLatLon to the one holding endLatLon, laid out in UTM metres from centreLatLon.
/// </summary>
public class TerrainPatchGenerator : MonoBehaviour
{
	public static TerrainPatchGenerator Instance { get; private set; }
	public int xzonet, yzonet, zoom, maxZoom;
	public string startLatLon, endLatLon, centreLatLon;

	void Awake()
	{
		Instance = this;
	}

	public GameObject GeneratePatch(Vector3 position)
	{
		GameObject patch = new GameObject("MapPatch");
		patch.transform.position = position;
		double[] start = LatLon(startLatLon), end = LatLon(endLatLon), centre = LatLon(centreLatLon);
		int zone = xzonet, band = 0, n = 1 << zoom;
		double centreEasting, centreNorthing;
		UTMConverter.latlon2utm(centre[0], centre[1], 361, ref zone, ref band, out centreEasting, out centreNorthing);
		string folder = StateController.Instance.textureBank.dataFolder + StateController.Instance.loadedTerrain + "/" + zoom + "/";
		for (int x = TileX(start[1], n); x <= TileX(end[1], n); x++)
			for (int y = TileY(start[0], n); y <= TileY(end[0], n); y++)
			{
				GameObject tile = new GameObject(zoom + "/" + x + "/" + y, typeof(MeshFilter), typeof(MeshRenderer));
				tile.transform.SetParent(patch.transform, false);
				// corners NW, NE, SW, SE
				Vector3[] verts = new Vector3[4];
				for (int i = 0; i < 4; i++)
				{
					double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2.0 * (y + i / 2) / n))) * 180 / Math.PI, easting, northing;
					UTMConverter.latlon2utm(lat, (x + i % 2) * 360.0 / n - 180, 361, ref zone, ref band, out easting, out northing);
					verts[i] = new Vector3((float)(easting - centreEasting), 0, (float)(northing - centreNorthing));
				}
				Mesh m = new Mesh();
				m.vertices = verts;
				m.uv = new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, 0), new Vector2(1, 0) };
				m.triangles = new[] { 2, 0, 3, 0, 1, 3 };
				m.RecalculateNormals();
				tile.GetComponent<MeshFilter>().mesh = m;
				Renderer r = tile.GetComponent<Renderer>();
				r.material = new Material(Shader.Find("Unlit/Texture"));
				FileLoadManager.Instance.GetFile(FileType.Data, folder + x + "/" + y + ".png", TileLoaded, r);
			}
		return patch;
	}

	void TileLoaded(WWW www, object renderer)
	{
		if (www == null || !(Renderer)renderer)
			return;
		Texture2D tex = new Texture2D(256, 256);
		www.LoadImageIntoTexture(tex);
		((Renderer)renderer).sharedMaterial.mainTexture = tex;
	}

	static double[] LatLon(string s)
	{
		string[] p = s.Split(',');
		return new[] { double.Parse(p[0]), double.Parse(p[1]) };
	}

	static int TileX(double lon, int n)
	{
		return (int)Math.Floor((lon + 180) / 360 * n);
	}

	static int TileY(double lat, int n)
	{
		double r = lat * Math.PI / 180;
		return (int)Math.Floor((1 - Math.Log(Math.Tan(r) + 1 / Math.Cos(r)) / Math.PI) / 2 * n);
	}
}
