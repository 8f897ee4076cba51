/*
 * Checks how boats are drawn: sail blend weights from the sail byte and the wind angle, wake and
 * trail meshes from the boat's track, level-of-detail swaps, combined child meshes, screen capture
 * and texture patches. Most tests build a small scene with Race, fill one boat a second with Boat,
 * and move the clock by hand with At, because the race's TimeController is disabled. The others
 * load a scene through TestScene.Loaded and drive it with commands. Extra sail parts are added to
 * the yacht prefab before Boat is called so the spawned boat carries them.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// How the boats look: sails, wakes and trails on the start's yacht prefab, fed by a race; combined
// meshes; frame capture.
public class LookTests
{
	/// <summary>
	/// A plain material; the combine test needs distinct material objects to tell the merged groups
	/// apart.
	/// </summary>
	static Material Mat() { return new Material(Shader.Find("Unlit/Texture")); }

	// The engine, a camera 450 m up, the texture bank with the start's yacht prefab, and
	// the race object as the program makes it (its clock set by the tests).
	static YachtRace Race()
	{
		Host.Reset();
		// Trails are switched on so the trail tests have trail meshes to read.
		new GameObject("Engine") { tag = "Engine" }.AddComponent<StateController>().bTrailsOn = true;
		// The camera height matters: the wake test's fade and visibility values are worked out
		// from 450 m.
		new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" }.transform.position = new Vector3(0f, 450f, 0f);
		TextureController tc = new GameObject(StateController.textureBankTag).AddComponent<TextureController>();
		tc.packetProcessorType = PacketProcessor.GetPacketProcessorType("MIROVIA2");
		tc.yachtEntries = new[] { new yachtEntry { teamName = "Red", boatTexture = new Texture2D(2, 2) } };
		tc.prefab = new GameObject("Yacht");
		// The prefab stays inactive so the template itself never runs as a boat. YachtLook then
		// adds the sails, wakes and trails that each test finds by name.
		tc.prefab.SetActive(false);
		tc.prefab.AddComponent<YachtController>();
		Program.YachtLook(tc.prefab);
		GameObject go = new GameObject("Race", typeof(YachtRace), typeof(TimeController), typeof(Active));
		// With the clock component disabled, raceTime moves only when At sets it, so each test
		// controls time exactly.
		go.GetComponent<TimeController>().enabled = false;
		go.GetComponent<YachtRace>().texContr = tc;
		return go.GetComponent<YachtRace>();
	}

	// One boat of team 1 sailing north at 5 m/s from (1000, 0, 1000), a sample a second; the sail
	// byte of each second comes from sails(t).
	static YachtController Boat(YachtRace race, float heading, System.Func<int, byte> sails)
	{
		// There are 301 samples, from 0 to 300 s. At time t the boat is at z = 1000 + 5t, so z is
		// 1150 at 30 s and 1490 at 98 s, the numbers the wake and trail tests check.
		for (int t = 0; t <= 300; t++)
			race.AddBoatData(0, 64, t, 1000f, 1000f + 5f * t, 0f, heading, 0f, 0f, sails(t), 0, true, false, 5f, 0f, 0f);
		return race.Yachts[0].contr;
	}

	static void At(YachtRace race, float t, int frames = 1)
	{
		// Setting raceTime jumps the clock forwards or back. The frames that follow let blends and
		// mesh updates react, and more frames let gradual blends settle.
		race.RaceTimeLink.raceTime = t;
		Host.Step(frames);
	}

	static T Part<T>(YachtController yc, string name) where T : Component
	{
		// Searches inactive children as well. First throws if no part has that name, which fails
		// the test at once.
		return yc.transform.GetComponentsInChildren<T>(true).First(c => c.name == name);
	}

	[Fact]
	public void SailStateByteHoistsAndDropsTheRightSails()
	{
		YachtRace race = Race();
		// The sail byte changes from 1 to 2 at 10 s. Thirty frames at 5 s and again at 15 s give
		// each sail time to finish hoisting or lowering.
		YachtController yc = Boat(race, 0f, t => (byte)(t < 10 ? 1 : 2));
		SailBlend_Jib jib = Part<SailBlend_Jib>(yc, "Jib");
		SailBlend_U5Gennaker genny = Part<SailBlend_U5Gennaker>(yc, "Gennaker");
		At(race, 5f, 30);
		Assert.Equal(0f, jib.upFactor);
		Assert.False(jib.morphRenderer.enabled);
		Assert.Equal(1f, genny.upFactor);
		At(race, 15f, 30);
		Assert.Equal(1f, jib.upFactor);
		Assert.True(jib.morphRenderer.enabled);
		Assert.Equal(0f, genny.upFactor);
		// lowered on the right (angle 180): its down shape in full
		Assert.Equal(100f, genny.morphRenderer.GetBlendShapeWeight(4), 3);
		// The jib's material takes the boat texture of the team entry.
		Assert.Same(race.texContr.yachtEntries[0].boatTexture, jib.GetComponent<Renderer>().material.mainTexture);
	}

	[Fact]
	public void WindAngleGivesTheBlendWeight()
	{
		YachtRace race = Race();
		race.AddWindData(10f, 0f, 0, 0f, 0f);
		// Heading 22.5 against the wind reading gives the mainsail angle of 202.5 checked below.
		// The 150 frames let the blend reach its target.
		YachtController yc = Boat(race, 22.5f, t => 2);
		At(race, 5f, 150);
		SailBlend_Mainsail main = Part<SailBlend_Mainsail>(yc, "Mainsail");
		Assert.Equal(202.5f, main.locAngle, 3);
		// (202.5 - 180) / 90 + 0.5
		Assert.Equal(75f, main.morphRenderer.GetBlendShapeWeight(0), 2);
	}

	[Fact]
	public void WakeVerticesFollowTheCentrePoints()
	{
		YachtRace race = Race();
		YachtController yc = Boat(race, 0f, t => 2);
		At(race, 30f, 2);
		Wake wake = Part<Wake>(yc, "Wake");
		Vector3[] v = wake.GetComponent<MeshFilter>().sharedMesh.vertices;
		// the track 1 s back, and beside the point between 0.75 s and 1 s back by 0.05 of the length
		Assert.Equal(new Vector3(1000f, 0f, 1145f), wake.transform.TransformPoint(v[4]));
		// The second row of the wake starts wakeLength vertices after the first, so this index is
		// the side point matching v[4].
		Assert.Equal(new Vector3(1004.25f, 0f, 1145.625f), wake.transform.TransformPoint(v[4 + wake.wakeLength]));
		WakePhysical wp = Part<WakePhysical>(yc, "WakePhysical");
		Mesh m = wp.GetComponent<MeshFilter>().sharedMesh;
		// the middle key of row 4 sits on the track, 0.63 ahead
		Vector3 mid = wp.transform.TransformPoint(m.vertices[4 * 5 + 2]);
		Assert.Equal(1145.63f, mid.z, 3);
		Assert.Equal(1000f, mid.x, 3);
		// 5 m/s of the speed scale 10, and the camera half way from fadeMin to fadeMax
		Assert.Equal(0.5f, m.colors[0].a, 3);
		Assert.Equal(0.5f, wp.ourMat.GetColor("_TintColor").a, 3);
		Assert.True(wp.rend.enabled);
		// Raising the camera to 700 m hides the physical wake; one frame is enough for the
		// renderer to switch off.
		Camera.main.transform.position = new Vector3(0f, 700f, 0f);
		Host.Step();
		Assert.False(wp.rend.enabled);
	}

	[Fact]
	public void APlayedRaceDrivesTheLook()
	{
		// After 3 s of play the jib is up, the trail has moved past its first slot, and the
		// physical wake has 17 rows of 5 vertices.
		TestScene.Loaded(false);
		Program.Command("wait 3");
		YachtController yc = StateController.Instance.getActiveYachtRace().Yachts[0].contr;
		Assert.Equal(1f, yc.GetComponentInChildren<SailBlend_Jib>().upFactor);
		Assert.True(yc.GetComponentInChildren<TrailMesh>().trailPoint0Idx > 0);
		WakePhysical wp = yc.GetComponentInChildren<WakePhysical>();
		Assert.Equal(17 * 5, wp.GetComponent<MeshFilter>().sharedMesh.vertexCount);
	}

	[Fact]
	public void TheOverrideModelTeamSailsItsOwnBoatAndHoistsOnTheSailByte()
	{
		TestScene.Loaded(false);
		// The Yellow Team boat uses its own model, which the AC jib part shows.
		YachtController yc = StateController.Instance.getActiveYachtRace().Yachts.First(y => y.contr.teamName == "Yellow Team").contr;
		SkinnedMeshRenderer genny = yc.GetComponentInChildren<SailBlend_Gennaker>().morphRenderer;
		Assert.NotNull(yc.GetComponentInChildren<SailBlend_ACJib>());
		// the gennaker is down on the first leg, its side path unweighted; hoisted at its rounding at 2:00 (a step stops the clock)
		Program.Command("wait 2");
		// Shapes 0 and 1 are summed so the check holds whichever side the sail is on.
		Assert.Equal(0f, genny.GetBlendShapeWeight(0) + genny.GetBlendShapeWeight(1));
		Program.Command("click HUD/TimeControl/StepForward");
		Program.Command("click HUD/TimeControl/StepForward");
		Program.Command("click HUD/TimeControl/Play");
		Program.Command("wait 22");
		Assert.Equal(100f, genny.GetBlendShapeWeight(0) + genny.GetBlendShapeWeight(1), 3);
	}

	[Fact]
	public void ABoatGrowsWithCameraDistanceAndSwapsToItsLowModel()
	{
		TestScene.Loaded(false);
		Transform boat = StateController.Instance.getActiveYachtRace().Yachts[0].contr.transform;
		// Close in, the boat keeps scale 1 and shows the high-detail hull.
		Assert.Equal(Vector3.one, boat.localScale);
		Assert.True(boat.Find("HullHigh").gameObject.activeSelf && !boat.Find("HullLow").gameObject.activeSelf);
		// From the coastline camera the boat is more than 500 m away, and the low hull replaces
		// the high one. For example, at 1250 m the scale is 1 + 750 / 500 = 2.5.
		Program.Command("click HUD/Viewer/Cameras/Coastline");
		Program.Command("wait 5");
		// 1 up to 500 m, then 1 more each 500 m
		Assert.Equal(1f + ((Camera.main.transform.position - boat.position).magnitude - 500f) / 500f, boat.localScale.x, 2);
		Assert.True(!boat.Find("HullHigh").gameObject.activeSelf && boat.Find("HullLow").gameObject.activeSelf);
	}

	[Fact]
	public void TrailHoldsTheLastSecondsAndRefillsAfterAJumpBack()
	{
		YachtRace race = Race();
		YachtController yc = Boat(race, 0f, t => 2);
		TrailMeshLine line = Part<TrailMeshLine>(yc, "TrailLine");
		// One frame at 100 s fills the trail line from the start of the data, so no animation is
		// needed to reach 49 slots.
		At(race, 100f);
		Vector3[] v = line.GetComponent<MeshFilter>().sharedMesh.vertices;
		// a slot every 2 s from the start of the data up to 98 s
		Assert.Equal(49, line.trailPoint0Idx);
		// Each slot has six vertices. Vertex 4 of slot 49 sits on the track at 98 s (z 1490), and
		// vertex 4 of slot 1 at 2 s (z 1010).
		Assert.Equal(new Vector3(1000f, 0f, 1490f), v[49 * 6 + 4]);
		Assert.Equal(new Vector3(1000f, 0f, 1010f), v[1 * 6 + 4]);
		// The jump back to 40 s has to drop every point later than the new time rather than leave
		// it drawn ahead of the boat.
		At(race, 40f);
		v = line.GetComponent<MeshFilter>().sharedMesh.vertices;
		// the slots past 42 s are taken back for points before the data
		Assert.Equal(1210f, v.Max(p => p.z), 3);
		TrailMesh trail = Part<TrailMesh>(yc, "Trail");
		Assert.Equal(22, trail.trailPoint0Idx);
		// a refilled trail is uploaded while the clock stands still
		At(race, 31f);
		// A maximum below 1220 means nothing past 44 s remains after the jump back to 31 s.
		Assert.True(trail.GetComponent<MeshFilter>().sharedMesh.vertices.Max(p => p.z) < 1220f);
		Assert.True(trail.GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void CombinedMeshesKeepEveryVertex()
	{
		Host.Reset();
		GameObject root = new GameObject("rig");
		// The root starts inactive so all three parts are in place before CombineChildren first
		// runs.
		root.SetActive(false);
		Material a = Mat(), b = Mat();
		for (int i = 0; i < 3; i++)
		{
			GameObject part = new GameObject("part" + i, typeof(MeshFilter), typeof(MeshRenderer));
			part.transform.parent = root.transform;
			part.transform.localPosition = new Vector3(10 * i, 0, 0);
			Mesh m = new Mesh();
			m.vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward };
			m.triangles = new[] { 0, 1, 2 };
			part.GetComponent<MeshFilter>().sharedMesh = m;
			// Parts 0 and 1 share material a and part 2 has b, so two combined meshes are
			// expected.
			part.GetComponent<Renderer>().sharedMaterial = i < 2 ? a : b;
		}
		root.AddComponent<CombineChildren>();
		root.SetActive(true);
		Host.Step(1);
		// The combined meshes are added after the three parts, as children 3 and 4. Their order is
		// not fixed, so they are swapped when needed.
		MeshFilter[] combined = { root.transform.GetChild(3).GetComponent<MeshFilter>(), root.transform.GetChild(4).GetComponent<MeshFilter>() };
		if (combined[0].GetComponent<Renderer>().sharedMaterial != a) System.Array.Reverse(combined);
		Assert.Same(a, combined[0].GetComponent<Renderer>().sharedMaterial);
		// Vertex 4 is part 1's Vector3.right moved by that part's 10 m offset, so its position is
		// baked into the mesh.
		Assert.Equal(new Vector3(11, 0, 0), combined[0].sharedMesh.vertices[4]);
		// The second triangle is renumbered to 3, 4, 5, after the first part's three vertices.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, combined[0].sharedMesh.triangles);
		Assert.Equal(3, combined[1].sharedMesh.vertexCount);
		// The source renderers are disabled once their meshes are combined.
		Assert.False(root.transform.GetChild(0).GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void RecordedFrameIsAPng()
	{
		Host.Reset();
		Host.SetPlatform(RuntimePlatform.WindowsPlayer);
		string dir = Directory.CreateTempSubdirectory().FullName;
		ScreenRecord rec = new GameObject("cam", typeof(Camera)).AddComponent<ScreenRecord>();
		rec.directory = dir;
		rec.record = true;
		int w = Screen.width, h = Screen.height;
		// The screen size is host state shared by the tests, so it is restored in finally even if
		// stepping throws.
		Host.SetScreen(16, 8);
		try { Host.Step(2); }
		finally { Host.SetScreen(w, h); }
		// Frames are numbered from 0001 in the chosen directory.
		byte[] png = File.ReadAllBytes(Path.Combine(dir, "screen0001.png"));
		Directory.Delete(dir, true);
		// The first four bytes begin the PNG signature. While recording, deltaTime is fixed at
		// 0.05 s.
		Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[0..4]);
		Assert.Equal(0.05f, Time.deltaTime);
	}

	[Fact]
	public void FrameTimeFollowsTheHostOnceRecordingStops()
	{
		Host.Reset();
		Host.SetPlatform(RuntimePlatform.Android);
		ScreenRecord rec = new GameObject("cam", typeof(Camera)).AddComponent<ScreenRecord>();
		rec.record = true;
		Host.Step(2);
		// Once record is false, deltaTime goes back to the frame time of the host.
		rec.record = false;
		Host.Step(2);
		Assert.Equal(Host.frameTime, Time.deltaTime);
	}

	[Fact]
	public void U5JibRightHoistStaysWithinRange()
	{
		YachtRace race = Race();
		SkinnedMeshRenderer r = new GameObject("U5Jib", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
		r.transform.parent = race.texContr.prefab.transform;
		// The sail is added to the prefab before Boat so the spawned boat carries it.
		r.gameObject.AddComponent<SailBlend_U5Jib>().morphRenderer = r;
		// Heading 10 puts the sail angle at 190, on the right. The byte drops from 2 to 0 at 10 s,
		// so the jib lowers.
		YachtController yc = Boat(race, 10f, t => (byte)(t < 10 ? 2 : 0));
		SailBlend_U5Jib jib = Part<SailBlend_U5Jib>(yc, "U5Jib");
		At(race, 5f, 30);
		At(race, 15f, 30);
		Assert.Equal(0f, jib.upFactor);
		// fully lowered on the right (angle 190): the top of the range, not 100.67
		Assert.Equal(100f, jib.morphRenderer.GetBlendShapeWeight(0), 3);
	}

	static T Jib<T>(Transform parent, string name) where T : SailBlend_Base
	{
		SkinnedMeshRenderer r = new GameObject(name, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
		// A null parent leaves the sail at the scene root with no race above it.
		r.transform.parent = parent;
		T jib = r.gameObject.AddComponent<T>();
		jib.morphRenderer = r;
		return jib;
	}

	[Fact]
	public void LoweredHalfJibIsHiddenAndTheLRJibHoistsOnTheRightWithinItsRange()
	{
		YachtRace race = Race();
		Transform pivot = new GameObject("JibPivot").transform;
		pivot.parent = race.texContr.prefab.transform;
		SailBlend_JibHalf half = Jib<SailBlend_JibHalf>(pivot, "Half");
		half.morphRenderer_Right = new GameObject("Right", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
		half.morphRenderer_Right.transform.parent = half.transform;
		// The LR jib hangs directly from the prefab, while the half jib hangs from a JibPivot
		// child.
		Jib<SailBlend_U5JibLR>(race.texContr.prefab.transform, "LR");
		// Heading -10 gives the angle 170. The byte is 0 until 10 s, so at 5 s the half jib is
		// lowered and both its renderers are hidden.
		YachtController yc = Boat(race, -10f, t => (byte)(t < 10 ? 0 : 2));
		At(race, 5f, 30);
		half = Part<SailBlend_JibHalf>(yc, "Half");
		Assert.False(half.morphRenderer.enabled || half.morphRenderer_Right.enabled);
		// angle 170, on the right: hoisted from 100 down to the sweep's 67
		SailBlend_U5JibLR lr = Part<SailBlend_U5JibLR>(yc, "LR");
		for (int i = 0; i < 20; i++)
		{
			// Single frames at the same time check that every step of the hoist, not only its end,
			// stays between 66.99 and 100.
			At(race, 15f);
			Assert.InRange(lr.morphRenderer.GetBlendShapeWeight(0), 66.99f, 100f);
		}
		Assert.Equal(67f, lr.morphRenderer.GetBlendShapeWeight(0), 3);
	}

	[Fact]
	public void U5JibWithoutARaceStillHoistsAndSwings()
	{
		Host.Reset();
		SailBlend_U5Jib jib = Jib<SailBlend_U5Jib>(null, "U5Jib");
		// Thirty frames with no race let the jib blend to its hoisted left-side weight.
		Host.Step(30);
		// up on the left: the bottom of the range
		Assert.Equal(47f, jib.morphRenderer.GetBlendShapeWeight(0), 3);
	}

	[Fact]
	public void TrailPointsShowInTheirColourAndThoseBeforeTheDataAreHidden()
	{
		YachtRace race = Race();
		race.texContr.yachtEntries[0].colour = Color.red;
		YachtController yc = Boat(race, 0f, t => 2);
		At(race, 100f);
		// Jumping back from 100 s to 41 s leaves slots to reuse for points before the data. Those
		// slots get alpha 0, while real points keep full alpha.
		At(race, 41f);
		Color[] c = Part<TrailMesh>(yc, "Trail").GetComponent<MeshFilter>().sharedMesh.colors;
		// 20 vertices a ring: slots 1 to 21 hold the points of 2 to 42 s, 22 to 49 went to points before the data
		Assert.Equal(1f, c[10 * 20].a);
		Assert.Equal(0f, c[30 * 20].a);
	}

	[Fact]
	public void EachCaptureAddsOnePatchToThePlane()
	{
		Host.Reset();
		TexturePatch patcher = new GameObject("patcher").AddComponent<TexturePatch>();
		patcher.basePlane = new GameObject("plane", typeof(MeshFilter), typeof(MeshRenderer));
		patcher.basePlane.GetComponent<Renderer>().sharedMaterial = Mat();
		patcher.captureCam = new GameObject("capture", typeof(Camera)).GetComponent<Camera>();
		patcher.imageSquare = 8;
		// There is one patch definition. Each capture adds a child to the plane, so two captures
		// give the plane plus two children.
		patcher.boatPatches = new[] { new texturePatch { patchPosition = new Vector4(0.2f, 0.3f, 0.4f, 0.5f) } };
		for (int i = 0; i < 2; i++)
		{
			// Press and release happen in separate frames so each space press counts as one
			// key-down.
			Host.PressKey(KeyCode.Space);
			Host.Step();
			Host.ReleaseKey(KeyCode.Space);
			Host.Step();
		}
		Assert.Equal(3, patcher.basePlane.GetComponentsInChildren<Transform>().Length);
	}

	[Fact]
	public void TrailRingUsesEverySlot()
	{
		YachtRace race = Race();
		// Four slots for five points, at 2 to 10 s, force the ring to wrap. The half-second steps
		// move the clock forward as it moves in play.
		race.texContr.prefab.GetComponentsInChildren<TrailMesh>(true)[0].trailNumPoints = 4;
		YachtController yc = Boat(race, 0f, t => 2);
		// points at 2, 4, 6, 8 and 10 s
		for (float t = 1f; t < 12f; t += 0.5f) At(race, t);
		// No vertex left at the origin means every slot, the wrapped one included, got a point.
		Assert.DoesNotContain(Vector3.zero, Part<TrailMesh>(yc, "Trail").GetComponent<MeshFilter>().sharedMesh.vertices);
	}

	[Fact]
	public void RibbonFirstPointCollapsesTheWholeBuffer()
	{
		YachtRace race = Race();
		YachtController yc = Boat(race, 0f, t => 2);
		// A single frame at 20 s gives the line its first point, which has to fill every vertex so
		// that none stays at the origin.
		At(race, 20f);
		Assert.DoesNotContain(Vector3.zero, Part<TrailMeshLine>(yc, "TrailLine").GetComponent<MeshFilter>().sharedMesh.vertices);
	}
}
