// The start: the host's part of a Unity build. It creates the objects that scene 0 (start-up config,
// native bridge, texture bank) and scene 1 (engine, main camera, HUD in one of two skins) would hold,
// with the values an inspector would set, runs the player loop at Host.frameTime and acts on the
// commands read from standard input, one per line (README.md, "Start").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// Both fields are set once by Build. Prefabs is the inactive holder that every Template is
	/// parented under, so Build has to create it before any scene code runs. Hud is the root
	/// returned by NguiHud or UguiHud; HudParts, the part builders, Command and Show all read it,
	/// so it must be assigned before HudParts.
	/// </summary>
	public static GameObject prefabs, hud;

	public static void Main(string[] args)
	{
		// The first argument is the data folder, and a missing argument throws before anything is
		// built. The whole array is passed on as flags, so "--ngui" and the device and panel flags
		// can appear in any position.
		Build(args[0], args.Contains("--ngui"), args);
		// the viewer is up (AWAKE to the host) before the commands
		Host.Step(2);
		string line;
		// The loop stops when the host reports a quit request, when standard input ends (ReadLine
		// returns null) or when Command returns false for "quit". The quit request is tested
		// first, so no further line is read after one is raised.
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null && Command(line)) { }
	}

	// --phone or --tablet: the native app's build, with the phone's platform and touch input.
	public static void Build(string dataFolder, bool ngui, params string[] flags)
	{
		// "--phone" is tested before "--tablet", so passing both gives PHONE. Passing neither
		// gives WEB.
		StateController.enDeviceType device = flags.Contains("--phone") ? StateController.enDeviceType.PHONE : flags.Contains("--tablet") ? StateController.enDeviceType.TABLET : StateController.enDeviceType.WEB;
		// PHONE and TABLET both report IPhonePlayer. Only WEB reports WindowsPlayer, so platform
		// checks cannot tell phone from tablet; deviceType can.
		Host.SetPlatform(device == StateController.enDeviceType.WEB ? RuntimePlatform.WindowsPlayer : RuntimePlatform.IPhonePlayer);
		prefabs = new GameObject("Prefabs");
		// The holder is inactive, so every template beneath it stays inactive in the hierarchy,
		// and none of their Awake or Update methods run while they are only templates.
		prefabs.SetActive(false);
		Host.AddLayer("GUI", 8);
		Host.AddLayer("NGUI_Leaderboard", 9);
		// Scene 0's objects (config, native bridge, texture bank) exist before any scene 1 object
		// is created, matching the order in which the two scenes would load.
		Scene0();
		Scene1(dataFolder, ngui, device);
		// the Solvetro clock and scores panel (the data folder's SolvetroScores.txt), drawn with OnGUI
		if (flags.Contains("--solvetro")) new GameObject("Solvetro", typeof(SolvetroClock), typeof(OnGUIDisplaySolvetro));
		// The loaded level is reported as 1 only after both scenes' objects and the optional panel
		// exist.
		Host.SetLoadedLevel(1);
	}

	static void Scene0()
	{
		// The tag lets other objects find the config with FindWithTag rather than by a reference.
		GameObject config = new GameObject("StartupConfig") { tag = "StartupConfig" };
		StartupConfig startup = config.AddComponent<StartupConfig>();
		// A single post-race menu entry that names the event file and the race file.
		startup.menuItems = new[] { new PostRacesMenuItem { eventVenue = "Plain Regatta", eventFolder = "", eventFilename = "event.xml", raceFilename = "race.bin" } };
		// The "native" command finds this object by its exact name, so renaming it stops that
		// command from reaching it.
		new GameObject("NativeToUnityCalls").AddComponent<NativeToUnityCalls>().configLink = startup;
		// The bank's object is named by StateController.textureBankTag rather than by a literal
		// string.
		TextureController bank = new GameObject(StateController.textureBankTag).AddComponent<TextureController>();
		// A 2×2 texture named "none" serves as the bank's colour board.
		bank.colorBoard = new Texture2D(2, 2) { name = "none" };
		// Yacht builds only the controller, mast tip, view target and hulls. YachtLook then adds
		// the default sails, wakes and trails.
		bank.prefab = Yacht("Yacht");
		YachtLook(bank.prefab);
		// There are four extra boats, indexed 0 AC, 1 Star, 2 U5 and 3 U5LR.
		bank.selectableYachts = OtherYachts();
		// The mark template carries only a BuoyController, so Look's renderer and material steps
		// are not applied to it.
		bank.buoyPrefab = Template("Mark", typeof(BuoyController));
		// the race parents its copies before it activates them, so that their Awake finds the race
		foreach (GameObject g in bank.selectableYachts.Append(bank.prefab).Append(bank.buoyPrefab)) g.SetActive(false);
	}

	static void Scene1(string dataFolder, bool ngui, StateController.enDeviceType device)
	{
		// Both loader components are added at construction, before StateController is added.
		GameObject engine = new GameObject("Engine", typeof(FileLoadManager), typeof(DatafileDownloader)) { tag = "Engine" };
		engine.AddComponent<StateController>().dataPath = new Uri(Path.GetFullPath(dataFolder) + "/").AbsoluteUri;
		// terrain on, as the inspector sets it; the uGUI settings menu then applies the saved choice
		engine.GetComponent<StateController>().setTerrainActive = true;
		engine.GetComponent<StateController>().deviceType = device;
		// Each terrain object the loader makes comes from this inactive template, which has a mesh
		// filter, a renderer and a fileWriter.
		new GameObject("Terrain", typeof(TerrainPatchGenerator), typeof(UTRterrainLoader)).GetComponent<UTRterrainLoader>().terrainObjectPrefab =
			Template("TerrainObject", typeof(MeshFilter), typeof(MeshRenderer), typeof(fileWriter));
		// The streamed quadtree terrain (data folder's quadtree/), 1 km square north of the course, its quads'
		// shared settings, and the cameras that take their near clip from its drawn quads.
		new GameObject("GlobalSettings").AddComponent<GlobalSettings>().quadMaterial = new Material(Shader.Find("Terrain"));
		CTerrainObject quads = new GameObject("QuadTerrain").AddComponent<CTerrainObject>();
		quads.terrainFolder = "quadtree/";
		quads.mOriginX = -512;
		quads.mOriginY = 300;
		// The camera's start pose, looking 30 degrees down, is where its modes take their orbit angles from.
		GameObject camera = new GameObject("MainCamera", typeof(Camera), typeof(CameraFramer)) { tag = "MainCamera" };
		camera.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
		// The near-clip camera is assigned to the quad terrain before the camera's own manager
		// exists.
		quads.sceneCamara = camera.GetComponent<Camera>();
		// Deactivating the camera defers the new CameraManager's Awake and OnEnable until the
		// reactivation below. By then its terrain field is already set and the 30-degree start
		// pose is in place.
		camera.SetActive(false);
		camera.AddComponent<CameraManager>().terrain = quads;
		camera.SetActive(true);
		// The same pattern is used here. While the object is inactive, the input manager and
		// EventSystem are added and linked, and nothing runs until the object is activated.
		GameObject events = new GameObject("EventSystem");
		events.SetActive(false);
		(device == StateController.enDeviceType.WEB ? events.AddComponent<InputManager>() : events.AddComponent<InputManagerIOS>()).eventSystem = events.AddComponent<UnityEngine.EventSystems.EventSystem>();
		events.SetActive(true);
		// Hud must be set before HudParts, which finds "Viewer" and other children through it.
		hud = ngui ? NguiHud() : UguiHud();
		HudParts(ngui);
	}

	// A prefab: an active object under the inactive Prefabs holder, so Instantiate gives live copies.
	public static GameObject Template(string name, params Type[] components)
	{
		// Components listed here are added at construction. Callers add configured components
		// afterwards.
		GameObject g = new GameObject(name, components);
		g.transform.SetParent(prefabs.transform);
		return g;
	}

	public static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		// Parent must not be null, because its transform is read. The new object starts at the
		// world origin, like every object built here.
		GameObject g = new GameObject(name, components);
		g.transform.SetParent(parent.transform);
		return g;
	}

	// A boat: its controller, with the mast tip that the labels follow and the camera's view target, grown
	// with camera distance and drawn with its low or high model.
	static GameObject Yacht(string name)
	{
		// All boats, including the four extra ones, are templates under the Prefabs holder.
		GameObject g = Template(name, typeof(YachtController));
		YachtController yacht = g.GetComponent<YachtController>();
		yacht.mastTip = Child(g, "MastTip").transform;
		// The mast tip sits 20 units above the boat's origin in local space, so labels that follow
		// it ride above the hull.
		yacht.mastTip.localPosition = new Vector3(0f, 20f, 0f);
		// The view target is left at the boat's local origin.
		yacht.viewTarget = Child(g, "ViewTarget");
		yacht.LabelFade = 1f;
		// The scaler is given two hull children, each with its own MeshRenderer, for its low and
		// high models.
		CameraScaleObject scale = g.AddComponent<CameraScaleObject>();
		scale.yachtLow = Child(g, "HullLow", typeof(MeshRenderer));
		scale.yachtHigh = Child(g, "HullHigh", typeof(MeshRenderer));
		return g;
	}

	// The boats a team's overridemodel names, with the other sail models as they are rigged together: AC (main,
	// AC jib, gennaker), Star (star sail, half jib), U5 (main, U5 jib, spinnaker), U5LR (main, LR jib and gennaker).
	static GameObject[] OtherYachts()
	{
		// The order of this array fixes the indices used below, and it is also the order of the
		// bank's selectableYachts.
		GameObject[] boats = { Yacht("AC"), Yacht("Star"), Yacht("U5"), Yacht("U5LR") };
		// Only AC, U5 and U5LR get a mainsail; the Star boat's main is the StarSail.
		foreach (int i in new[] { 0, 2, 3 }) Sail<SailBlend_Mainsail>(boats[i], "Mainsail");
		Sail<SailBlend_ACJib>(boats[0], "Jib");
		SailBlend_Gennaker genny = Sail<SailBlend_Gennaker>(boats[0], "Gennaker");
		// ID 1 is the same alternate-sail ID the default yacht's gennaker uses. The U5 spinnaker
		// and U5LR gennaker below use it as well.
		genny.alternateSailID = 1;
		// Each field names a pair of blend-shape indices. The five pairs together cover indices 0
		// to 9 without overlap.
		genny.morphPathLR = new[] { 0, 1 };
		genny.morphUpLeft = new[] { 2, 3 };
		genny.morphUpRight = new[] { 4, 5 };
		genny.morphDownLeft = new[] { 6, 7 };
		genny.morphDownRight = new[] { 8, 9 };
		// The straight 0→1 curve maps its input unchanged.
		genny.upControlMain = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		SailBlend_StarClass star = Sail<SailBlend_StarClass>(boats[1], "StarSail");
		star.morphPathLR = new[] { 0, 1 };
		star.morphPathForwardLR = new[] { 2, 3 };
		star.morphForwardBlend = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		// The Star jib hangs from its own JibPivot child, as the default yacht's jib does in
		// YachtLook.
		SailBlend_JibHalf half = Sail<SailBlend_JibHalf>(Child(boats[1], "JibPivot"), "Jib");
		// The half jib has a second skinned renderer for its right side. That renderer gets its
		// own "Jib" material, separate from the one Look gives the jib object.
		half.morphRenderer_Right = Child(half.gameObject, "Right", typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
		half.morphRenderer_Right.sharedMaterial = new Material(Shader.Find("Jib"));
		Sail<SailBlend_U5Jib>(boats[2], "Jib");
		Sail<SailBlend_U5Spinaker>(boats[2], "Spinaker").alternateSailID = 1;
		Sail<SailBlend_U5JibLR>(boats[3], "Jib");
		Sail<SailBlend_U5GennakerLR>(boats[3], "Gennaker").alternateSailID = 1;
		// Rig runs after every sail exists, because it links each sail found anywhere under the
		// boat, including under JibPivot, to that sail's renderer.
		foreach (GameObject boat in boats) Rig(boat);
		return boats;
	}

	/// <summary>
	/// Sails carry only a SkinnedMeshRenderer, so Look puts the material on that renderer and Rig
	/// later links it as the morph renderer.
	/// </summary>
	static T Sail<T>(GameObject parent, string name) where T : Component { return Look<T>(parent, name, typeof(SkinnedMeshRenderer)); }

	// The sails (bit 2 main and jib, bit 1 gennaker), the wakes and the trails of a yacht; each sail's
	// blend shapes are the indices its script weights, and every part has its own blank material.
	public static void YachtLook(GameObject yacht)
	{
		// The default yacht is the bank's prefab. Its mainsail sits directly on the boat, and the
		// jib sits under a JibPivot child.
		Look<SailBlend_Mainsail>(yacht, "Mainsail", typeof(SkinnedMeshRenderer));
		SailBlend_Jib jib = Look<SailBlend_Jib>(Child(yacht, "JibPivot"), "Jib", typeof(SkinnedMeshRenderer));
		// The jib takes three pairs of blend-shape indices: 0–1, 2–3 and 4–5.
		jib.morphPathLR = new[] { 0, 1 };
		jib.morphUp = new[] { 2, 3 };
		jib.morphDown = new[] { 4, 5 };
		SailBlend_U5Gennaker genny = Look<SailBlend_U5Gennaker>(yacht, "Gennaker", typeof(SkinnedMeshRenderer));
		genny.alternateSailID = 1;
		// Unlike the array fields on other sails, this gennaker takes one blend-shape index for
		// each direction, 1 to 4.
		genny.morphUpLeft = 1;
		genny.morphUpRight = 2;
		genny.morphDownLeft = 3;
		genny.morphDownRight = 4;
		// Rig runs last, after all three sails exist.
		Rig(yacht);
	}

	static void Rig(GameObject yacht)
	{
		// Passing true also finds sails on inactive children. Each sail's morphRenderer is the
		// SkinnedMeshRenderer on its own object.
		foreach (SailBlend_Base sail in yacht.GetComponentsInChildren<SailBlend_Base>(true))
			sail.morphRenderer = sail.GetComponent<SkinnedMeshRenderer>();
		Look<Wake>(yacht, "Wake", typeof(MeshFilter), typeof(MeshRenderer));
		WakePhysical wake = Look<WakePhysical>(yacht, "WakePhysical", typeof(MeshFilter), typeof(MeshRenderer));
		// The shape rises and falls twice along the wake, peaking at 0.25 and 0.75 and touching 0
		// at both ends and in the middle.
		wake.WakeShape = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(0.5f, 0f), new Keyframe(0.75f, 1f), new Keyframe(1f, 0f));
		// Height and alpha share one AnimationCurve instance, so editing the keys of either one
		// changes both.
		wake.WakeHeight = wake.WakeAlpha = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
		// The width grows from 1 at the start of the wake to 3 at its end.
		wake.WakeWidth = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 3f));
		wake.speedAlpha = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		wake.matCol = Color.white;
		wake.bWillFade = true;
		// No component types are passed for the two trails, so the Renderer that Look sets the
		// material on has to come with the trail component itself.
		Look<TrailMesh>(yacht, "Trail");
		Look<TrailMeshLine>(yacht, "TrailLine");
	}

	/// <summary>
	/// The part's name is also the name of its shader, and each part gets a new Material instance,
	/// so no two parts share one. The child must end up with a Renderer, from the types passed or
	/// from T.
	/// </summary>
	static T Look<T>(GameObject parent, string name, params Type[] components) where T : Component
	{
		GameObject g = Child(parent, name, components);
		T part = g.AddComponent<T>();
		g.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find(name));
		return part;
	}

	static Text Label(GameObject parent, string name, string text)
	{
		// The uGUI Text sits on its own child, so Find and Shown can match the parent by the text
		// it displays.
		Text t = Child(parent, name, typeof(Text)).GetComponent<Text>();
		t.text = text;
		return t;
	}

	static UILabel NLabel(GameObject parent, string name, string text)
	{
		// This is the NGUI counterpart of Label, with the same child layout.
		UILabel l = Child(parent, name, typeof(UILabel)).GetComponent<UILabel>();
		l.text = text;
		return l;
	}

	static GameObject UguiHud()
	{
		// The "UIObject" tag marks the uGUI root. The NGUI root is tagged "NGUI" instead.
		GameObject root = new GameObject("HUD") { tag = "UIObject" };
		GameObject time = Child(root, "TimeControl");
		// ToArray forces the lazy Select to create the four buttons in this order. Indices 0 to 3
		// are then Play, Stop, FastForward and FastRewind.
		UI_StateButton[] states = new[] { "Play", "Stop", "FastForward", "FastRewind" }.Select(n =>
		{
			GameObject g = Child(time, n, typeof(Image), typeof(Button));
			// the fast buttons swap an on and an off image, the others tint theirs
			UI_StateButton b = n.StartsWith("Fast") ? g.AddComponent<UI_ImageStateButton>() : g.AddComponent<UI_StateButton>();
			// Fast buttons take their "On" child image as buttonimg. Play and Stop use the image
			// on the button itself.
			b.buttonimg = n.StartsWith("Fast") ? Child(g, "On", typeof(Image)).GetComponent<Image>() : g.GetComponent<Image>();
			// The pattern matches only the two Fast buttons, so only they get an "Off" child.
			if (b is UI_ImageStateButton swap) swap.buttonOff = Child(g, "Off", typeof(Image)).GetComponent<Image>();
			return b;
		}).ToArray();
		UI_TimeControl timeControl = time.AddComponent<UI_TimeControl>();
		timeControl.playButton = states[0];
		timeControl.stopButton = states[1];
		timeControl.fastForwardButton = states[2];
		timeControl.fastRewindButton = states[3];

		GameObject menuObject = Child(root, "Menu");
		GameObject menuBase = Child(menuObject, "MenuBase");
		GameObject history = Child(menuBase, "Historical", typeof(Image), typeof(Button), typeof(UI_MenuLoadDisable));
		Label(history, "Text", "Past races");
		// This template is looked up again by the name "ListButton" when the viewer's race list is
		// built, so both places must keep that name.
		GameObject listButton = Template("ListButton", typeof(Image), typeof(Button));
		Label(listButton, "Text", "");
		Child(listButton, "Image", typeof(Image));
		GameObject races = Child(menuBase, "Races");
		UI_DropDown_Historical list = races.AddComponent<UI_DropDown_Historical>();
		list.buttonPrefab = listButton;
		// The list is activated before animateList is called, because its object starts out
		// without having been shown.
		history.GetComponent<Button>().onClick.AddListener(() => { races.SetActive(true); list.animateList(); });
		GameObject bar = Child(menuBase, "LoadingBar", typeof(CanvasGroup));
		UI_LoadingBar loadingBar = bar.AddComponent<UI_LoadingBar>();
		loadingBar.loadingBar = Child(bar, "Slider", typeof(Slider)).GetComponent<Slider>();
		loadingBar.loadingText = Label(bar, "Text", "");
		// HudParts finds this child by the name "Viewer", and NguiHud creates one with the same
		// name.
		GameObject viewer = Child(root, "Viewer");
		UI_MainMenuHandler menu = menuObject.AddComponent<UI_MainMenuHandler>();
		menu.MainMenu_Base = menuBase;
		// The uGUI menu has a single viewer base.
		menu.viewerBases = new[] { viewer };
		menu.loadingComments = Label(menuBase, "Comments", "");
		menu.dataBar = loadingBar;
		return root;
	}

	static GameObject NguiHud()
	{
		GameObject root = new GameObject("NGUI") { tag = "NGUI" };
		// Indices 0 to 3 are the plain buttons and 4 to 7 the "On" variants, in the order stop,
		// play, fast forward, fast rewind. PlaybackParts finds them again as name and name + "On".
		GameObject[] buttons = new[] { "Stop", "Play", "FastForward", "FastRewind", "StopOn", "PlayOn", "FastForwardOn", "FastRewindOn" }
			.Select(n => Child(root, n, typeof(UIButton))).ToArray();
		NGUI_TimeControl timeControl = root.AddComponent<NGUI_TimeControl>();
		timeControl.stopButton = buttons[0];
		timeControl.playButton = buttons[1];
		timeControl.fastForwardButton = buttons[2];
		timeControl.fastRewindButton = buttons[3];
		timeControl.stopButtonActive = buttons[4];
		timeControl.playButtonActive = buttons[5];
		timeControl.fastForwardButtonActive = buttons[6];
		timeControl.fastRewindButtonActive = buttons[7];

		GameObject menuObject = Child(root, "Menu");
		GameObject menuBase = Child(menuObject, "MenuBase");
		GameObject menuButtons = Child(menuBase, "Buttons");
		GameObject races = Child(menuButtons, "Races", typeof(UIButton));
		NLabel(races, "Label", "Past races");
		UIPopupList popup = races.AddComponent<UIPopupList>();
		// NGUI delivers the popup's choice to the menu object as a message named
		// postRaceSelection, so the name must match a method on a component there.
		popup.eventReceiver = menuObject;
		popup.functionName = "postRaceSelection";
		GameObject bar = Child(menuBase, "LoadingBar", typeof(UIPanel));
		NGUI_Loadingbar loadingBar = bar.AddComponent<NGUI_Loadingbar>();
		loadingBar.background = Child(bar, "Background", typeof(UISprite)).GetComponent<UISprite>();
		loadingBar.fillbar = Child(bar, "Fill", typeof(UISprite)).GetComponent<UISprite>();
		loadingBar.loadingText = NLabel(bar, "Text", "");
		GameObject viewer = Child(root, "Viewer");
		NGUI_MainMenuHandler menu = menuObject.AddComponent<NGUI_MainMenuHandler>();
		menu.menuButtons = menuButtons;
		menu.MainMenu_Base = menuBase;
		menu.ViewerNGUI_Base = viewer;
		menu.postRaceList = popup;
		menu.loadingButton = Child(menuBase, "LoadingButton", typeof(UISprite)).GetComponent<UISprite>();
		menu.loadingComments = NLabel(menuBase, "Comments", "");
		menu.dataBar = loadingBar;
		return root;
	}

	// The overlay toggles, race switcher, top bar and sliding panels in the viewer; the settings, also
	// reachable from the menu; the GUI camera's size for the device; the ocean; the console (Shift+`) with its
	// toolkit (/toolkit): the ocean's switches; the live connection that /checkdata sets to log its packets.
	static void HudParts(bool ngui)
	{
		// Both HUD builders create a "Viewer" child under the root.
		GameObject viewer = hud.transform.Find("Viewer").gameObject;
		GameObject ocean = new GameObject("Ocean", typeof(MeshRenderer));
		ocean.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Water"));
		ocean.AddComponent<cubeWaterDriver>();
		// The overlay and menu pieces differ by skin. Audio exists only in uGUI, because
		// AudioParts looks up a UI_MainMenuHandler, which only UguiHud creates.
		if (ngui) NguiParts(viewer);
		else UguiParts(viewer);
		if (!ngui) AudioParts(viewer);
		BoardParts(viewer, ngui);
		PlaybackParts(viewer, ngui);
		// GUICamera is created by BoardParts only in the uGUI branch, so this lookup must come
		// after BoardParts and is skipped for NGUI.
		if (!ngui) hud.transform.Find("GUICamera").gameObject.AddComponent<OrthoGUItweaks>();
		// ServerData is added to the Engine object, found by its tag, and not to the HUD.
		GameObject.FindWithTag("Engine").AddComponent<ServerData>();
		GameObject console = Child(hud, "Console");
		DebugSystem debug = console.AddComponent<DebugSystem>();
		// The console log uses a uGUI Text in both skins, while its input is an NGUI UIInput.
		debug.guiTxt = Label(console, "Log", "");
		debug.ourInput = Child(console, "Input", typeof(UIInput)).GetComponent<UIInput>();
		// The input's submit is delivered as the message UIConsoleSubmit to the console object
		// that holds DebugSystem.
		debug.ourInput.eventReceiver = console;
		debug.ourInput.functionName = "UIConsoleSubmit";
		debug.debugTools = Child(console, "Toolkit", typeof(ObjectControl), typeof(ObjectToggle));
		debug.debugTools.GetComponent<ObjectControl>().WaterSurface = ocean;
		debug.debugTools.GetComponent<ObjectToggle>().toggleObject = ocean;
		// isOn is set after the listener is attached, so any change of value reaches the ocean
		// toggle's OnToggle.
		Switch(debug.debugTools, "Ocean", null, debug.debugTools.GetComponent<ObjectToggle>().OnToggle).isOn = true;
	}

	static void UguiParts(GameObject viewer)
	{
		UI_LeftButtons left = Child(viewer, "Overlays").AddComponent<UI_LeftButtons>();
		UI_ToggleMove slide = left.gameObject.AddComponent<UI_ToggleMove>();
		// The overlay panel moves 200 units to the left between its two states.
		slide.offset = new Vector3(-200f, 0f, 0f);
		Switch(viewer, "OverlaysButton", null, slide.setState);
		foreach (var (name, set) in new (string, UnityEngine.Events.UnityAction<bool>)[] { ("Labels", left.setLabelsValue), ("Trails", left.setTrailValue),
			("Wind", left.setWindValue), ("Advantage", left.setAdvantageLineValue), ("AdvantageDistance", left.setAdvantageLineDistanceValue),
			("BoatSpeed", left.setSpeedArrowValue), ("DistanceArrow", left.setDistanceArrowValue), ("Ladder", left.setLadderValue) })
		{
			// Each toggle shows its own name as text, so a command can address it by name or by
			// label.
			Toggle t = Switch(left.gameObject, name, null, set);
			UI_TextColorSet colour = t.gameObject.AddComponent<UI_TextColorSet>();
			colour.targetText = t.GetComponentInChildren<Text>();
			colour.colorOn = Color.white;
			colour.colorOff = Color.grey;
			UI_ToggleButtonText message = t.gameObject.AddComponent<UI_ToggleButtonText>();
			message.fadeableText = Label(t.gameObject, "Message", "");
			message.onMessage = name + " on";
			message.offMessage = name + " off";
			// For each toggle, the listeners run in this order: text colour, scale, then the
			// fading on or off message.
			t.onValueChanged.AddListener(colour.setColor);
			t.onValueChanged.AddListener(t.gameObject.AddComponent<UI_StateScale>().setState);
			t.onValueChanged.AddListener(message.trigger);
			// Only Labels and Trails start on. The value is set after all listeners are attached,
			// so they see the start state whenever it differs from the default. Ladder exists only
			// in this skin.
			t.isOn = name == "Labels" || name == "Trails";
		}

		GameObject settingsObject = Child(hud, "Settings");
		GameObject panel = Child(settingsObject, "SettingsPanel");
		UI_SettingsMenu settings = settingsObject.AddComponent<UI_SettingsMenu>();
		settings.settingsMenu = panel;
		// Group passes each toggle's index and state. Index 0 is "On" and index 1 is "Off", and
		// both turning on and turning off are forwarded.
		settings.terrainButtons = Group(panel, "Terrain", (i, on) => { if (i == 0) settings.terrainOn(on); else settings.terrainOff(on); }, "On", "Off");
		settings.fogButtons = Group(panel, "Fog", (i, on) => { if (i == 0) settings.fogOn(on); else settings.fogOff(on); }, "On", "Off");
		settings.wakeButtons = Group(panel, "Wake", (i, on) => { if (i == 0) settings.setWakeHigh(on); else if (i == 1) settings.setWakelow(on); else settings.setWakeOff(on); }, "High", "Low", "Off");
		// Water detail changes only when a toggle turns on, and the index itself is passed: 0
		// high, 1 medium, 2 low.
		settings.waterButtons = Group(panel, "Water", (i, on) => { if (on) settings.setWaterDetail(i); }, "High", "Medium", "Low");
		// The index maps to a sample count: "Off" at 0 gives 0, "2x" gives 1<<1 = 2, "4x" gives 4
		// and "8x" gives 8.
		settings.AAButtons = Group(panel, "AntiAliasing", (i, on) => { if (on) settings.setAAState(i == 0 ? 0 : 1 << i); }, "Off", "2x", "4x", "8x");
		UI_EnableTarget open = settingsObject.AddComponent<UI_EnableTarget>();
		open.target = panel;
		Press(hud, "SettingsButton", "Settings", open.toggleTarget);

		GameObject raceList = Child(viewer, "RaceList");
		UI_DropDown_Races races = raceList.AddComponent<UI_DropDown_Races>();
		// The button template comes from the Prefabs holder by name, where UguiHud placed it.
		races.buttonPrefab = prefabs.transform.Find("ListButton").gameObject;
		Press(viewer, "RaceButton", "Races", () => { raceList.SetActive(true); races.animateList(); });
		UI_CustomEventGraphicHandler logo = Child(viewer, "EventLogo", typeof(Image)).AddComponent<UI_CustomEventGraphicHandler>();
		logo.targetImage = logo.GetComponent<Image>();
		Press(viewer, "FullScreen", "Full screen", viewer.AddComponent<UI_MaximizeFunction>().GoFullScreen);
		// The main menu handler is found under the HUD root, where UguiHud added it to the "Menu"
		// child.
		Press(viewer, "Menu", "Menu", hud.transform.Find("Menu").GetComponent<UI_MainMenuHandler>().callMainMenu);

		// The camera views (CameraManager's modes 0-6) and the zoom buttons.
		UI_CameraButton[] views = new UI_CameraButton[CameraViews.Length];
		// The lambda reads the views array only when a toggle changes, so the array can be filled
		// after the toggles exist. Group sets no toggle values, so nothing fires before then.
		Toggle[] viewToggles = Group(viewer, "Cameras", (i, on) => views[i].trigger(on), CameraViews);
		for (int i = 0; i < views.Length; i++)
		{
			views[i] = viewToggles[i].gameObject.AddComponent<UI_CameraButton>();
			// The camera state is the toggle's index, which is the same as the position of its
			// name in CameraViews.
			views[i].camState = i;
		}
		UI_CameraHandler zoom = viewer.AddComponent<UI_CameraHandler>();
		Press(viewer, "ZoomIn", "Zoom in", zoom.onZoomIn);
		Press(viewer, "ZoomOut", "Zoom out", zoom.onZoomOut);
	}

	// The audio channel bar: a button per channel of the live feed (a Toggle with its name, colour
	// tabs and commentary icon), the panel shown while its own toggle is on.
	static void AudioParts(GameObject viewer)
	{
		GameObject bar = Child(viewer, "Audio", typeof(UI_ToggleMove));
		UI_audioControlMaster audio = bar.AddComponent<UI_audioControlMaster>();
		audio.ourToggleMove = bar.GetComponent<UI_ToggleMove>();
		audio.buttonsBase = Child(bar, "Channels", typeof(CanvasGroup), typeof(ToggleGroup));
		audio.audioButtonCanvas = audio.buttonsBase.GetComponent<CanvasGroup>();
		audio.ourToggleGroup = audio.buttonsBase.GetComponent<ToggleGroup>();
		// Switch-off is allowed, so every channel can be off at once.
		audio.ourToggleGroup.allowSwitchOff = true;
		audio.ourToggleButton = Child(bar, "AudioButton", typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
		Label(audio.ourToggleButton.gameObject, "Text", "Audio");
		GameObject button = Template("AudioChannel", typeof(Image), typeof(Toggle));
		UI_audioControlButton channel = button.AddComponent<UI_audioControlButton>();
		// The channel is a template. Listeners added with AddListener at runtime are not carried
		// to Instantiate copies, so this link is stored as a persistent call by method name.
		button.GetComponent<Toggle>().onValueChanged.AddPersistentListener(channel, "setToggleState");
		channel.labelText = Label(button, "Text", "");
		channel.colorTab = Child(button, "Colour", typeof(Image)).GetComponent<Image>();
		channel.toggleTab = Child(button, "Tab", typeof(Image)).GetComponent<Image>();
		channel.commentaryIcon = Child(button, "Commentary", typeof(Image)).GetComponent<Image>();
		audio.audioButtonPrefab = button;
		// The main menu handler receives the audio master directly.
		hud.GetComponentInChildren<UI_MainMenuHandler>().ourAudioControl = audio;
	}

	static void NguiParts(GameObject viewer)
	{
		// UIRoot goes on the HUD root. The maximize function receives it below.
		UIRoot root = hud.AddComponent<UIRoot>();
		GameObject overlays = Child(viewer, "Overlays", typeof(UIPanel), typeof(NGUI_Main));
		// The overlay menu moves between two positions: 200 units to the left, and its home
		// position.
		overlays.AddComponent<NGUI_ToggleMenu>().animPositions = new[] { new Vector3(-200f, 0f, 0f), Vector3.zero };
		// The "O" key works the same as a press on the overlays button, and both send setState to
		// the overlay panel.
		Check(viewer, "OverlaysButton", overlays, "setState", KeyCode.O);
		foreach (var (name, function, key) in new[] { ("Labels", "setLabelsValue", KeyCode.L), ("Trails", "setTrailValue", KeyCode.T),
			("Wind", "setWindValue", KeyCode.W), ("Advantage", "setAdvantageLineValue", KeyCode.A), ("AdvantageDistance", "setAdvantageLineDistanceValue", KeyCode.D),
			("BoatSpeed", "setSpeedArrowValue", KeyCode.S), ("DistanceArrow", "setDistanceArrowValue", KeyCode.X) })
			Check(overlays, name, overlays, function, key).isChecked = name == "Labels" || name == "Trails";

		GameObject top = Child(viewer, "TopBar");
		NGUI_TopBar bar = top.AddComponent<NGUI_TopBar>();
		bar.raceListPopup = Child(top, "Races", typeof(UIPopupList)).GetComponent<UIPopupList>();
		bar.raceListPopup.eventReceiver = top;
		bar.raceListPopup.functionName = "RaceSelection";
		// KeyCode.None gives the button no keyboard shortcut.
		bar.terrainButton = NButton(top, "Terrain", top, "toggleTerrain", KeyCode.None);
		NButton(top, "Menu", top, "menuReturn", KeyCode.M);
		NGUI_MaximizeFunction max = top.AddComponent<NGUI_MaximizeFunction>();
		max.ourUIRoot = root;
		max.maximizeButton = NButton(top, "Maximize", top, "goFullScreen", KeyCode.None);
		max.minimizeButton = NButton(top, "Minimize", top, "goSmallScreen", KeyCode.None);

		// The camera views in a popup (and on the number keys), zoom buttons that repeat while held.
		GameObject cameras = Child(viewer, "Cameras", typeof(UIButton));
		// While the object is inactive, the handler and popup are added and set up, and nothing
		// runs until the object is activated.
		cameras.SetActive(false);
		NLabel(cameras, "Label", "Camera");
		NGUI_CameraHandler handler = cameras.AddComponent<NGUI_CameraHandler>();
		handler.ourPopupList = cameras.AddComponent<UIPopupList>();
		handler.ourPopupList.eventReceiver = cameras;
		handler.ourPopupList.functionName = "CameraSelectionChange";
		// Each entry pairs a view name with its index, 0 for Follow up to 6 for Upwind.
		handler.cameraCommands = CameraViews.Select((name, i) => new cameraReturnValues { name = name, command = i }).ToArray();
		cameras.SetActive(true);
		foreach (var (name, zoom) in new[] { ("ZoomIn", "onZoomIn"), ("ZoomOut", "onZoomOut") })
		{
			// Each zoom button sends its message once on press through UIButtonMessage, and its
			// repeat component sends the same message to the same handler.
			NGUIRepeatButton repeat = NButton(viewer, name, cameras, zoom, KeyCode.None).AddComponent<NGUIRepeatButton>();
			repeat.target = cameras;
			repeat.functionName = zoom;
		}
	}

	// The leaderboard (titles, the times/distances switch, a row per boat) and the labels that follow
	// the boats, and in Unity UI the marks, on screen (Unity UI places them through the GUI camera).
	static void BoardParts(GameObject viewer, bool ngui)
	{
		GameObject legend = Child(viewer, "Legend");
		if (ngui)
		{
			NGUILeaderBoard board = legend.AddComponent<NGUILeaderBoard>();
			board.raceActualTitle = NLabel(legend, "Event", "");
			board.raceInfoTitle = NLabel(legend, "Race", "");
			board.raceTimeLabel = NLabel(legend, "Clock", "");
			board.legendTitle = Child(legend, "Header", typeof(UITexture)).GetComponent<UITexture>();
			board.timesCheckbox = Check(legend, "Times", legend, "toggleDisplayTimes", KeyCode.None);
			board.ourGrid = Child(legend, "Rows", typeof(UIGrid)).GetComponent<UIGrid>();
			board.ourGrid.arrangement = UIGrid.Arrangement.Vertical;
			// Rows are stacked vertically at 24 units each, in sorted order.
			board.ourGrid.cellHeight = 24f;
			board.ourGrid.sorted = true;
			GameObject row = Template("Row", typeof(NGUI_LegendValues), typeof(NGUIToolTipTrigger));
			NGUI_LegendValues values = row.GetComponent<NGUI_LegendValues>();
			values.place = NLabel(row, "Place", "");
			values.name = NLabel(row, "Name", "");
			values.status = NLabel(row, "Status", "");
			values.time = NLabel(row, "Gap", "");
			values.banner = Child(row, "Banner", typeof(UISprite)).GetComponent<UISprite>();
			values.flag = Child(row, "Flag", typeof(UISprite)).GetComponent<UISprite>();
			values.ourToolTip = row.GetComponent<NGUIToolTipTrigger>();
			// The "LabelOn" button sends toggleOff and the "LabelOff" button sends toggleOn, so
			// pressing the state that is shown switches to the other one.
			values.labelOn = NButton(row, "LabelOn", row, "toggleOff", KeyCode.None);
			values.labelOff = NButton(row, "LabelOff", row, "toggleOn", KeyCode.None);
			board.leaderboardEntry = row;
			UITooltip tip = Child(viewer, "Tooltip", typeof(UITooltip)).GetComponent<UITooltip>();
			tip.text = NLabel(tip.gameObject, "Text", "");
			// The tooltip's label starts disabled.
			tip.text.enabled = false;
			NGUI_BoatLabel label = Template("BoatLabel").AddComponent<NGUI_BoatLabel>();
			label.boatName = NLabel(label.gameObject, "Name", "");
			label.boatTab = Child(label.gameObject, "Tab", typeof(UISprite)).GetComponent<UISprite>();
			Child(viewer, "OnScreenLabels").AddComponent<NGUI_BoatLabelSystem>().boatLabelPrefab = label.gameObject;
			return;
		}
		// The uGUI board component sits on the "Rows" child, while its title labels sit on the
		// legend itself.
		UI_LeaderBoard rows = Child(legend, "Rows").AddComponent<UI_LeaderBoard>();
		rows.raceActualTitle = Label(legend, "Event", "");
		rows.raceInfoTitle = Label(legend, "Race", "");
		rows.raceTimeLabel = Label(legend, "Clock", "");
		UI_LegendValues entry = Template("Row", typeof(Image)).AddComponent<UI_LegendValues>();
		entry.backing = entry.GetComponent<Image>();
		entry.placing = Label(entry.gameObject, "Place", "");
		entry.name = Label(entry.gameObject, "Name", "");
		entry.time = Label(entry.gameObject, "Gap", "");
		entry.colorTab = Child(entry.gameObject, "Colour", typeof(Image)).GetComponent<Image>();
		entry.flag = Child(entry.gameObject, "Flag", typeof(Image)).GetComponent<Image>();
		// The penalty tab is a label showing "P". Only its GameObject is stored.
		entry.penaltyTab = Label(entry.gameObject, "Penalty", "P").gameObject;
		// Rows are copies of a template, so selection is linked persistently, as with the audio
		// channel button.
		entry.gameObject.AddComponent<Button>().onClick.AddPersistentListener(entry, "doSelect");
		rows.leaderboardEntry = entry.gameObject;
		Switch(legend, "Times", null, rows.toggleDisplayTimes);
		UI_Math math = hud.AddComponent<UI_Math>();
		// The main camera is found by tag, so it must already exist from Scene1.
		math.MainCam = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
		// GUICamera is created here, and HudParts looks it up later to add OrthoGUItweaks.
		math.GUICam = Child(hud, "GUICamera", typeof(Camera)).GetComponent<Camera>();
		math.GUICam.orthographic = true;
		UI_LabelHandler labels = Child(viewer, "OnScreenLabels").AddComponent<UI_LabelHandler>();
		UI_LabelBoat boat = Template("BoatLabel", typeof(CanvasGroup)).AddComponent<UI_LabelBoat>();
		boat.name = Label(boat.gameObject, "Name", "");
		boat.speed = Label(boat.gameObject, "Speed", "");
		boat.penaltyDot = Child(boat.gameObject, "PenaltyDot", typeof(Image));
		labels.labelPrefab = boat.gameObject;
		UI_LabelBuoy mark = Template("MarkLabel", typeof(CanvasGroup)).AddComponent<UI_LabelBuoy>();
		mark.name = Label(mark.gameObject, "Name", "");
		mark.number = Label(mark.gameObject, "Number", "");
		mark.stem = Child(mark.gameObject, "Stem", typeof(Image));
		labels.buoyLabelPrefab = mark.gameObject;
	}

	// The playback buttons, the time slider with its leg markers, the fleet clock, and in Unity UI the
	// title and the leg readout (NGUI's are the leaderboard's titles).
	static void PlaybackParts(GameObject viewer, bool ngui)
	{
		if (ngui)
		{
			// Each of the four NGUI transport buttons and its "On" variant sends the same message
			// to the HUD root. For example, both "FastForward" and "FastForwardOn" send
			// setFastForward.
			foreach (string name in new[] { "Stop", "Play", "FastForward", "FastRewind" })
				foreach (string on in new[] { "", "On" })
				{
					UIButtonMessage message = hud.transform.Find(name + on).gameObject.AddComponent<UIButtonMessage>();
					message.target = hud;
					message.functionName = "set" + name;
				}
			// These six buttons sit directly under the HUD root and send their messages to it.
			foreach (var (name, function) in new[] { ("Rewind", "rewind"), ("Start", "rewindStart"), ("PreviousLeg", "skipBackwards"), ("NextLeg", "skipForward"), ("Finish", "toRaceFinish"), ("Live", "end") })
				NButton(hud, name, hud, function, KeyCode.None);
			GameObject bar = Child(viewer, "TimeSlider");
			NGUI_TimeSlider slider = bar.AddComponent<NGUI_TimeSlider>();
			// The marker array starts empty rather than null.
			slider.timeMarkerArray = new GameObject[0];
			slider.timeMarkerSystem = Child(bar, "Markers");
			NGUI_TimeButton marker = Template("TimeMarker", typeof(UIButton)).AddComponent<NGUI_TimeButton>();
			marker.buttonLabel = NLabel(marker.gameObject, "Label", "");
			slider.timeMarker_Prefab = marker.gameObject;
			slider.timeSlider = Child(bar, "Slider", typeof(UISlider)).GetComponent<UISlider>();
			slider.slideBarToggle = slider.timeSlider.gameObject.AddComponent<NGUI_ButtonPressed>();
			NGUI_FleetClock clock = Child(viewer, "FleetClock", typeof(UIPanel)).AddComponent<NGUI_FleetClock>();
			clock.panelController = clock.GetComponent<UIPanel>();
			clock.clockBacking = Child(clock.gameObject, "Backing", typeof(UISprite)).GetComponent<UISprite>();
			clock.clockLogo = Child(clock.gameObject, "Logo", typeof(UISprite)).GetComponent<UISprite>();
			clock.clockLabel = NLabel(clock.gameObject, "Time", "");
			return;
		}
		// The uGUI controls reuse the TimeControl object and buttons that UguiHud built.
		GameObject time = hud.transform.Find("TimeControl").gameObject;
		UI_TimeControl control = time.GetComponent<UI_TimeControl>();
		foreach (var (name, act) in new (string, UnityEngine.Events.UnityAction)[] { ("Play", control.setPlay), ("Stop", control.setStop), ("FastForward", control.setFastForward), ("FastRewind", control.setFastRewind) })
			time.transform.Find(name).GetComponent<Button>().onClick.AddListener(act);
		foreach (var (name, act) in new (string, UnityEngine.Events.UnityAction)[] { ("Rewind", control.rewind), ("Start", control.rewindStart), ("StepBack", control.stepBack),
			("StepForward", control.stepForward), ("Finish", control.toRaceFinish), ("Live", control.end) })
			Press(time, name, name, act);
		GameObject playStop = Child(time, "PlayStop", typeof(Image), typeof(Button));
		playStop.GetComponent<Button>().onClick.AddListener(control.setPlayStop);
		UI_StateButton_PlayStop icons = playStop.AddComponent<UI_StateButton_PlayStop>();
		icons.ourTimeControl = control;
		icons.playButton = Child(playStop, "PlayIcon", typeof(Image)).GetComponent<Image>();
		icons.stopButton = Child(playStop, "StopIcon", typeof(Image)).GetComponent<Image>();

		GameObject timeline = Child(viewer, "TimeSlider");
		UI_TimeSlider legBar = timeline.AddComponent<UI_TimeSlider>();
		legBar.timeMarkerArray = new GameObject[0];
		legBar.timeMarkerSystem = Child(timeline, "Markers");
		legBar.timeMarkerBase = Child(legBar.timeMarkerSystem, "Base", typeof(HorizontalLayoutGroup));
		legBar.timeMarker_Prefab = Template("TimeMarker", typeof(Image), typeof(Button));
		legBar.legMarker_Prefab = Template("LegMarker", typeof(Image), typeof(Button));
		Label(legBar.timeMarker_Prefab, "Text", "");
		Label(legBar.legMarker_Prefab, "Text", "");
		// a click on the track snaps to a leg mark near the pointer (an EventTrigger in the scene)
		GameObject track = Child(timeline, "Slider", typeof(Image), typeof(Slider), typeof(UI_SelectHandler), typeof(Button));
		legBar.timeSlider = track.GetComponent<Slider>();
		// Every change of the slider's value, including one made by the slide command, is pushed
		// to the time slider.
		legBar.timeSlider.onValueChanged.AddListener(legBar.pushSliderTime);
		UI_SliderIndexSnap snap = track.AddComponent<UI_SliderIndexSnap>();
		snap.sliderArea = track.GetComponent<Image>().rectTransform;
		// The track is sized to 400 by 20 units.
		snap.sliderArea.sizeDelta = new Vector2(400f, 20f);
		// A plain click on the track reaches the snap with a pointer event that has no event
		// system.
		track.GetComponent<Button>().onClick.AddListener(() => snap.getClick(new UnityEngine.EventSystems.PointerEventData(null)));

		UI_FleetClock fleetClock = Child(viewer, "FleetClock", typeof(CanvasGroup)).AddComponent<UI_FleetClock>();
		fleetClock.panelController = fleetClock.GetComponent<CanvasGroup>();
		fleetClock.clockLabel = Label(fleetClock.gameObject, "Time", "");
		GameObject title = Child(viewer, "Title");
		UI_TopBar top = title.AddComponent<UI_TopBar>();
		top.titleBarTitle = Label(title, "Race", "");
		top.raceTimeLabel = Label(title, "Clock", "");
		UI_ESSLegendText legs = title.AddComponent<UI_ESSLegendText>();
		legs.titleBarTitle = Label(title, "Info", "");
		legs.legDisplayLabel = Label(title, "Leg", "");
	}

	/// <summary>
	/// The seven views, in CameraManager mode order. Both skins build their camera controls from
	/// this array.
	/// </summary>
	static readonly string[] CameraViews = { "Follow", "Coastline", "Course", "Overhead", "Side", "Downwind", "Upwind" };

	static Toggle Switch(GameObject parent, string name, ToggleGroup group, UnityEngine.Events.UnityAction<bool> onChange)
	{
		GameObject g = Child(parent, name, typeof(Image), typeof(Toggle));
		Label(g, "Text", name);
		Toggle t = g.GetComponent<Toggle>();
		// A null group leaves the toggle independent.
		t.group = group;
		// The listener is added without changing the value, so nothing fires while the toggle is
		// built.
		t.onValueChanged.AddListener(onChange);
		return t;
	}

	// Toggles in one group, one per label: set(index, on).
	static Toggle[] Group(GameObject parent, string name, Action<int, bool> set, params string[] labels)
	{
		ToggleGroup group = Child(parent, name, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
		// The Select index is a fresh variable on each call, so every lambda keeps its own i. For
		// example, labels "On" and "Off" call set(0, on) and set(1, on).
		return labels.Select((label, i) => Switch(group.gameObject, label, group, on => set(i, on))).ToArray();
	}

	static void Press(GameObject parent, string name, string text, UnityEngine.Events.UnityAction onClick)
	{
		GameObject g = Child(parent, name, typeof(Image), typeof(Button));
		Label(g, "Text", text);
		g.GetComponent<Button>().onClick.AddListener(onClick);
	}

	static UICheckbox Check(GameObject parent, string name, GameObject receiver, string function, KeyCode key)
	{
		// NGUI's checkbox sends its function name as a message to the receiver when its state
		// changes.
		GameObject g = Child(parent, name, typeof(UICheckbox));
		NLabel(g, "Label", name);
		// A key of KeyCode.None gives the checkbox no shortcut.
		g.AddComponent<NGUI_ToggleKeyShortcut>().thisKeyCode = key;
		UICheckbox box = g.GetComponent<UICheckbox>();
		box.eventReceiver = receiver;
		box.functionName = function;
		return box;
	}

	static GameObject NButton(GameObject parent, string name, GameObject target, string function, KeyCode key)
	{
		// The button's press is delivered as a message by name to the target object.
		GameObject g = Child(parent, name, typeof(UIButton), typeof(UIButtonMessage));
		NLabel(g, "Label", name);
		g.AddComponent<NGUI_ToggleKeyShortcut>().thisKeyCode = key;
		g.GetComponent<UIButtonMessage>().target = target;
		g.GetComponent<UIButtonMessage>().functionName = function;
		return g;
	}

	// One command line; false on quit.
	public static bool Command(string line)
	{
		// The words are split on single spaces. Rest is everything after the first word and one
		// space: "slide Viewer/TimeSlider/Slider 0.5" gives rest "Viewer/TimeSlider/Slider 0.5". A
		// blank line yields the word "" and falls through to the unknown-command case.
		string[] w = line.Trim().Split(' ');
		string rest = w.Length > 1 ? line.Trim().Substring(w[0].Length + 1) : "";
		GameObject target = null;
		switch (w[0])
		{
			case "quit": return false;
			case "show": Show(); return true;
			case "wait":
				// A live feed comes in real time, so while live the frames keep pace with the clock.
				for (int f = Mathf.RoundToInt(Number(w[1]) / Host.frameTime); f > 0; f--)
				{
					Host.Step();
					if (StateController.Instance && StateController.Instance.isLive()) System.Threading.Thread.Sleep((int)(Host.frameTime * 1000));
				}
				return true;
			case "click": case "select": case "slide":
				// Click takes the whole rest as the path. Select takes only the second word, so
				// its path cannot contain spaces. Slide takes everything before the last space.
				// For example, "select HUD/Menu/MenuBase/Buttons/Races Race 3" gives the path up
				// to "Races" and the value "Race 3".
				string path = w[0] == "click" ? rest : w[0] == "select" ? w[1] : rest.Substring(0, rest.LastIndexOf(' '));
				string value = rest.Substring(path.Length).Trim();
				// Paths that start with "GUI/" name controls drawn with OnGUI, not scene objects.
				// For those paths the prefix is removed before the host click: "GUI/Scores"
				// becomes "Scores".
				target = Find(path);
				if (path.StartsWith("GUI/")) Host.ClickGUI(path.Substring(4));
				else if (target == null) Console.WriteLine("no such object: " + path);
				// as the event system does, a listener's exception is logged and the program goes on
				else try
				{
					// A bad number in a slide command is parsed inside this try, so it is logged
					// like a listener's exception.
					if (w[0] == "click") Click(target);
					else if (w[0] == "select") Select(target, value);
					else Slide(target, Number(value));
				}
				catch (Exception e) { Debug.LogException(e); }
				break;
			case "key":
				// A rest longer than one character is split on '+' into keys that are held
				// together. A single character, even "+", is one key. All the keys are held for
				// one frame and released, and the final step then runs a frame with them up.
				KeyCode[] keys = (rest.Length > 1 ? rest.Split('+') : new[] { rest }).Select(Input.Code).ToArray();
				foreach (KeyCode k in keys) Host.PressKey(k);
				Host.Step();
				foreach (KeyCode k in keys) Host.ReleaseKey(k);
				break;
			case "mouse":
				// The button is held for one frame, moved by the two numbers for a second frame
				// and then released. A third frame follows at the end.
				int button = int.Parse(w[1]);
				Host.HoldMouse(button);
				Host.Step();
				Host.MoveMouse(Number(w[2]), Number(w[3]));
				Host.Step();
				Host.ReleaseMouse(button);
				break;
			case "scroll": Host.Scroll(Number(w[1])); break;
			case "touch":
				// fingers 100 px apart from the screen's middle, held, moved and lifted: N fingers by DX DY, or a pinch that moves the second of two by D
				bool pinch = w[1] == "pinch";
				Vector2 move = new Vector2(Number(w[2]), pinch ? 0f : Number(w[3]));
				// Finger i starts 100 px right of the previous one on the screen's middle row. A
				// pinch always uses two fingers.
				Touch[] fingers = Enumerable.Range(0, pinch ? 2 : int.Parse(w[1])).Select(i => new Touch { fingerId = i, position = new Vector2(Screen.width / 2 + 100 * i, Screen.height / 2) }).ToArray();
				Host.SetTouches(fingers);
				Host.Step();
				// Touch is a struct, so each lambda changes its own copy and returns it. In a
				// pinch the delta is multiplied by fingerId, so finger 0 stays put and finger 1
				// moves by D: "touch pinch 50" moves it from 100 to 150 px right of the centre.
				Host.SetTouches(fingers.Select(t => { t.deltaPosition = move * (pinch ? t.fingerId : 1); t.position += t.deltaPosition; t.phase = TouchPhase.Moved; return t; }).ToArray());
				Host.Step();
				// With no arguments, all touches are cleared, which lifts the fingers.
				Host.SetTouches();
				break;
			// The third word, if present, is the message argument. DontRequireReceiver means an
			// unknown method name is silently ignored.
			case "native": GameObject.Find("NativeToUnityCalls").SendMessage(w[1], w.Length > 2 ? w[2] : null, SendMessageOptions.DontRequireReceiver); break;
			// Unknown commands print a message and, like show and wait, end without the extra
			// frame.
			default: Console.WriteLine("unknown command: " + line); return true;
		}
		// Every command that reaches this point ends with one more frame, so the effects of the
		// action show up before the next command.
		Host.Step();
		return true;
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse the same way under any locale. Bad text throws a
	/// FormatException.
	/// </summary>
	static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	// A drag of a slider to a value: pressed, held there for a frame, released.
	static void Slide(GameObject g, float value)
	{
		UnityEngine.EventSystems.PointerEventData drag = new UnityEngine.EventSystems.PointerEventData(null) { dragging = true };
		UI_SelectHandler select = g.GetComponent<UI_SelectHandler>();
		// The custom select handler, present on the uGUI track, sees the press before the value
		// changes and the release after the held frame.
		if (select) select.OnPointerDown(drag);
		// NGUI's press is sent whether or not the object uses NGUI.
		UICamera.Press(g, true);
		// Setting Slider.value clamps it to the slider's range and raises onValueChanged when it
		// changes.
		if (g.GetComponent<Slider>()) g.GetComponent<Slider>().value = value;
		if (g.GetComponent<UISlider>()) g.GetComponent<UISlider>().sliderValue = value;
		Host.Step();
		if (select) select.OnPointerUp(drag);
		UICamera.Press(g, false);
	}

	// What a tap does: a uGUI Button or Toggle that is interactable, or NGUI's press and release.
	static void Click(GameObject g)
	{
		Button b = g.GetComponent<Button>();
		Toggle t = g.GetComponent<Toggle>();
		// A Button takes precedence over a Toggle on the same object. A control that is not
		// interactable is ignored without a message.
		if (b) { if (b.interactable) b.onClick.Invoke(); }
		else if (t) { if (t.interactable) t.isOn = !t.isOn; }
		else UICamera.Click(g);
	}

	// A pick in an NGUI popup list, or the entry of that text in a uGUI drop-down list.
	static void Select(GameObject g, string item)
	{
		UIPopupList popup = g.GetComponent<UIPopupList>();
		UIButton button = g.GetComponent<UIButton>();
		UIInput input = g.GetComponent<UIInput>();
		// Text inputs such as the console are checked first: the item is typed in and submitted.
		if (input) { input.text = item; input.Submit(); }
		else if (popup && (!button || button.isEnabled)) popup.selection = item;
		else if (!popup && Find(item, g.transform) is GameObject entry) Click(entry);
	}

	// Active objects by path from a root; a step matches a child's name or the text it shows.
	public static GameObject Find(string path, Transform from = null)
	{
		// Without a starting transform, the search begins at the host's scene roots. Each step
		// then searches only the direct children of the previous match.
		IEnumerable<Transform> level = from ? from.Cast<Transform>() : Host.RootObjects().Select(g => g.transform);
		Transform found = null;
		foreach (string step in path.Split('/'))
		{
			// The first active child whose name or shown text equals the step wins, so
			// "HUD/Menu/MenuBase/Historical" and "HUD/Menu/MenuBase/Past races" reach the same
			// button.
			found = level.FirstOrDefault(t => t.gameObject.activeInHierarchy && (t.name == step || Shown(t.gameObject) == step));
			// A step with no match ends the search with null, and the callers report "no such
			// object".
			if (found == null) return null;
			level = found.Cast<Transform>();
		}
		return found.gameObject;
	}

	static string Shown(GameObject g)
	{
		// GetComponentInChildren also checks the object itself and skips inactive children. A uGUI
		// Text takes precedence over an NGUI label, and null means the object shows no text.
		Text t = g.GetComponentInChildren<Text>();
		UILabel l = g.GetComponentInChildren<UILabel>();
		return t ? t.text : l ? l.text : null;
	}

	// The renderer's stand-in: the HUD's texts and the labels drawn with OnGUI, then the boats and the camera.
	public static void Show()
	{
		// GetComponentsInChildren skips inactive objects, so hidden panels are not printed.
		// Disabled texts and labels are also left out.
		foreach (Transform t in hud.GetComponentsInChildren<Transform>())
		{
			Text text = t.GetComponent<Text>();
			UILabel label = t.GetComponent<UILabel>();
			if (text && text.enabled) Console.WriteLine(PathOf(t) + ": " + text.text);
			if (label && label.enabled) Console.WriteLine(PathOf(t) + ": " + label.text);
		}
		// Only drawn OnGUI entries that have text are printed.
		foreach (var drawn in Host.Drawn()) if (drawn.text != null) Console.WriteLine("GUI: " + drawn.text);
		YachtRace race = StateController.Instance.getActiveYachtRace();
		// Boats are listed only while a race is active.
		if (race)
			foreach (YachtWrapper y in race.Yachts)
				Console.WriteLine("boat " + y.contr.teamName + " at " + Vec(y.contr.transform.position) + " heading " + y.contr.transform.eulerAngles.y.ToString("F0", CultureInfo.InvariantCulture));
		Transform cam = GameObject.FindWithTag("MainCamera").transform;
		Console.WriteLine("camera at " + Vec(cam.position) + " rotation " + Vec(cam.eulerAngles));
	}

	/// <summary>
	/// The path is built recursively up to the scene root, for example "HUD/Viewer/Title/Race".
	/// </summary>
	static string PathOf(Transform t) { return t.parent ? PathOf(t.parent) + "/" + t.name : t.name; }

	/// <summary>
	/// Vectors are printed to one decimal place in invariant culture, so the output is the same
	/// under any locale.
	/// </summary>
	static string Vec(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", v.x, v.y, v.z); }
}
