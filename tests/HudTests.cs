/*
 * Drives the running viewer the way a user would, through TestScene's Start and Loaded and through
 * string commands to Program.Command (click, key, select, wait). It then reads back engine flags,
 * components, and render and quality settings. xUnit makes a new instance for each test, so the
 * constructor points the settings store at an empty temp folder, and Dispose points it back before
 * deleting that folder. Several theories run once for each skin, NGUI and Unity UI, and differ
 * only in paths and in how a label's fade is read.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

// The HUD's overlay toggles, settings, race switcher, top bar, console and small parts, as the start
// (example/Program.cs) joins them, and the mended slips.
public class HudTests : System.IDisposable
{
	// Each test keeps its settings (PlayerPrefs) in a folder of its own.
	readonly string before = Application.persistentDataPath, prefs = Folder();

	/// <summary>
	/// Runs before each test, so no test sees settings saved by another.
	/// </summary>
	public HudTests() { Host.SetDataFolder(prefs); }

	/// <summary>
	/// The earlier folder is set back before the delete, so the store is not left pointing at a
	/// folder that is gone.
	/// </summary>
	public void Dispose()
	{
		Host.SetDataFolder(before);
		Directory.Delete(prefs, true);
	}

	/// <summary>
	/// The folder is made up front because Directory.Delete in Dispose throws when the folder is
	/// missing.
	/// </summary>
	static string Folder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "hud-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// NGUI boat labels carry their own alpha, while Unity UI boat labels fade through a
	/// CanvasGroup on the same object.
	/// </summary>
	static float[] LabelAlphas(bool ngui)
	{
		return ngui ? Object.FindObjectsOfType(typeof(NGUI_BoatLabel)).Cast<NGUI_BoatLabel>().Select(l => l.alpha).ToArray()
			: Object.FindObjectsOfType(typeof(UI_LabelBoat)).Cast<UI_LabelBoat>().Select(l => l.GetComponent<CanvasGroup>().alpha).ToArray();
	}

	[Theory, InlineData(false), InlineData(true)]
	public void AToggleSetsItsFlagAndTheLabelsFade(bool ngui)
	{
		StateController engine = Loaded(ngui);
		string overlays = ngui ? "NGUI/Viewer/Overlays/" : "HUD/Viewer/Overlays/";
		Assert.True(engine.bLabelsOn && engine.bTrailsOn && !engine.bWindOn);
		// Four seconds lets every label fade fully in before the toggle.
		Program.Command("wait 4");
		float[] shown = LabelAlphas(ngui);
		Assert.NotEmpty(shown);
		Assert.All(shown, a => Assert.True(a > 0.9f));
		// The NGUI skin toggles labels with the L key and the Unity UI skin with its Labels
		// button. Wind is clicked in both skins.
		Program.Command(ngui ? "key L" : "click " + overlays + "Labels");
		Program.Command("click " + overlays + "Wind");
		Assert.False(engine.bLabelsOn);
		Assert.True(engine.bWindOn);
		// Only the Unity UI skin has the Message text, so message stays null for NGUI and the
		// later check on it is cut short by ngui ||.
		Text message = ngui ? null : Program.Find(overlays + "Labels/Message").GetComponent<Text>();
		if (!ngui)
		{
			Assert.Equal("Labels off", message.text);
			Assert.Equal(1f, message.color.a);
			Assert.Equal(Color.grey, Program.Find(overlays + "Labels/Text").GetComponent<Text>().color);
		}
		// Five seconds later the labels and the off message have faded out.
		Program.Command("wait 5");
		Assert.All(LabelAlphas(ngui), a => Assert.True(a < 0.01f));
		Assert.True(ngui || message.color.a < 0.01f);
	}

	[Fact]
	public void EachSettingSurvivesARestartFogIncluded()
	{
		Start(false);
		// A fresh start gives an anti-aliasing of 2, so a restored 8 can only come from the saved
		// choice.
		Assert.Equal(2, QualitySettings.antiAliasing);
		Program.Command("click HUD/SettingsButton");
		foreach (string pick in new[] { "Terrain/Off", "Fog/Off", "Wake/Low", "Water/Low", "AntiAliasing/8x" })
			Program.Command("click HUD/Settings/SettingsPanel/" + pick);
		// The live values are set against the choices before the restart, so each check below
		// passes only if the new start reads the saved choice back.
		RenderSettings.fog = true;
		QualitySettings.antiAliasing = 0;
		Shader.Find("Water").maximumLOD = -1;

		// The same folder is set again, so the second start reads what the first one stored.
		Host.SetDataFolder(Application.persistentDataPath);
		StateController engine = Start(false);
		UI_SettingsMenu settings = Object.FindObjectOfType<UI_SettingsMenu>();
		Assert.False(RenderSettings.fog);
		// Index 1 in the fog and wake button rows is the choice picked above: Off for fog and Low
		// for wake. Low wake is wakeState 1, and Low water sets the Water shader's maximumLOD to
		// 100.
		Assert.True(settings.fogButtons[1].isOn);
		Assert.False(engine.setTerrainActive);
		Assert.Equal(1, engine.wakeState);
		Assert.True(settings.wakeButtons[1].isOn);
		Assert.Equal(100, Shader.Find("Water").maximumLOD);
		Assert.Equal(8, QualitySettings.antiAliasing);
	}

	[Fact]
	public void AWakeSettingHidesOrRestartsTheRacesWakes()
	{
		StateController engine = Loaded(false);
		// The wakes are gathered while they are shown, because the checks after Off and Low look
		// at these same objects.
		WakePhysical[] wakes = engine.getActiveYachtRace().GetComponentsInChildren<WakePhysical>();
		Program.Command("click HUD/SettingsButton");
		Program.Command("click HUD/Settings/SettingsPanel/Wake/Off");
		// Off leaves no Wake component in the race and turns every WakePhysical off. Low turns the
		// same ones back on with nine central vertices.
		Assert.Null(engine.getActiveYachtRace().GetComponentInChildren<Wake>());
		Assert.All(wakes, w => Assert.False(w.gameObject.activeSelf));
		Program.Command("click HUD/Settings/SettingsPanel/Wake/Low");
		Assert.All(wakes, w => Assert.True(w.gameObject.activeSelf && w.centralVerts.Length == 9));
	}

	[Fact]
	public void ARaceSwitchRebuildsTheWakesToTheLevel()
	{
		StateController engine = Loaded(false);
		// A copy of the loaded race becomes Race 2 in postRaces. The HUD runs for a second before
		// the wake level is set.
		YachtRace second = Object.Instantiate(engine.getActiveYachtRace().gameObject).GetComponent<YachtRace>();
		second.ID = 2;
		engine.postRaces.races.Add(second);
		Program.Command("wait 1");
		Program.Command("click HUD/SettingsButton");
		Program.Command("click HUD/Settings/SettingsPanel/Wake/Low");
		Program.Command("click HUD/Viewer/RaceButton");
		Program.Command("click HUD/Viewer/RaceList/Race 2");
		Program.Command("wait 1");
		Assert.Same(second, engine.getActiveYachtRace());
		WakePhysical[] wakes = second.GetComponentsInChildren<WakePhysical>();
		Assert.NotEmpty(wakes);
		// After the switch, the copy's wakes are built at the Low level, with length and central
		// vertex count both nine.
		Assert.All(wakes, w => Assert.True(w.wakeLength == 9 && w.centralVerts.Length == 9));
	}

	[Fact]
	public void AWakeLevelChosenBeforeALoadHoldsForTheLoadedRace()
	{
		StateController engine = Start(false);
		Program.Command("click HUD/SettingsButton");
		Program.Command("click HUD/Settings/SettingsPanel/Wake/Off");
		// The race is loaded after Off was chosen, so its boats come with no WakePhysical at all.
		Program.Command("click HUD/Menu/MenuBase/Historical");
		Program.Command("click HUD/Menu/MenuBase/Races/Plain Regatta");
		Program.Command("wait 2");
		Assert.NotEmpty(engine.getActiveYachtRace().Yachts);
		Assert.Null(engine.getActiveYachtRace().GetComponentInChildren<WakePhysical>());
	}

	[Theory, InlineData(false), InlineData(true)]
	public void ARaceSwitchChangesTheActiveRaceAndTheLeaderboard(bool ngui)
	{
		StateController engine = Loaded(ngui);
		YachtRace first = engine.getActiveYachtRace();
		YachtRace second = Object.Instantiate(first.gameObject).GetComponent<YachtRace>();
		second.ID = 2;
		// The copy's Yachts list is built from its own YachtController children, so the checks
		// below look at the copy's boats.
		second.Yachts = second.GetComponentsInChildren<YachtController>().Select(c => new YachtWrapper { contr = c }).ToList();
		engine.postRaces.races.Add(second);
		// setPostRace takes the index in postRaces.races, so 1 makes the copy active and the
		// switch back to Race 1 is a real change.
		engine.setPostRace(1);
		Program.Command("wait 1");
		// NGUI switches races with a selection on its top bar's Races control. The Unity UI skin
		// uses the race button and its list.
		if (ngui)
			Program.Command("select NGUI/Viewer/TopBar/Races Race 1");
		else
		{
			Program.Command("click HUD/Viewer/RaceButton");
			Program.Command("click HUD/Viewer/RaceList/Race 1");
		}
		Program.Command("wait 1");
		Assert.Same(first, engine.getActiveYachtRace());
		Assert.False(second.GetComponent<Active>().getActive());
		// Only the active race's boats hold leaderboard entries: ourLegendEntry for NGUI and
		// ourUILegendEntry for Unity UI.
		Assert.All(first.Yachts, y => Assert.True(ngui ? y.contr.ourLegendEntry != null : y.contr.ourUILegendEntry != null));
		Assert.All(second.Yachts, y => Assert.True(ngui ? y.contr.ourLegendEntry == null : y.contr.ourUILegendEntry == null));
	}

	[Fact]
	public void TheNguiTopBarGoesBackToItsMenuTogglesTerrainAndGoesFullScreen()
	{
		StateController engine = Loaded(true);
		// A Venue with a Ground child and ActivateDeactivate is set as the terrain link. One step
		// lets the component start before the Terrain button is clicked.
		GameObject venue = new GameObject("Venue"), ground = new GameObject("Ground");
		ground.transform.SetParent(venue.transform);
		engine.terrainLink = venue;
		venue.AddComponent<ActivateDeactivate>();
		Host.Step();
		Program.Command("click NGUI/Viewer/TopBar/Terrain");
		Assert.False(ground.activeSelf);
		// Backslash toggles the same terrain and turns Ground back on.
		Program.Command("key Backslash");
		Assert.True(ground.activeSelf);

		Program.Command("click NGUI/Viewer/TopBar/Maximize");
		Assert.True(Screen.fullScreen);
		Assert.NotNull(Program.Find("NGUI/Viewer/TopBar/Minimize"));
		Assert.Equal(2f / 1080f, Program.hud.transform.localScale.y, 6);

		Program.Command("click NGUI/Viewer/OverlaysButton");
		Program.Command("wait 2");
		// The overlays panel slides in and rests at x 0, checked to one decimal place.
		Assert.Equal(0f, Program.Find("NGUI/Viewer/Overlays").transform.localPosition.x, 1);

		// M goes back to the main menu, where the Races button is enabled.
		Program.Command("key M");
		Assert.NotNull(Program.Find("NGUI/Menu/MenuBase"));
		Assert.True(Program.Find("NGUI/Menu/MenuBase/Buttons/Races").GetComponent<UIButton>().isEnabled);
	}

	[Fact]
	public void TheUguiTopBarShowsTheLogoGoesFullScreenAndSlidesItsPanels()
	{
		StateController engine = Loaded(false);
		// The logo is handed in through a new texture bank's eventCustomGraphic. Full screen is
		// forced off first, so the FullScreen click has to turn it on.
		Texture2D logo = new Texture2D(4, 2);
		engine.textureBank = new GameObject("Bank").AddComponent<TextureController>();
		engine.textureBank.eventCustomGraphic = logo;
		Screen.fullScreen = false;
		Program.Command("click HUD/Viewer/FullScreen");
		Image image = Program.Find("HUD/Viewer/EventLogo").GetComponent<Image>();
		Assert.True(image.enabled);
		Assert.Same(logo, image.overrideSprite.texture);
		Assert.True(Screen.fullScreen);

		Transform overlays = Program.Find("HUD/Viewer/Overlays").transform;
		// The overlays panel starts parked left of x -190 and comes to rest at 0 within three
		// seconds of its button.
		Assert.True(overlays.localPosition.x < -190f);
		Program.Command("click HUD/Viewer/OverlaysButton");
		Program.Command("wait 3");
		Assert.Equal(0f, overlays.localPosition.x, 1);
		// The settings panel only exists once its button has been clicked.
		Assert.Null(Program.Find("HUD/Settings/SettingsPanel"));
		Program.Command("click HUD/SettingsButton");
		Assert.NotNull(Program.Find("HUD/Settings/SettingsPanel"));
	}

	[Fact]
	public void TheConsoleOpensLogsRunsCommandsAndItsToolkitSwitchesTheOcean()
	{
		Start(false);
		// Shift with the backquote key opens the console. Commands go in as a selection on its
		// Input field.
		Program.Command("key LeftShift+`");
		Text log = Program.Find("HUD/Console/Log").GetComponent<Text>();
		Program.Command("select HUD/Console/Input /help");
		// /help writes text that ends as asserted, /checkdata sets ServerData's checkData flag,
		// and /clear empties the log.
		Assert.EndsWith("Ask MacGyver", log.text);
		Program.Command("select HUD/Console/Input /checkdata");
		Assert.True(ServerData.Instance.checkData);
		Program.Command("select HUD/Console/Input /clear");
		Assert.Equal("", log.text);

		// GameObject.Find does not return inactive objects, so Ocean is found while it is still
		// shown and kept for the checks after the toolkit hides it.
		GameObject ocean = GameObject.Find("Ocean");
		Program.Command("select HUD/Console/Input /toolkit");
		Program.Command("click HUD/Console/Toolkit/Ocean");
		Assert.False(ocean.activeSelf);
		Program.Command("click GUI/Toggle A");
		Assert.True(ocean.activeSelf);

		// Escape closes both the log and the toolkit.
		Program.Command("key Escape");
		Assert.Null(Program.Find("HUD/Console/Log"));
		Assert.Null(Program.Find("HUD/Console/Toolkit"));
	}

	[Fact]
	public void TheSmallPartsDoWhatTheirCodeSays()
	{
		// A bare scene on a 2436 x 1125 phone screen, with one of each small part wired by hand,
		// runs for 30 frames before anything is checked.
		Host.Reset();
		Host.SetScreen(2436, 1125);
		new GameObject("Engine", typeof(StateController)).GetComponent<StateController>().deviceType = StateController.enDeviceType.PHONE;
		Camera guiCamera = new GameObject("GUICamera", typeof(Camera), typeof(OrthoGUItweaks)).GetComponent<Camera>();
		UI_BoxReveal box = new GameObject("Box", typeof(UI_BoxReveal)).GetComponent<UI_BoxReveal>();
		box.backingImage = new GameObject("Backing", typeof(Image)).GetComponent<Image>();
		box.fadeGroup = new GameObject("Contents", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		box.openWidth = new Vector2(200f, 32f);
		box.setState(true);
		UI_TargetToggleMove mover = new GameObject("Mover", typeof(UI_TargetToggleMove)).GetComponent<UI_TargetToggleMove>();
		mover.offTarget = new GameObject("Off");
		mover.onTarget = new GameObject("On");
		mover.onTarget.transform.position = new Vector3(10f, 0f, 0f);
		mover.setState(true);
		UI_TextScroller scroller = new GameObject("Scroller", typeof(RectTransform), typeof(UI_TextScroller)).GetComponent<UI_TextScroller>();
		scroller.scrollBase = new GameObject("Base", typeof(RectTransform));
		scroller.baseText = new GameObject("Text", typeof(Text)).GetComponent<Text>();
		scroller.baseText.text = "A title wider than its box";
		scroller.baseText.rectTransform.sizeDelta = new Vector2(300f, 20f);
		scroller.childText = new GameObject("Copy", typeof(Text)).GetComponent<Text>();
		GameObject bar = new GameObject("Scrollbar", typeof(Scrollbar), typeof(CanvasGroup), typeof(UI_ScrollBarFade));
		// A size of 1 means the handle fills the whole track. In that case UI_ScrollBarFade fades
		// the bar out.
		bar.GetComponent<Scrollbar>().size = 1f;
		UI_iPhoneXSpecificMove notch = new GameObject("Notch", typeof(RectTransform), typeof(UI_iPhoneXSpecificMove)).GetComponent<UI_iPhoneXSpecificMove>();
		notch.anchoredOffset = new Vector2(40f, 0f);
		Host.Step(30);

		Assert.Equal(500f, guiCamera.orthographicSize);
		Assert.Equal(new Vector2(200f, 32f), box.backingImage.rectTransform.sizeDelta);
		Assert.Equal(1f, box.fadeGroup.alpha);
		Assert.Equal(10f, mover.transform.position.x, 3);
		// The scroller copies its text into the second label. Because the text is wider than its
		// 300-wide box, the scroller moves its base to the left.
		Assert.Equal(scroller.baseText.text, scroller.childText.text);
		Assert.True(scroller.scrollBase.GetComponent<RectTransform>().anchoredPosition.x < 0f);
		Assert.True(bar.GetComponent<CanvasGroup>().alpha < 0.02f);
		Assert.Equal(40f, notch.GetComponent<RectTransform>().anchoredPosition.x);
		Host.SetScreen(1024, 768);
	}

	[Fact]
	public void TerrainTurnedOffWhileItLoadsIsHiddenOnceLoaded()
	{
		StateController engine = Start(false);
		TerrainPatchGenerator.Instance.startLatLon = TerrainPatchGenerator.Instance.endLatLon = TerrainPatchGenerator.Instance.centreLatLon = "10,10";
		engine.textureBank = GameObject.Find(StateController.textureBankTag).GetComponent<TextureController>();
		engine.textureBank.terrainFiles.universalTerrain = "mapbox.png";
		engine.setTerrainActive = true;
		Program.Command("click HUD/SettingsButton");
		// The terrain load starts as a coroutine, and Terrain Off is clicked before it can finish.
		// A second later, every tile it made must be off.
		engine.textureBank.StartCoroutine(engine.textureBank.ReturnTerrain());
		Program.Command("click HUD/Settings/SettingsPanel/Terrain/Off");
		Program.Command("wait 1");
		// Skip(1) drops terrainLink's own transform, which GetComponentsInChildren lists first.
		// Passing true also returns inactive tiles.
		Transform[] tiles = engine.terrainLink.GetComponentsInChildren<Transform>(true).Skip(1).ToArray();
		Assert.NotEmpty(tiles);
		Assert.All(tiles, t => Assert.False(t.gameObject.activeSelf));
	}

	[Fact]
	public void TerrainOffHidesTheShownTerrainAndOnShowsIt()
	{
		GameObject island = Loaded(false).terrainLink.transform.GetChild(0).gameObject;
		Program.Command("click HUD/SettingsButton");
		Program.Command("click HUD/Settings/SettingsPanel/Terrain/Off");
		Assert.False(island.activeSelf);
		Program.Command("click HUD/Settings/SettingsPanel/Terrain/On");
		Assert.True(island.activeSelf);
	}

	/// <summary>
	/// Writes the scores file into this test's prefs folder and starts the viewer with that folder.
	/// It then adds the panel and steps two frames before returning it.
	/// </summary>
	OnGUIDisplaySolvetro Scores(string file)
	{
		File.WriteAllText(Path.Combine(prefs, "SolvetroScores.txt"), file);
		Start(false, prefs);
		OnGUIDisplaySolvetro scores = new GameObject("Scores").AddComponent<OnGUIDisplaySolvetro>();
		Host.Step(2);
		return scores;
	}

	[Fact]
	public void TheScoresPanelOrdersItsFileByScore()
	{
		// Lines read name;score. The header line, which has no score, is dropped, and the rest
		// sort by score as a number: 3, 7, 12.5. Sorted as text, 12.5 would come before 3.
		OnGUIDisplaySolvetro scores = Scores("Blue;12.5\nheader\nRed;3\nGreen;7\n");
		Assert.Equal(new[] { "Red;3", "Green;7", "Blue;12.5" }, scores.boatRecords);
	}

	[Fact]
	public void TheSolvetroStartDrawsTheScoresInOrderAndTheClockOnceTheFleetSplits()
	{
		Loaded(false, "--solvetro");
		// labels lists the text of each element Host.Drawn reports that has text, in drawing
		// order.
		string[] labels() => Host.Drawn().Where(d => d.text != null).Select(d => d.text).ToArray();
		// no mark label before the start, and no clock while the fleet sails one leg
		Assert.Equal(new[] { "", "", "1: Blue Team", "7.5  ", "2: Yellow Team", "9  ", "3: Red Team", "12  " }, labels());
		// At 105 s the two mark labels read MARK 1, and the clock appears as the third text, 0:05.
		StateController.Instance.toTime(105f);
		Program.Command("wait 0.5");
		Assert.Equal(new[] { "MARK 1", "MARK 1", "0:05" }, labels().Take(3));
	}

	[Fact]
	public void AScoresFileOfOneLineDraws()
	{
		// One line with no newline after it still makes one record, and drawing with it runs.
		OnGUIDisplaySolvetro scores = Scores("Red;3");
		scores.DrawGUIElements();
		Assert.Single(scores.boatRecords);
	}
}
