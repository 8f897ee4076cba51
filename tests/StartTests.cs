/*
 * Drives the scene built from example/data through Program.Command and Host.Step and checks menus,
 * StateController's loading states, race-file framing, terrain start-up and the loading bar. Each
 * test rebuilds the scene through TestScene, so the menu and the engine are fresh. Loads run as
 * coroutines, so a test steps frames before it asserts. Folder gives a test its own copy of
 * example/data, with the processor name and race.bin swapped, and the test deletes the copy once
 * Pick has stepped the load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;
using static TestScene;

// The start (example/Program.cs) and the load of a past race: menus, StateController's pipeline,
// the framing of the race file, and the mended slips.
public class StartTests
{
	// example/data's files in a folder of their own, with the event's processor and the race file given.
	static string Folder(string processor, IEnumerable<byte[]> packets)
	{
		// The GUID in the name keeps repeated runs from sharing a folder.
		string dir = Path.Combine(Path.GetTempPath(), "start-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		// Every shipped file is copied first, so event.xml and race.bin are then overwritten in
		// place.
		foreach (string f in Directory.GetFiles(Data))
			File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
		// Only the processor name changes: each MIROVIA2 in the shared event.xml becomes the given
		// name, so passing MIROVIA2 keeps the event as shipped.
		File.WriteAllText(Path.Combine(dir, "event.xml"), File.ReadAllText(Path.Combine(Data, "event.xml")).Replace("MIROVIA2", processor));
		VEBinaryDataGenerator gen = new VEBinaryDataGenerator();
		List<byte> file = new List<byte>();
		foreach (byte[] p in packets)
		{
			// Each packet is framed by StartPacket, AddBytes and EndPacket in that order; an empty
			// packet list leaves race.bin empty.
			gen.StartPacket(file);
			gen.AddBytes(file, p);
			gen.EndPacket(file);
		}
		File.WriteAllBytes(Path.Combine(dir, "race.bin"), file.ToArray());
		return dir;
	}

	[Fact]
	public void AnNguiLoadPingsItsOwnMenu()
	{
		Start(true);
		List<string> exceptions = new List<string>();
		// Only messages logged as exceptions are collected.
		Application.RegisterLogCallback((m, s, t) => { if (t == LogType.Exception) exceptions.Add(m); });
		Program.Command("select NGUI/Menu/MenuBase/Buttons/Races Plain Regatta");
		Program.Command("wait 2");
		Assert.Empty(exceptions);
	}

	/// <summary>
	/// Runs once with the HUD menu and once with NGUI; both must reach the same loaded race.
	/// </summary>
	[Theory, InlineData(false), InlineData(true)]
	public void AMenuPickLoadsTheReplay(bool ngui)
	{
		StateController engine = Loaded(ngui);
		YachtRace race = engine.getActiveYachtRace();
		Assert.Equal(3, race.Yachts.Count);
		Assert.Equal(2, engine.numLegs());
		Assert.Equal("Race 1", engine.postRaces.getList()[0]);
		Assert.Equal(StateController.POSTRACE, engine.getRunMode());
		// Once the viewer is up, the menu base is gone.
		Assert.Null(Program.Find(ngui ? "NGUI/Menu/MenuBase" : "HUD/Menu/MenuBase"));
		if (ngui) Assert.Equal("Loading Data...", NGUI_MainMenuHandler.Instance.dataBar.loadingText.text);
	}

	[Fact]
	public void TheViewersMenuButtonGoesBackAndAPickBringsTheViewerAgain()
	{
		Loaded(false);
		// The viewer's Menu button brings the menu base back and removes the viewer, and a second
		// pick must load the three yachts again.
		Program.Command("click HUD/Viewer/Menu");
		Assert.NotNull(Program.Find("HUD/Menu/MenuBase"));
		Assert.Null(Program.Find("HUD/Viewer"));
		Pick(false);
		Assert.Null(Program.Find("HUD/Menu/MenuBase"));
		Assert.Equal(3, StateController.Instance.getActiveYachtRace().Yachts.Count);
	}

	[Fact]
	public void LoadingPassesItsStatesAndAMissingRaceFileBreaks()
	{
		StateController engine = Start(false);
		List<string> states = new List<string>();
		// The load is started as a coroutine on the first configured menu item, without going
		// through the menu.
		engine.StartCoroutine(engine.runModeShared(StartupConfig.Instance.menuItems[0], false));
		// Each of 200 single steps samples postRaceState and records it only when it changes, so
		// LOADING, LOADING, BINARYLOADING is recorded as LOADING, BINARYLOADING.
		for (int i = 0; i < 200; i++, Host.Step())
			if (states.Count == 0 || states[states.Count - 1] != engine.postRaceState) states.Add(engine.postRaceState);
		Assert.Equal(new[] { "LOADING", "BINARYLOADING", "NULL" }, states);

		// The menu item names a race file that is not in the data folder; its load must end in
		// BREAK with no active race.
		PostRacesMenuItem missing = new PostRacesMenuItem { eventVenue = "Missing", eventFolder = "", eventFilename = "event.xml", raceFilename = "missing.bin" };
		engine.StartCoroutine(engine.runModeShared(missing, false));
		Host.Step(200);
		Assert.Equal("BREAK", engine.postRaceState);
		Assert.False(engine.HasActiveYachtRace());
	}

	[Fact]
	public void AnUnknownProcessorBreaksTheLoad()
	{
		// MIROVIA3 replaces the processor name and no packets are written, so race.bin is empty
		// and the load must end in BREAK.
		string dir = Folder("MIROVIA3", new byte[0][]);
		StateController engine = Start(false, dir);
		Pick(false);
		// The folder is deleted only after Pick has stepped the load, since the load reads from
		// it.
		Directory.Delete(dir, true);
		Assert.Equal("BREAK", engine.postRaceState);
		Assert.False(engine.HasActiveYachtRace());
	}

	[Fact]
	public void AMissingEventGraphicLeavesTheLoadGoing()
	{
		// The shipped race.bin is split into packets and framed again, so only event.xml differs
		// from example/data.
		string dir = Folder("MIROVIA2", DatafileDownloader.getPackets(File.ReadAllBytes(Path.Combine(Data, "race.bin"))));
		string xml = Path.Combine(dir, "event.xml");
		// Pointing eventcustomgraphic at a file that does not exist must not stop the load:
		// methodLoading ends false and the race still has three yachts.
		File.WriteAllText(xml, File.ReadAllText(xml).Replace("eventcustomgraphic=\"\"", "eventcustomgraphic=\"missing.png\""));
		StateController engine = Start(false, dir);
		Pick(false);
		Directory.Delete(dir, true);
		Assert.False(engine.methodLoading);
		Assert.Equal(3, engine.getActiveYachtRace().Yachts.Count);
	}

	[Fact]
	public void ALoadShowsOnlyTheFirstRaceAndTheAudioPacketMakesNone()
	{
		List<byte[]> packets = DatafileDownloader.getPackets(File.ReadAllBytes(Path.Combine(Data, "race.bin")));
		// Every packet is cloned with byte 3 set to 2 and appended; the race IDs 1 and 2 expected
		// below show the copies form a second race.
		packets.AddRange(packets.Select(p => { byte[] q = (byte[])p.Clone(); q[3] = 2; return q; }).ToList());
		// A short packet starting 0xBA comes last; the ID check expects it to add no race.
		packets.Add(new byte[] { 0xBA, 1, 2, 1, 2 });
		string dir = Folder("MIROVIA2", packets);
		StateController engine = Start(false, dir);
		Pick(false);
		Directory.Delete(dir, true);
		Assert.Equal(new[] { 1, 2 }, engine.postRaces.races.Select(r => r.ID));
		Assert.True(engine.postRaces.races[0].Yachts[0].contr.gameObject.activeInHierarchy);
		// Skip(1) leaves out the second race's own transform, so every object below it must be
		// inactive while the first race's yacht is shown.
		Assert.All(engine.postRaces.races[1].GetComponentsInChildren<Transform>(true).Skip(1), t => Assert.False(t.gameObject.activeInHierarchy));
	}

	[Fact]
	public void FramingCutsPacketsWhereTheDataHolds0x10()
	{
		VEBinaryDataGenerator gen = new VEBinaryDataGenerator();
		List<byte> file = new List<byte>();
		// Both payloads hold 0x10, once followed by 0x03 and once as the last byte; getPackets
		// must still return exactly these two payloads.
		byte[] first = { 0x10, 0xB3, 0x10, 0x03, 0x05 }, second = { 0xB1, 0x10 };
		foreach (byte[] payload in new[] { first, second })
		{
			gen.StartPacket(file);
			gen.AddBytes(file, payload);
			gen.EndPacket(file);
		}
		List<byte[]> packets = DatafileDownloader.getPackets(file.ToArray());
		Assert.Equal(2, packets.Count);
		Assert.Equal(first, packets[0]);
		Assert.Equal(second, packets[1]);
	}

	[Fact]
	public void ADuplicateMenuLeavesTheFirstOneTheInstance()
	{
		Start(false);
		UI_MainMenuHandler first = UI_MainMenuHandler.Instance;
		// A second handler with its own base calls SetMenu, and Instance must stay the first
		// handler.
		UI_MainMenuHandler second = new GameObject("Menu2").AddComponent<UI_MainMenuHandler>();
		second.MainMenu_Base = new GameObject("Base2");
		second.SetMenu();
		Assert.Same(first, UI_MainMenuHandler.Instance);
	}

	[Fact]
	public void TerrainWaitsForTheStartupConfig()
	{
		StateController engine = Start(false);
		new GameObject("UTR", typeof(UTRterrainLoader));
		// The StartupConfig object and Instance are removed before ReturnTerrain starts, so for
		// the first two steps the coroutine finds no config.
		Object.DestroyImmediate(GameObject.Find("StartupConfig"));
		StartupConfig.Instance = null;
		engine.setTerrainActive = true;
		TextureController bank = GameObject.Find(StateController.textureBankTag).GetComponent<TextureController>();
		bank.StartCoroutine(bank.ReturnTerrain());
		Host.Step(2);
		// The new config, with loadDevTerrain set, appears only after those steps; dataFolder
		// becoming devterrain shows the coroutine waited and then read it.
		new GameObject("StartupConfig2").AddComponent<StartupConfig>().loadDevTerrain = true;
		Host.Step(2);
		Assert.Equal("devterrain", bank.dataFolder);
	}

	[Fact]
	public void TerrainIsPlacedOnlyOnceItsCoordsHaveLoaded()
	{
		StateController engine = Start(false);
		new GameObject("UTR", typeof(UTRterrainLoader));
		string cached = Path.Combine(Application.persistentDataPath, "1mapbox.png");
		// A one-byte 1mapbox.png is put in persistentDataPath and deleted at the end.
		File.WriteAllBytes(cached, new byte[1]);
		// a server that never answers: the coords stay on their way
		TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
		silent.Start();
		engine.dataPath = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
		engine.setTerrainActive = true;
		TextureController bank = GameObject.Find(StateController.textureBankTag).GetComponent<TextureController>();
		bank.terrainFiles.coordsFilename = "coords.txt";
		bank.terrainFiles.universalTerrain = "mapbox.png";
		bool placed = false;
		// placed turns true on any log message starting with Loading MapBox; ten steps with the
		// coords pending must log none.
		Application.RegisterLogCallback((message, stack, type) => placed |= message.StartsWith("Loading MapBox"));
		bank.StartCoroutine(bank.ReturnTerrain());
		Host.Step(10);
		// Unregistering before the asserts keeps the callback from running in later tests.
		Application.RegisterLogCallback(null);
		silent.Stop();
		File.Delete(cached);
		Assert.False(placed);
	}

	[Fact]
	public void ALoweredLoadingBarShowsTheLowerFill()
	{
		Start(false);
		UI_LoadingBar bar = UI_MainMenuHandler.Instance.dataBar;
		// The bar is set to 0.8 first; after setLoadingDetails with 0.1 and one step its value
		// must fall to 0.1 rather than stay at 0.8.
		bar.hardSet(0.8f, false);
		UI_MainMenuHandler.Instance.setLoadingDetails("", 0.1f);
		Host.Step();
		Assert.Equal(0.1f, bar.loadingBar.value);
	}
}
