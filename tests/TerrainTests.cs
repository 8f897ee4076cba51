/*
 * Tests the venue terrain: CTerrainQuad tiles streamed from the quadtree as the scene camera
 * moves, mesh building from .msh bytes, the venue archive with its models and ocean, cached
 * archives and map tiles, the map patch placed by coordinates, and team patches painted onto boat
 * textures. Most tests build the scene without a race, move the camera, step frames and read which
 * quads are loaded or what the root's material holds. Tests needing their own cache point
 * persistentDataPath at a temporary folder and restore it in finally. A loopback listener that
 * never answers keeps a download pending.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using static TestScene;

// The venue terrains as the start joins them: the streamed quadtree (example/data/quadtree), the UTR
// archive the example's event names (venue.utx), the map patch (mapbox/), the ocean, and the mended slip.
public class TerrainTests
{
	// The start, no race loaded: the follow camera stays where a test puts it.
	static CTerrainObject Start()
	{
		// The two steps after Build let the scene start up before a test moves the camera.
		Host.Reset();
		Program.Build(Data, false);
		Host.Step(2);
		return Object.FindObjectOfType<CTerrainObject>();
	}

	static void View(CTerrainObject terrain, Vector3 position, Vector3 euler, int frames)
	{
		// The view is set before the frames are stepped, so the quads respond to it during those
		// frames.
		terrain.sceneCamara.transform.position = position;
		terrain.sceneCamara.transform.rotation = Quaternion.Euler(euler);
		Host.Step(frames);
	}

	static string[] Loaded()
	{
		// Names are sorted, so comparisons do not depend on the order FindObjectsOfType returns.
		return Object.FindObjectsOfType(typeof(CTerrainQuad)).Cast<CTerrainQuad>().Where(q => q.Loaded).Select(q => q.name).OrderBy(n => n).ToArray();
	}

	/// <summary>
	/// Level 0, cell 00000_00000, is the tree's root.
	/// </summary>
	static CTerrainQuad Root { get { return GameObject.Find("terrainIndex_00_00000_00000.bin").GetComponent<CTerrainQuad>(); } }

	/// <summary>
	/// Far is used with a 16 degree pitch; Down looks straight down and goes with Near.
	/// </summary>
	static Vector3 Far = new Vector3(0, 400, -500), Near = new Vector3(0, 300, 800), Down = new Vector3(90, 0, 0);

	[Fact]
	public void QuadsLoadAndRefineAsTheCameraComesNearAndUnloadWhenItLeaves()
	{
		CTerrainObject terrain = Start();
		View(terrain, Far, new Vector3(16, 0, 0), 10);
		Assert.Equal(new[] { "terrainIndex_00_00000_00000.bin" }, Loaded());
		// Looking down from Near loads the three level-1 children the root has; its fourth quarter
		// has no child.
		View(terrain, Near, Down, 10);
		Assert.Equal(new[] { "terrainIndex_00_00000_00000.bin", "terrainIndex_01_00000_00000.bin", "terrainIndex_01_00000_00001.bin", "terrainIndex_01_00001_00000.bin" }, Loaded());
		// the root draws only the quarter that has no child
		Assert.Equal(GlobalSettings.Instance.Submask[3], Root.GetComponent<Renderer>().sharedMaterial.GetMatrix("_MaskMat"));
		// Returning to Far for unloadAfterFrames plus two frames lets the children pass their
		// unload delay, leaving only the root loaded.
		View(terrain, Far, new Vector3(16, 0, 0), terrain.unloadAfterFrames + 2);
		Assert.Equal(new[] { "terrainIndex_00_00000_00000.bin" }, Loaded());
	}

	[Fact]
	public void ACellsFilesAreNamedLevelThenYThenX()
	{
		CTerrainObject terrain = Start();
		View(terrain, Near, Down, 10);
		// cell x 1, y 0 of level 1: terrainIndex_01_00001_00000.bin and level01/00000/00001.msh, the low ground
		CTerrainQuad quad = Root.mChild[1];
		Assert.Equal("terrainIndex_01_00001_00000.bin", quad.name);
		// The child sits at z 300 and its mesh tops out at 30, while mChild[2] reaches 60.
		Assert.Equal(new Vector3(0, 0, 300), quad.transform.position);
		Assert.Equal(30, quad.GetComponent<MeshFilter>().mesh.bounds.max.y);
		Assert.Equal(60, Root.mChild[2].GetComponent<MeshFilter>().mesh.bounds.max.y);
	}

	[Fact]
	public void HeightsComeFromTheDeepestQuad()
	{
		CTerrainObject terrain = Start();
		View(terrain, Near, Down, 10);
		CTerrainQuad root = Root;
		Assert.Equal(45, root.RoughTerrainHeight(new Vector3(-256, 0, 1068)));
		Assert.Equal(30, root.RoughTerrainHeight(new Vector3(256, 0, 1068)));
		Vector3 pt = new Vector3(-256, 0, 556);
		// PointSampleHeight takes the point and level by ref: it returns the quad that answered,
		// writes the height into pt.y and the level into level, so -1 going in and 1 coming out
		// means a level-1 child answered.
		int level = -1;
		Assert.Same(root.mChild[0], root.PointSampleHeight(ref pt, ref level));
		Assert.Equal(15, pt.y, 3);
		Assert.Equal(1, level);
	}

	[Fact]
	public void AParentDrawsTheQuartersOfChildrenThatAreNotLoaded()
	{
		CTerrainObject terrain = Start();
		View(terrain, Far, new Vector3(16, 0, 0), 10);
		// With quad loading disabled, moving to Near leaves the children unloaded, so the root
		// must draw every quarter.
		terrain.mDisableQuadLoading = true;
		View(terrain, Near, Down, 10);
		Matrix4x4 mask = Root.GetComponent<Renderer>().sharedMaterial.GetMatrix("_MaskMat");
		// each unloaded child's 4x4 mask folds into its quarter as sums of 2x2 blocks; the childless quarter is Submask[3]
		for (int i = 0; i < 16; i++)
			Assert.Equal(i / 4 >= 2 && i % 4 >= 2 ? 1 : 4, mask[i / 4, i % 4]);
	}

	[Fact]
	public void TheNearClipFollowsTheNearestDrawnQuad()
	{
		CTerrainObject terrain = Start();
		View(terrain, Near, Down, 10);
		// 10 m over the childless quarter's box (0..60 m), looking north; near starts at 1, as the follow camera's update sets it
		terrain.sceneCamara.nearClipPlane = 1;
		View(terrain, new Vector3(256, 70, 1200), Vector3.zero, 2);
		// 10 is the camera's height of 70 less the box's top of 60, and the camera's nearClipPlane
		// must follow it.
		Assert.Equal(10, terrain.GetNearClipOfDrawnQuads(), 3);
		Assert.Equal(10, terrain.sceneCamara.nearClipPlane, 3);
	}

	[Theory, InlineData(0), InlineData(1), InlineData(2)]
	public void ABadMshIsRefusedAndTheMeshKept(int fault)
	{
		// Only GlobalSettings is created, so MeshCreator runs without the rest of the scene.
		Host.Reset();
		new GameObject("GlobalSettings").AddComponent<GlobalSettings>();
		byte[] good = File.ReadAllBytes(Path.Combine(Data, "quadtree/level01/00000/00001.msh"));
		MeshFilter mf = new GameObject("tile").AddComponent<MeshFilter>();
		Assert.True(MeshCreator.CreateMeshYUP(good, mf));
		Assert.Equal(new Vector3(0, 30, 512), mf.mesh.vertices[2]);
		// Fault 0 keeps the first 33 bytes, fault 1 drops the last byte, and fault 2 keeps the
		// length but changes byte 5.
		byte[] bad = fault == 0 ? good.Take(33).ToArray() : fault == 1 ? good.Take(good.Length - 1).ToArray() : (byte[])good.Clone();
		if (fault == 2)
			bad[5] = 0; // no triangles
		// Each bad input must return false, keep the 4-vertex mesh from the good file and leave
		// MeshesLoaded at 1.
		Assert.False(MeshCreator.CreateMeshYUP(bad, mf));
		Assert.Equal(4, mf.mesh.vertexCount);
		Assert.Equal(1, GlobalSettings.Instance.MeshesLoaded);
	}

	[Theory, InlineData(false), InlineData(true)]
	public void TheEventsArchiveBuildsItsModelsTheOceanAndTheToggleHidesThem(bool ngui)
	{
		TestScene.Start(ngui).setTerrainActive = true; // whatever the saved settings say
		Pick(ngui);
		GameObject venue = StateController.Instance.terrainLink;
		Assert.Equal("venue.utx", venue.name);
		// The direct children, in order, are the archive's two models, island then jetty.
		Transform[] models = venue.transform.Cast<Transform>().ToArray();
		Assert.Equal(new[] { "island", "jetty" }, models.Select(m => m.name));
		Assert.Equal(new Vector3(300, 10, 600), models[0].GetComponent<MeshFilter>().mesh.bounds.max);
		Material island = models[0].GetComponent<Renderer>().sharedMaterial, jetty = models[1].GetComponent<Renderer>().sharedMaterial;
		Assert.Equal("Unlit/Texture", island.shader.name);
		// Both models share a single texture object.
		Assert.Same(island.mainTexture, jetty.mainTexture);
		Material water = GameObject.Find("Ocean").GetComponent<Renderer>().sharedMaterial;
		Assert.NotNull(water.mainTexture);
		Assert.Equal(new Vector4(0, 0, 0.001f, 0.001f), water.GetVector("_TexPosition"));
		// NGUI toggles the terrain with a top-bar button and the HUD with Backslash; a second
		// toggle shows the models again.
		string toggle = ngui ? "click NGUI/Viewer/TopBar/Terrain" : "key Backslash";
		Program.Command(toggle);
		Assert.False(models[0].gameObject.activeSelf);
		Program.Command(toggle);
		Assert.True(models[1].gameObject.activeSelf);
	}

	/// <summary>
	/// Turns terrain on, makes the scene's bank StateController's textureBank and names coords.txt
	/// and the given file; the caller starts ReturnTerrain.
	/// </summary>
	static TextureController Bank(string terrain)
	{
		StateController.Instance.setTerrainActive = true;
		TextureController bank = StateController.Instance.textureBank = GameObject.Find(StateController.textureBankTag).GetComponent<TextureController>();
		bank.terrainFiles.coordsFilename = "coords.txt";
		bank.terrainFiles.universalTerrain = terrain;
		return bank;
	}

	[Fact]
	public void AKeptArchiveIsCachedUnderItsVersionAndOlderVersionsGo()
	{
		string before = Application.persistentDataPath, cache = Path.Combine(Path.GetTempPath(), "terr11-" + System.Guid.NewGuid());
		try
		{
			Host.SetDataFolder(cache);
			// A one-byte copy under version 1 is in the cache before the start.
			File.WriteAllBytes(Path.Combine(cache, "1venue.utx"), new byte[1]);
			Start();
			TextureController bank = Bank("venue.utx");
			bank.terrainFiles.bTerrainSubsists = true;
			// With version 2 the archive from example/data must be cached as 2venue.utx, and the
			// version 1 copy deleted.
			bank.terrainFiles.version = 2;
			bank.StartCoroutine(bank.ReturnTerrain());
			Host.Step(20);
			Assert.Equal(2, StateController.Instance.terrainLink.transform.childCount);
			Assert.Equal(File.ReadAllBytes(Path.Combine(Data, "venue.utx")), File.ReadAllBytes(Path.Combine(cache, "2venue.utx")));
			Assert.False(File.Exists(Path.Combine(cache, "1venue.utx")));
		}
		finally
		{
			Host.SetDataFolder(before);
			Directory.Delete(cache, true);
		}
	}

	[Fact]
	public void ALoaderCachesInNewFoldersAndClearsAnEarlierError()
	{
		string before = Application.persistentDataPath, cache = Path.Combine(Path.GetTempPath(), "terr36-" + System.Guid.NewGuid());
		try
		{
			Host.SetDataFolder(cache);
			Start();
			ResourceLoader loader = new ResourceLoader();
			StateController engine = StateController.Instance;
			// The tile's nested folders do not exist yet in the fresh cache; the file must appear
			// under the same relative path.
			engine.StartCoroutine(loader.findTexture("mapbox/15/16292/11112.png"));
			Host.Step(20);
			Assert.NotNull(loader.thisTex);
			Assert.True(File.Exists(Path.Combine(cache, "mapbox/15/16292/11112.png")));
			// A missing archive sets error; the next successful request must empty it, so one
			// failure does not stay on the loader.
			engine.StartCoroutine(loader.findUniversalTerrain(engine.dataPath + "missing.utx", "venue.utx", false, 1));
			Host.Step(20);
			Assert.NotEmpty(loader.error);
			engine.StartCoroutine(loader.findUniversalTerrain(engine.dataPath + "venue.utx", "venue.utx", false, 1));
			Host.Step(20);
			Assert.True(loader.bIsDone && loader.zipFile.Length > 0);
			Assert.Empty(loader.error);
		}
		finally
		{
			Host.SetDataFolder(before);
			Directory.Delete(cache, true);
		}
	}

	[Fact]
	public void TheMapPatchIsPlacedByItsCoordsAndCoversItsCorners()
	{
		Start();
		TextureController bank = Bank("mapbox");
		bank.StartCoroutine(bank.ReturnTerrain());
		Host.Step(20);
		GameObject patch = StateController.Instance.terrainLink;
		// The patch is placed 2 below the origin.
		Assert.Equal(new Vector3(0, -2, 0), patch.transform.position);
		Transform[] tiles = patch.transform.Cast<Transform>().ToArray();
		Assert.Equal(new[] { "15/16292/11112", "15/16292/11113", "15/16293/11112", "15/16293/11113" }, tiles.Select(t => t.name));
		// Each of the four tiles gets its own texture from mapbox/, 1 pixel wide.
		Assert.All(tiles, t => Assert.Equal(1, ((Texture2D)t.GetComponent<Renderer>().sharedMaterial.mainTexture).width));
		Bounds[] b = tiles.Select(t => t.GetComponent<MeshFilter>().mesh.bounds).ToArray();
		int zone = 0, band = 0;
		double cx, cz;
		// zone and band are passed by ref through all three conversions; both corners are measured
		// from the 50, -1 centre and must each fall inside some tile's mesh bounds.
		UTMConverter.latlon2utm(50.0, -1.0, 361, ref zone, ref band, out cx, out cz);
		foreach (var (lat, lon) in new[] { (50.004, -1.004), (49.996, -0.996) })
		{
			double x, z;
			UTMConverter.latlon2utm(lat, lon, 361, ref zone, ref band, out x, out z);
			Assert.Contains(b, t => x - cx >= t.min.x && x - cx <= t.max.x && z - cz >= t.min.z && z - cz <= t.max.z);
		}
	}

	[Fact]
	public void ReleasingTheBankWaitsForTheTerrainLoaderToFinish()
	{
		Start();
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		StateController.Instance.dataPath = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
		TextureController bank = Bank("venue.utx");
		// bHasCoords is set, so the coords count as loaded and the coroutine goes on to the
		// archive request that the listener holds open.
		bank.bHasCoords = true;
		bank.StartCoroutine(bank.ReturnTerrain());
		Host.Step(2);
		// cancelReturn while the download is pending must not destroy the bank: after ten more
		// steps it still exists.
		bank.cancelReturn();
		Host.Step(10);
		Assert.True(bank);
		// the download fails: the loader is done, and the bank goes
		silent.Stop();
		// Stopping the listener makes the request fail; up to 500 steps with 10 ms sleeps, about
		// five seconds, wait for the destroyed bank to compare false.
		for (int i = 0; i < 500 && bank; i++, System.Threading.Thread.Sleep(10))
			Host.Step();
		Assert.False(bank);
	}

	[Fact]
	public void ATeamsPatchIsPaintedOverItsRectangleOfTheTeamsTexture()
	{
		Host.Reset();
		// Only a StateController and its bank are built; the bank's single yacht entry holds the
		// 4x4 boat texture.
		TextureController bank = new GameObject("Engine").AddComponent<StateController>().textureBank = new GameObject("Bank").AddComponent<TextureController>();
		Texture2D boat = new Texture2D(4, 4), patch = new Texture2D(1, 1);
		patch.SetPixels(0, 0, 1, 1, new[] { Color.red });
		bank.yachtEntries = new[] { new yachtEntry { boatTexture = boat } };
		PatchImport import = new GameObject("Patches").AddComponent<PatchImport>();
		import.teams = new[] { new teamPatches { team = 1, patches = new[] { new texturePatch { patchTexture = patch, patchPosition = new Vector4(0.5f, 0, 1, 0.5f) } } } };
		GameObject yacht = new GameObject("Yacht");
		yacht.SetActive(false);
		// addYachtCall paints team 1's patch without a step, even with the yacht inactive; the
		// asserts treat patchPosition as x 0.5 to 1 and y 0 to 0.5, so on 4x4 pixel 2,1 turns red
		// while 1,1 and 2,2 stay clear.
		PatchImport.Instance.addYachtCall(yacht.AddComponent<YachtController>(), 1);
		Assert.Equal(Color.red, boat.GetPixel(2, 1));
		Assert.Equal(Color.clear, boat.GetPixel(1, 1));
		Assert.Equal(Color.clear, boat.GetPixel(2, 2));
	}
}
