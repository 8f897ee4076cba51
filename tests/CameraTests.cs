/*
 * Checks the viewer's cameras frame by frame. Each test builds a small scene, usually a race made
 * active through StateController plus a main camera with CameraManager, CameraFramer and an
 * InputManager. It then advances frames with Host.Step while feeding mouse, key, touch or button
 * input, and compares the camera's pose with values worked out from the boats' layout. Several
 * poses are checked as the point reached by going a known distance along the camera's forward,
 * which tests where it stands and where it looks at once. Most tests start from Host.Reset(); the
 * uGUI and phone tests load a scene through TestScene.Loaded instead.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CameraTests
{
	// The engine and one loaded race made active as StateController does it, its boats placed by their transforms.
	static YachtRace Race(params Vector3[] boats)
	{
		GameObject engine = new GameObject("Engine");
		engine.tag = "Engine";
		StateController state = engine.AddComponent<StateController>();
		GameObject g = new GameObject("race");
		YachtRace race = g.AddComponent<YachtRace>();
		race.RaceTimeLink = g.AddComponent<TimeController>();
		race.RaceTimeLink.enabled = false;
		g.AddComponent<Active>();
		foreach (Vector3 p in boats)
		{
			GameObject y = new GameObject("yacht");
			y.transform.parent = g.transform;
			y.transform.position = p;
			race.Yachts.Add(new YachtWrapper { contr = y.AddComponent<YachtController>() });
		}
		// setPostRace picks the race by index, so this relies on the race being the first entry in
		// postRaces.races.
		state.postRaces.races.Add(race);
		state.setPostRace(0);
		return race;
	}

	// The main camera with its CameraManager and CameraFramer, and the input manager with its event system.
	static Transform Cameras<T>() where T : InputManager
	{
		GameObject events = new GameObject("EventSystem");
		// The object stays inactive while its components are added, so eventSystem is already set
		// on the InputManager when the object is activated.
		events.SetActive(false);
		events.AddComponent<T>().eventSystem = events.AddComponent<EventSystem>();
		events.SetActive(true);
		GameObject cam = new GameObject("Main Camera");
		// Tagged MainCamera so that Camera.main returns it.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraFramer>();
		cam.AddComponent<CameraManager>();
		return cam.transform;
	}

	static float Gap(Vector3 a, Vector3 b) { return (a - b).magnitude; }

	/// <summary>
	/// Gives the smallest difference between two angles in degrees, from 0 to 180. For example,
	/// Angle(350, 10) gives Repeat(520, 360) = 160, minus 180, absolute value 20.
	/// </summary>
	static float Angle(float a, float b) { return Mathf.Abs(Mathf.Repeat(a - b + 180, 360) - 180); }

	[Fact]
	public void FollowCameraFramesTheLeadingBoatsAndFollowsThem()
	{
		Host.Reset();
		YachtRace race = Race(new Vector3(100, 0, 200), new Vector3(300, 0, 400));
		Transform cam = Cameras<InputManager>();
		Host.Step(150);
		// The boats span 200 in x and in z, so the group's radius is |(200, 200)| / 2 ≈ 141.4. The
		// camera is expected three radii, ≈ 424.3, back along its forward from their centre (200,
		// 0, 300).
		float dist = 3 * new Vector2(200, 200).magnitude / 2;
		Assert.True(Gap(cam.position + cam.forward * dist, new Vector3(200, 0, 300)) < 1);
		// Moving every boat 500 in x keeps the spread, so the same distance should now reach the
		// new centre (700, 0, 300).
		foreach (YachtWrapper y in race.Yachts) y.contr.transform.position += new Vector3(500, 0, 0);
		Host.Step(150);
		Assert.True(Gap(cam.position + cam.forward * dist, new Vector3(700, 0, 300)) < 1);
	}

	[Fact]
	public void LeftDragToTheRightTurnsTheOrbitRight()
	{
		Host.Reset();
		Race(new Vector3(0, 0, 0), new Vector3(100, 0, 0));
		Transform cam = Cameras<InputManager>();
		Host.Step(150);
		float yaw = cam.eulerAngles.y;
		Host.HoldMouse(0);
		Host.MoveMouse(20, 0);
		Host.Step();
		Host.ReleaseMouse(0);
		Host.Step(2);
		// 20 px at Unity's axis sensitivity 0.1 and xSpeed 250 * 0.02: 10 degrees.
		Assert.True(Angle(cam.eulerAngles.y, yaw + 10) < 0.01f);
	}

	[Fact]
	public void NumberKeySwingsTheFollowCameraToTheUpwindView()
	{
		Host.Reset();
		YachtRace race = Race(new Vector3(0, 0, 0), new Vector3(100, 0, 0));
		race.WindMgr = race.gameObject.AddComponent<WindManager>();
		// The single wind entry, with theta 40, is the direction the check below expects the
		// upwind view's yaw to take.
		race.WindMgr.Winds.Add(new WindData { theta = 40 });
		Transform cam = Cameras<InputManager>();
		new GameObject("hud").AddComponent<NGUI_CameraHandler>();
		Host.Step(150);
		Host.PressKey(KeyCode.Alpha6);
		Host.Step();
		Host.ReleaseKey(KeyCode.Alpha6);
		Host.Step(60);
		// Pitch 10 is raised to the follow camera's lowest, 15.
		Assert.True(Angle(cam.eulerAngles.x, 15) < 0.01f && Angle(cam.eulerAngles.y, 40) < 0.01f);
	}

	[Fact]
	public void HeldZoomButtonZoomsOnceEveryFrame()
	{
		Host.Reset();
		Race(new Vector3(0, 0, 0), new Vector3(400, 0, 300));
		Transform cam = Cameras<InputManager>();
		UI_ButtonHeld held = new GameObject("zoom in").AddComponent<UI_ButtonHeld>();
		held.callFunction = new UnityEngine.Events.UnityEvent();
		held.callFunction.AddListener(held.gameObject.AddComponent<UI_CameraHandler>().onZoomIn);
		Host.Step(150);
		float dist = Gap(cam.position, new Vector3(200, 0, 150));
		// Pressed for three frames, onZoomIn is expected to run once per frame. Each run cuts the
		// distance to the centre (200, 0, 150) by 5%, giving 0.95³ ≈ 0.857.
		held.pressed(null);
		Host.Step(3);
		held.notpressed(null);
		Host.Step(2);
		Assert.Equal(0.95f * 0.95f * 0.95f, Gap(cam.position, new Vector3(200, 0, 150)) / dist, 3);
	}

	[Fact]
	public void CourseViewGlidesOverTheLegAndAnOrbitHandsBackToTheFollowCamera()
	{
		Host.Reset();
		YachtRace race = Race(new Vector3(0, 0, 0), new Vector3(100, 0, 0));
		foreach (int key in new[] { 0, 200, 1 })
		{
			GameObject mark = new GameObject("mark");
			mark.transform.parent = race.transform;
			BuoyController buoy = mark.AddComponent<BuoyController>();
			buoy.key = key;
			// Keys 0 and 200 get x = -100 and 100 at y 0, the ends of a start line centred on the
			// origin; key 1 gets (0, 1000). positionY shows up as world z in the checks, so the
			// leg runs 1000 along z and its middle is (0, 0, 500).
			buoy.Positions.Add(new BuoyPosRotTime { positionX = key == 1 ? 0 : key - 100, positionY = key == 1 ? 1000 : 0, theta = -1 });
			race.Buoys.Add(new BuoyWrapper { contr = buoy });
		}
		Transform cam = Cameras<InputManager>();
		UI_CameraButton button = new GameObject("course").AddComponent<UI_CameraButton>();
		button.camState = 2;
		Host.Step(150);
		button.trigger(true);
		Host.Step(60);
		// The middle of the start line (on the origin) and the first mark, from 1.1 times the leg's length.
		Assert.True(Gap(cam.position + cam.forward * 1100, new Vector3(0, 0, 500)) < 1);
		Host.HoldMouse(0);
		Host.MoveMouse(20, 0);
		Host.Step();
		Host.ReleaseMouse(0);
		Host.Step(150);
		// The camera is back on the follow camera, framing the boats' centre (50, 0, 0). Their
		// radius is 100 / 2 = 50, and three radii gives a distance of 150.
		Assert.True(Gap(cam.position + cam.forward * 150, new Vector3(50, 0, 0)) < 1);
	}

	[Fact]
	public void DoubleClickOnALeaderboardRowPutsTheTargetCameraOnTheBoat()
	{
		Host.Reset();
		YachtRace race = Race(new Vector3(0, 0, 0), new Vector3(400, 0, 0));
		YachtController boat = race.Yachts[1].contr;
		boat.gameObject.AddComponent<BoxCollider>().size = new Vector3(4, 10, 12);
		boat.viewTarget = new GameObject("viewTarget");
		boat.viewTarget.transform.parent = boat.transform;
		// The view target sits 5 above the boat at (400, 0, 0), that is at (400, 5, 0). The check
		// expects it at the collider's diagonal, √260 ≈ 16.1, along the camera's forward.
		boat.viewTarget.transform.localPosition = new Vector3(0, 5, 0);
		Transform cam = Cameras<InputManager>();
		GameObject row = new GameObject("row");
		row.AddComponent<NGUI_LegendValues>().ourYacht = race.Yachts[1];
		Host.Step(60);
		// Two clicks on the same row with no frame between them make the double click.
		UICamera.Click(row);
		UICamera.Click(row);
		Host.Step(60);
		Assert.Same(boat.viewTarget.transform, CameraManager.Instance.currentTarget());
		// Framed from twice the collider's half-diagonal.
		Assert.True(Gap(cam.position + cam.forward * new Vector3(4, 10, 12).magnitude, new Vector3(400, 5, 0)) < 0.01f);
	}

	[Fact]
	public void ClickOnAUguiLeaderboardRowPutsTheCameraOnItsBoat()
	{
		TestScene.Loaded(false);
		UI_LegendValues row = Object.FindObjectsOfType(typeof(UI_LegendValues)).Cast<UI_LegendValues>().First(r => r.ourYacht.contr.teamName == "Red Team");
		row.GetComponent<Button>().onClick.Invoke();
		Host.Step();
		Assert.Same(row.ourYacht.contr.viewTarget.transform, CameraManager.Instance.currentTarget());
	}

	[Fact]
	public void ThePhoneBuildTurnsAndZoomsByTouch()
	{
		TestScene.Loaded(false, "--phone");
		// orthographicSize is half the camera's view height, so the phone HUD spans 1000 units
		// vertically.
		Assert.Equal(500f, Program.hud.transform.Find("GUICamera").GetComponent<Camera>().orthographicSize);
		Transform cam = Camera.main.transform;
		float yaw = cam.eulerAngles.y, height = cam.position.y;
		Program.Command("touch 1 40 0");
		Assert.True(Angle(cam.eulerAngles.y, yaw + 20) < 0.01f);
		Program.Command("touch pinch 10");
		Program.Command("wait 1");
		Assert.True(cam.position.y < height - 10f);
	}

	/// <summary>
	/// Logs each mouse call it gets as text in got and returns consume. The next test expects a
	/// true return to keep later receivers from being asked.
	/// </summary>
	class Receiver : MouseInputReceiver
	{
		public bool consume;
		public List<string> got = new List<string>();
		public bool ReceiveMouseButton(int mb, MouseButtonAction action) { got.Add(mb + " " + action); return consume; }
		public bool ReceiveMouseScroll(float scrollValue) { got.Add("scroll " + scrollValue); return consume; }
	}

	[Fact]
	public void ReceiversAreAskedInOrderAndOneThatReturnsTrueStopsTheRest()
	{
		Host.Reset();
		GameObject events = new GameObject("EventSystem");
		events.SetActive(false);
		InputManager input = events.AddComponent<InputManager>();
		input.eventSystem = events.AddComponent<EventSystem>();
		events.SetActive(true);
		Receiver last = new Receiver(), first = new Receiver { consume = true };
		// first is subscribed after last but at InputOrder.Globe. Because last, which never
		// consumes, gets nothing, first must be asked before it. The order therefore comes from
		// InputOrder, not from the order of subscription.
		input.SubscribeToMouseActions(InputManager.InputOrder.MouseOvers, last);
		input.SubscribeToMouseActions(InputManager.InputOrder.Globe, first);
		Host.Scroll(0.5f);
		Host.HoldMouse(1);
		Host.Step(2);
		Host.ReleaseMouse(1);
		Host.Step();
		// Trace: frame 1 gives scroll 0.5, then 1 DOWN and 1 HELD; frame 2 gives scroll 0 and 1
		// HELD; the release frame gives scroll 0 and 1 UP. So scroll is reported every frame, even
		// at 0, ahead of button events. The pressing frame also counts as held, and the release
		// frame does not.
		Assert.Equal(new[] { "scroll 0.5", "1 DOWN", "1 HELD", "scroll 0", "1 HELD", "scroll 0", "1 UP" }, first.got);
		Assert.Empty(last.got);
	}

	[Fact]
	public void OneFingerOrbitsAndAPinchZoomsOnAPhone()
	{
		Host.Reset();
		Host.SetScreen(1000, 600);
		Race(new Vector3(0, 0, 0), new Vector3(400, 0, 300));
		Transform cam = Cameras<InputManagerIOS>();
		Host.Step(150);
		float dist = Gap(cam.position, new Vector3(200, 0, 150));
		Host.SetTouches(new Touch { position = new Vector2(400, 300) }, new Touch { fingerId = 1, position = new Vector2(500, 300) });
		Host.Step();
		// The spread grows from 100 px to 110 px and is then held for three frames. The check
		// still expects a single 0.8 step, so zoom follows the change in spread, not the spread
		// itself.
		Host.SetTouches(new Touch { position = new Vector2(400, 300) }, new Touch { fingerId = 1, position = new Vector2(510, 300) });
		Host.Step(3);
		Host.SetTouches();
		Host.Step(3);
		// Spreading 10 px on a 1000 px screen scrolls 20 * 0.01: one frame of zoom by 0.8.
		Assert.Equal(0.8f, Gap(cam.position, new Vector3(200, 0, 150)) / dist, 3);
		float yaw = cam.eulerAngles.y;
		Host.SetTouches(new Touch { position = new Vector2(400, 300) });
		Host.Step();
		// A 20 px move is expected to turn the yaw by 10 degrees, the same as the 20 px mouse
		// drag.
		Host.SetTouches(new Touch { position = new Vector2(420, 300), deltaPosition = new Vector2(20, 0), phase = TouchPhase.Moved });
		Host.Step();
		Host.SetTouches();
		Host.Step(2);
		Assert.True(Angle(cam.eulerAngles.y, yaw + 10) < 0.01f);
	}

	[Fact]
	public void OrbitZoomSideViewLooksAcrossTheWindAtTheGroup()
	{
		Host.Reset();
		YachtRace race = Race(new Vector3(0, 0, 0), new Vector3(300, 0, 400), new Vector3(100, 0, 100));
		race.WindMgr = race.gameObject.AddComponent<WindManager>();
		race.WindMgr.Winds.Add(new WindData { theta = 40 });
		new GameObject("config") { tag = "StartupConfig" }.AddComponent<StartupConfig>();
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		MouseOrbitZoom orbit = camera.AddComponent<MouseOrbitZoom>();
		orbit.setView(MouseOrbitZoom.SIDE);
		// The boats' bounds run from (0, 0, 0) to (300, 0, 400), giving a centre of (150, 0, 200),
		// a diagonal of 500 and a radius of 250. The point (75, 0, 100) used half way is the
		// midpoint between the origin and that centre.
		Host.Step(76);
		// Half way the smoothstep is at one half: half way from the start pose's distance 10 to the group's.
		Assert.Equal((10 + 750) / 2f, Gap(camera.transform.position, new Vector3(75, 0, 100)), 1);
		Host.Step(90);
		// Wind 40 + 90 degrees, pitch yviewangle 10, three times the group's radius 250 from its centre.
		Vector3 want = new Vector3(150, 0, 200) + Quaternion.Euler(10, 130, 0) * new Vector3(0, 0, -750);
		Assert.True(Gap(camera.transform.position, want) < 0.1f);
		Assert.Equal(MouseOrbitZoom.FREEMODE, MouseOrbitZoom.mode);
	}

	[Fact]
	public void FollowCameraRaisesATargetPitchAboveTheHorizonToItsLowest()
	{
		Host.Reset();
		Race(new Vector3(0, 0, 0), new Vector3(100, 0, 0));
		Cameras<InputManager>();
		Camera cam = new GameObject("cam").AddComponent<Camera>();
		Camera_Follow follow = new Camera_Follow(cam, null, new Vector3(0, 100, -100), Quaternion.Euler(45, 0, 0));
		// A pitch of -10 looks up from below the horizon; as in the number-key test, the check
		// expects 15.
		follow.setTargetAngle(Quaternion.Euler(-10, 40, 0));
		// The test drives the follow camera itself by calling UpdateCam after each Host.Step.
		for (int i = 0; i < 60; i++) { Host.Step(); follow.UpdateCam(); }
		Assert.True(Angle(cam.transform.eulerAngles.x, 15) < 0.01f);
	}

	[Fact]
	public void TargetCameraFocusesOnTheSeaAndPansWithinTheFleetWithoutAFramer()
	{
		Host.Reset();
		// Clears the static CameraFramer.Instance through reflection, so Camera_Target is built
		// with no framer even if an earlier test left one set.
		typeof(CameraFramer).GetProperty("Instance").SetValue(null, null);
		Race(new Vector3(0, 0, 0), new Vector3(400, 0, 300));
		Camera cam = new GameObject("cam").AddComponent<Camera>();
		cam.transform.position = new Vector3(100, 300, -150);
		cam.transform.rotation = Quaternion.Euler(45, 0, 0);
		// Pitched 45 degrees down from (100, 300, -150), the view meets the sea after 300 forward
		// in z, at (100, 0, 150).
		Camera_Target target = new Camera_Target(cam, null);
		// the point of the sea straight ahead
		Assert.True(Gap(target.camTarget(), new Vector3(100, 0, 150)) < 0.01f);
		for (int i = 0; i < 60; i++) { Host.Step(); target.LateUpdateCam(); }
		Assert.True(Gap(cam.transform.position, new Vector3(100, 300, -150)) < 0.01f);
		// within the boats' circle a pan and its way back end where they began, pulled neither to the origin nor the centre
		target.MoveFocus(0.05f, 0f);
		target.LateUpdateCam();
		Assert.True(target.camTarget().x > 101);
		target.MoveFocus(-0.05f, 0f);
		target.LateUpdateCam();
		Assert.True(Gap(target.camTarget(), new Vector3(100, 0, 150)) < 0.05f);
	}

	[Fact]
	public void ABoatWithoutAMainCameraKeepsUnitScale()
	{
		Host.Reset();
		GameObject boat = new GameObject("boat");
		boat.transform.localScale = new Vector3(2, 2, 2);
		boat.AddComponent<CameraScaleObject>();
		// No object is tagged MainCamera here, and the scale of 2 set above is expected back at
		// one after two frames.
		Host.Step(2);
		Assert.Equal(Vector3.one, boat.transform.localScale);
	}

	[Fact]
	public void ScaledBoatSwapsItsDetailWithHysteresis()
	{
		Host.Reset();
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		GameObject boat = new GameObject("boat");
		CameraScaleObject scaler = boat.AddComponent<CameraScaleObject>();
		scaler.yachtLow = new GameObject("low");
		scaler.yachtHigh = new GameObject("high");
		// Only the low model starts inactive, so a true result at 720 means a swap has already
		// taken place.
		scaler.yachtLow.SetActive(false);
		bool[] low = new bool[3];
		float[] distances = { 720, 680, 640 };
		for (int i = 0; i < 3; i++)
		{
			camera.transform.position = new Vector3(0, distances[i], 0);
			Host.Step();
			low[i] = scaler.yachtLow.activeSelf && !scaler.yachtHigh.activeSelf;
		}
		// The boat goes to low at 720, stays low at 680 and returns to high only at 640. Going
		// back to high therefore needs a shorter distance than going to low.
		Assert.Equal(new[] { true, true, false }, low);
		Assert.Equal(1 + 140 / 500f, boat.transform.localScale.x, 4);
	}
}
