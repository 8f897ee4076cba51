/*
 * Builds a small scene by hand, feeds it MiroVia V2 packets made here, and checks the Unity UI and
 * NGUI leaderboards and label layers against positions and times worked out from those packets.
 * Scene resets the host and wires the engine, cameras, boards and label templates. Race encodes
 * one race, decodes it through the program's decoder and adds it to postRaces. At sets the active
 * race's clock and steps frames. The scene lives in static fields that each Scene call replaces;
 * the assembly runs tests one at a time. Two NGUI tests use TestScene.Loaded and the program's own
 * scene instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests
{
	const uint Start = 1700000000; // the race clock starts at 80000 s
	static readonly string[] Teams = { "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot" };
	// each boat's times at the gate and at the finish
	static readonly double[][] Roundings = { new[] { 80100.0, 80200 }, new[] { 80110.0, 80170 }, new[] { 80125.0, 80240 } };

	static GameObject prefabs;
	static StateController engine;
	static Camera main, gui;
	static UI_LeaderBoard board;
	static NGUILeaderBoard nboard;
	static UI_LabelHandler labels;
	static NGUI_BoatLabelSystem nlabels;
	static UITooltip tip;

	/// <summary>
	/// Gives a free label the fixed value 2.5, whatever units are asked for.
	/// </summary>
	class Owner : UI_freeLabelBase
	{
		public override float getLabel(SpeedUnit units) { return 2.5f; }
	}

	static GameObject Child(GameObject parent, string name, params Type[] types)
	{
		GameObject g = new GameObject(name, types);
		g.transform.SetParent(parent.transform);
		return g;
	}

	static GameObject Template(string name, params Type[] types) { return Child(prefabs, name, types); }
	static Text Label(GameObject parent, string name) { return Child(parent, name, typeof(Text)).GetComponent<Text>(); }
	static UILabel NLabel(GameObject parent, string name) { return Child(parent, name, typeof(UILabel)).GetComponent<UILabel>(); }

	// The engine, a main camera above the course, the GUI camera with UI_Math, the texture bank, and
	// both skins' leaderboards and label layers wired as the start wires them. The tests set the clock.
	static void Scene()
	{
		Host.Reset();
		prefabs = new GameObject("Prefabs");
		// Prefabs is off, so every template that Template parents under it stays inactive in the
		// hierarchy.
		prefabs.SetActive(false);
		engine = new GameObject("Engine") { tag = "Engine" }.AddComponent<StateController>();
		engine.bLabelsOn = true;
		main = new GameObject("MainCamera", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>();
		// The main camera hangs 1500 above x 500, the middle of the 1000 m course, looking
		// straight down.
		main.transform.position = new Vector3(500f, 1500f, 0f);
		main.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
		main.gameObject.AddComponent<CameraManager>().enabled = false; // held still
		UI_Math math = new GameObject("UI_Math").AddComponent<UI_Math>();
		math.MainCam = main;
		// UI_Math gets both cameras, and OnScreen below maps points through the same pair.
		math.GUICam = gui = new GameObject("GUICamera", typeof(Camera)).GetComponent<Camera>();
		gui.orthographic = true;

		board = new GameObject("Rows").AddComponent<UI_LeaderBoard>();
		UI_LegendValues row = Template("Row", typeof(Image)).AddComponent<UI_LegendValues>();
		row.placing = Label(row.gameObject, "Place");
		row.name = Label(row.gameObject, "Name");
		row.time = Label(row.gameObject, "Gap");
		row.colorTab = Child(row.gameObject, "Colour", typeof(Image)).GetComponent<Image>();
		row.penaltyTab = Child(row.gameObject, "Penalty");
		board.leaderboardEntry = row.gameObject;
		nboard = new GameObject("Legend").AddComponent<NGUILeaderBoard>();
		nboard.ourGrid = Child(nboard.gameObject, "Grid", typeof(UIGrid)).GetComponent<UIGrid>();
		nboard.timesCheckbox = Child(nboard.gameObject, "Times", typeof(UICheckbox)).GetComponent<UICheckbox>();
		NGUI_LegendValues nrow = Template("NRow", typeof(NGUIToolTipTrigger)).AddComponent<NGUI_LegendValues>();
		nrow.place = NLabel(nrow.gameObject, "Place");
		nrow.name = NLabel(nrow.gameObject, "Name");
		nrow.time = NLabel(nrow.gameObject, "Gap");
		nrow.labelOn = Child(nrow.gameObject, "On");
		nrow.labelOff = Child(nrow.gameObject, "Off");
		nrow.ourToolTip = nrow.GetComponent<NGUIToolTipTrigger>();
		nboard.leaderboardEntry = nrow.gameObject;
		tip = new GameObject("Tooltip").AddComponent<UITooltip>();
		tip.text = NLabel(tip.gameObject, "Text");

		labels = new GameObject("Labels").AddComponent<UI_LabelHandler>();
		UI_LabelBoat boat = Template("BoatLabel", typeof(CanvasGroup)).AddComponent<UI_LabelBoat>();
		boat.name = Label(boat.gameObject, "Name");
		boat.speed = Label(boat.gameObject, "Speed");
		boat.flagRend = Child(boat.gameObject, "Flag", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
		boat.flagRend.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
		labels.labelPrefab = boat.gameObject;
		UI_LabelBuoy mark = Template("MarkLabel", typeof(CanvasGroup)).AddComponent<UI_LabelBuoy>();
		mark.name = Label(mark.gameObject, "Name");
		mark.number = Label(mark.gameObject, "Number");
		mark.stem = Child(mark.gameObject, "Stem");
		labels.buoyLabelPrefab = mark.gameObject;
		nlabels = new GameObject("NLabels").AddComponent<NGUI_BoatLabelSystem>();
		NGUI_BoatLabel nlabel = Template("NLabel").AddComponent<NGUI_BoatLabel>();
		nlabel.boatName = NLabel(nlabel.gameObject, "Name");
		nlabel.boatTab = Child(nlabel.gameObject, "Tab", typeof(UISprite)).GetComponent<UISprite>();
		nlabels.boatLabelPrefab = nlabel.gameObject;

		TextureController bank = new GameObject(StateController.textureBankTag).AddComponent<TextureController>();
		bank.packetProcessorType = PacketProcessor.GetPacketProcessorType("MIROVIA2");
		// Bow numbers run from 1 to 6 in Teams order. Boat labels show the upper-case teamLabel,
		// as ALPHA in the label test shows, and the NGUI tooltip shows legendHover.
		bank.yachtEntries = Teams.Select((n, i) => new yachtEntry { bowNumber = i + 1, teamName = n, teamLabel = n.ToUpper(), legendHover = n, flag = "" }).ToArray();
		// The yacht template's mast tip sits 20 above the boat, and the boat label tests compare
		// label positions with that point.
		YachtController yacht = Template("Yacht", typeof(YachtController)).GetComponent<YachtController>();
		yacht.mastTip = Child(yacht.gameObject, "MastTip").transform;
		yacht.mastTip.localPosition = new Vector3(0f, 20f, 0f);
		yacht.viewTarget = Child(yacht.gameObject, "ViewTarget");
		yacht.LabelFade = 1f;
		yacht.gameObject.SetActive(false);
		bank.prefab = yacht.gameObject;
		bank.buoyPrefab = Template("Mark", typeof(BuoyController));
		bank.buoyPrefab.SetActive(false);
	}

	// Big-endian fields: byte, ushort, uint, and int as 24 bits.
	static byte[] Pkt(params object[] parts)
	{
		List<byte> d = new List<byte>();
		foreach (object o in parts)
		{
			long v = Convert.ToInt64(o);
			// The type sets the width: a byte takes 1 byte, a ushort 2, a uint 4, and any other
			// value, always int here, 3. Bytes go out high first, so (ushort)270 gives 0x01 0x0E
			// and the int 12500 gives 0x00 0x30 0xD4.
			for (int i = (o is byte ? 1 : o is ushort ? 2 : o is uint ? 4 : 3) - 1; i >= 0; i--)
				d.Add((byte)(v >> (8 * i)));
		}
		return d.ToArray();
	}

	/// <summary>
	/// Times go out in hundredths of a second, so T(80050) is 8005000. Positions are millimetres
	/// above 2^31, the offset the BitPosition test in FormatTests decodes, so Pos(-20) is 2^31 -
	/// 20000.
	/// </summary>
	static uint T(double t) { return (uint)Math.Round(t * 100); }
	static uint Pos(double m) { return (uint)(2147483648L + (long)Math.Round(m * 1000)); }

	// Three boats of teams team..team+2 decoded from MiroVia V2 packets as the program decodes them:
	// from the start line out 1000 m to a gate and back to the finish mark; Charlie takes a penalty.
	static YachtRace Race(int id, int team)
	{
		// The race's TimeController is turned off, and At writes its raceTime directly.
		GameObject go = new GameObject("Race " + id, typeof(TimeController), typeof(Active));
		go.GetComponent<TimeController>().enabled = false;
		YachtRace race = go.AddComponent<YachtRace>();
		race.ID = id;
		race.RaceTimeLink = go.GetComponent<TimeController>();
		race.texContr = GameObject.Find(StateController.textureBankTag).GetComponent<TextureController>();
		List<byte[]> p = new List<byte[]> { Pkt((byte)0xB1, (byte)1, (ushort)id, Start, (byte)2, (ushort)270, (byte)1) };
		// There are five marks. Keys 0 and 100 at x 0, with y -20 and 20, form the start line.
		// Keys 1 and 101 at x 1000 form the gate, and key 2 at the origin is the finish. The mark
		// test finds each pair's label shown on the key 100 higher, with the other label off.
		int[] keys = { 0, 100, 1, 101, 2 };
		double[] x = { 0, 0, 1000, 1000, 0 }, y = { -20, 20, -20, 20, 0 };
		for (int m = 0; m < keys.Length; m++)
			p.Add(Pkt((byte)0xB5, (byte)1, (ushort)id, (ushort)keys[m], (ushort)0x20, (byte)1, T(79990), Pos(x[m]), Pos(y[m]), (ushort)0, (byte)1, (byte)3));
		for (int b = 0; b < 3; b++)
		{
			// The key carries team + b shifted up six bits, so Race(1,1) sends 64, 128 and 192.
			// team + b equals the bowNumber that Scene gave the team: Alpha, Bravo and Charlie for
			// team 1, and Delta, Echo and Foxtrot for team 4.
			ushort key = (ushort)((team + b) << 6);
			double r1 = Roundings[b][0], r2 = Roundings[b][1];
			// There is one sample every 10 s from 79990 to 80260, 28 per boat. x is 0 before
			// 80000, runs linearly out to 1000 by the gate time r1, comes back to 0 by the finish
			// time r2, and then stays 0. y stays 0.
			for (double t = 79990; t <= 80260; t += 10)
			{
				double bx = t < 80000 ? 0 : t < r1 ? 1000 * (t - 80000) / (r1 - 80000) : t < r2 ? 1000 * (r2 - t) / (r2 - r1) : 0;
				p.Add(Pkt((byte)0xB3, (byte)2, (ushort)id, key, T(t), Pos(bx), Pos(0), (ushort)32768, (ushort)0, (ushort)18000, (ushort)18000, (byte)2, (byte)0, (ushort)640, 0));
			}
			// The rounding packets record mark 0 at 80000, mark 1 at r1 and mark 2 at r2.
			foreach (double[] r in new[] { new[] { 0.0, 80000 }, new[] { 1.0, r1 }, new[] { 2.0, r2 } })
				p.Add(Pkt((byte)0xB4, (byte)1, (ushort)id, key, (byte)r[0], T(r[1])));
		}
		// This packet goes to key (team + 2) << 6, the third boat, which is the penalty the first
		// test sees on Charlie's row.
		p.Add(Pkt((byte)0xB6, (byte)1, (ushort)id, (ushort)((team + 2) << 6), 800300, (byte)1, (byte)2, 12500, (ushort)4550));
		// The decoder is the one MIROVIA2 maps to, set on the bank in Scene, and the packets go
		// through it in the order built above.
		PacketProcessor pp = PacketProcessor.GetPacketProcessor(race.texContr.packetProcessorType);
		foreach (byte[] packet in p)
			pp.ProcessPacket(race, packet, true, false);
		// Races enter postRaces.races in call order, and setPostRace takes that index, so the
		// first Race call is 0 and the second is 1.
		engine.postRaces.races.Add(race);
		return race;
	}

	static void At(float t)
	{
		// Two frames let the boards and labels take up the new time. Tests that wait on fades step
		// further.
		engine.getActiveYachtRace().RaceTimeLink.raceTime = t;
		Host.Step(2);
	}

	// The Unity UI rows top to bottom and the NGUI rows by place: "place name gap".
	static string Rows()
	{
		// Unity UI rows are read in hierarchy order, and NRows sorts the NGUI rows by placing.
		return Join(board.GetComponentsInChildren<UI_LegendValues>().Select(r => r.placing.text + " " + r.name.text + " " + r.time.text));
	}

	static string NRows()
	{
		return Join(nboard.ourGrid.GetComponentsInChildren<NGUI_LegendValues>().OrderBy(r => r.placing).Select(r => r.place.text + " " + r.name.text + " " + r.time.text));
	}

	/// <summary>
	/// Each row is trimmed and empty rows are dropped, so a leader with no gap reads as "1 Alpha".
	/// </summary>
	static string Join(IEnumerable<string> rows) { return string.Join("|", rows.Select(r => r.Trim()).Where(r => r != "")); }

	static float Alpha(Component label) { return label.GetComponent<CanvasGroup>().alpha; }

	// Where a world point and a label land on screen, through the main and the GUI camera.
	static void OnScreen(Vector3 world, Transform label)
	{
		// Viewport points make the two cameras comparable: the world point goes through the main
		// camera and the label through the GUI camera, and x and y must match within 0.001.
		Vector3 a = main.WorldToViewportPoint(world), b = gui.WorldToViewportPoint(label.position);
		Assert.True(Mathf.Abs(a.x - b.x) < 1e-3f && Mathf.Abs(a.y - b.y) < 1e-3f, a + " " + b);
	}

	[Fact]
	public void RowsRankTheBoatsWithTheirGapsAsTheRacePlays()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		// At 80050 Alpha is 1000*50/100 = 500 m out, Bravo 1000*50/110 = 455 m and Charlie
		// 1000*50/125 = 400 m, which gives gaps of +45m and +100m.
		At(80050f); // all on the first leg: metres behind on the way to the gate
		Assert.Equal("1 Alpha|2 Bravo +45m|3 Charlie +100m", Rows());
		Assert.Equal(Rows(), NRows());
		// Only the third row, Charlie's, shows the penalty tab.
		Assert.Equal(new[] { false, false, true }, board.GetComponentsInChildren<UI_LegendValues>().Select(r => r.penaltyTab.activeSelf));
		At(80120f); // Alpha rounded 20 s ago: the time each boat rounded after it, or has not yet
		// Charlie has not rounded yet, so its 0:20 is the time since Alpha rounded: 80120 - 80100.
		Assert.Equal("1 Alpha|2 Bravo 0:10|3 Charlie 0:20", Rows());
		Assert.Equal(Rows(), NRows());
		At(80250f); // all finished: Bravo overtook on the last leg
		Assert.Equal("1 Bravo|2 Alpha 0:30|3 Charlie 1:10", Rows());
		Assert.Equal(Rows(), NRows());
		// The NGUI row in first place is Bravo's. Toggling it turns its label switch on, and
		// hovering it shows Bravo's legendHover in the tooltip.
		NGUI_LegendValues first = nboard.ourGrid.GetComponentsInChildren<NGUI_LegendValues>().Single(r => r.placing == 1);
		first.ToggleLabel();
		Host.Step();
		Assert.True(first.labelOn.activeSelf && !first.labelOff.activeSelf);
		UICamera.Hover(first.gameObject);
		Assert.Equal("Bravo", tip.text.text);
	}

	[Fact]
	public void BoatLabelsSitOverTheirMastsAndFadeWithTheOverlay()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		At(80050f);
		// 150 frames let the labels fade fully in.
		Host.Step(150);
		YachtController alpha = engine.getActiveYachtRace().Yachts[0].contr;
		UI_LabelBoat label = labels.GetComponentsInChildren<UI_LabelBoat>().Single(l => l.ourYacht == alpha);
		NGUI_BoatLabel nlabel = nlabels.GetComponentsInChildren<NGUI_BoatLabel>().Single(l => l.target == alpha.mastTip);
		// The Unity UI label shows the upper-case teamLabel, and the NGUI label shows the plain
		// team name.
		Assert.Equal("ALPHA 6.4", label.name.text + " " + label.speed.text);
		Assert.Equal("Alpha", nlabel.boatName.text);
		OnScreen(alpha.mastTip.position, label.transform);
		Vector3 pixel = main.WorldToScreenPoint(alpha.mastTip.position);
		// The NGUI label's local position is the main camera's pixel for the mast tip, with z set
		// to 0.
		Assert.Equal(new Vector3(pixel.x, pixel.y, 0f), nlabel.transform.localPosition);
		Assert.True(Alpha(label) > 0.95f && nlabel.boatName.color.a > 0.95f);
		engine.bLabelsOn = false;
		Host.Step(150);
		Assert.True(Alpha(label) < 0.05f && nlabel.boatName.color.a < 0.05f);
		alpha.ourUILegendEntry.doSelect(); // the camera follows Alpha: its label comes back
		Host.Step(90);
		Assert.True(Alpha(label) > 0.95f);
		// Every other boat label stays faded out.
		Assert.True(labels.GetComponentsInChildren<UI_LabelBoat>().Where(l => l != label).All(l => Alpha(l) < 0.05f));
	}

	[Fact]
	public void GateBuoysShareOneLabelShownForItsLeg()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		At(80050f);
		Host.Step(90);
		// Maps each mark's packet key to the label its controller holds.
		Dictionary<int, UI_LabelBuoy> marks = engine.getActiveYachtRace().Buoys.ToDictionary(b => b.contr.key, b => b.contr.ourLabel);
		UI_LabelBuoy gate = marks[101];
		Assert.Equal("GATE 1", gate.name.text + " " + gate.number.text);
		Assert.False(marks[1].gameObject.activeSelf);
		// The gate label sits over the gate's middle at x 1000, between its two buoys.
		OnScreen(new Vector3(1000f, 0f, 0f), gate.transform);
		Assert.Equal("START", marks[100].name.text);
		Assert.False(marks[0].gameObject.activeSelf);
		Assert.Equal("FINISH", marks[2].name.text);
		// At 80050 every boat is on the first leg, so the gate label shows and the finish label is
		// faded.
		Assert.True(Alpha(gate) > 0.95f && Alpha(marks[2]) < 0.05f);
		At(80120f); // the leaders on the last leg, Charlie still on the first: both show
		Host.Step(90);
		Assert.True(Alpha(gate) > 0.95f && Alpha(marks[2]) > 0.95f);
	}

	[Fact]
	public void FreeLabelFollowsItsOwnerAndShowsItsValue()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		At(80050f);
		// The owner sits at 300, 0, 100 and reports the fixed 2.5. After setupLabel, its label is
		// found under the labels handler.
		Owner owner = new GameObject("Owner").AddComponent<Owner>();
		owner.transform.position = new Vector3(300f, 0f, 100f);
		AdvantageBillboard prefab = Template("FreeLabel", typeof(CanvasGroup)).AddComponent<AdvantageBillboard>();
		prefab.name = Label(prefab.gameObject, "Value");
		owner.labelPrefab = prefab.gameObject;
		owner.bDisplay = true;
		owner.setupLabel();
		Host.Step(32);
		AdvantageBillboard label = labels.GetComponentInChildren<AdvantageBillboard>();
		Assert.Equal("2.5", label.name.text);
		OnScreen(owner.transform.position, label.transform);
		Assert.True(Alpha(label) > 0.99f);
		owner.bDisplay = false;
		Host.Step(31);
		Assert.True(Alpha(label) < 0.01f);
	}

	[Fact]
	public void TimesSwitchHoldsUntilTheBoardChangesModeItself()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		At(80120f);
		// In distance mode at 80120, Alpha is 800 m from the finish and Bravo 1000*50/60 = 833 m.
		// Charlie is 40 m short of the gate plus 1000 m back, 1040 m in all, which gives +33m and
		// +240m.
		board.toggleDisplayTimes(true);
		nboard.toggleDisplayTimes(true);
		Host.Step();
		// Charlie, still before the gate, also counts the leader's way back from it
		Assert.Equal("1 Alpha|2 Bravo +33m|3 Charlie +240m", Rows());
		Assert.Equal(Rows(), NRows());
		// Once every boat has finished, both boards show times again, even though the switch was
		// left on.
		At(80250f);
		Assert.Equal("1 Bravo|2 Alpha 0:30|3 Charlie 1:10", Rows());
		Assert.Equal(Rows(), NRows());
	}

	[Fact]
	public void NguiTimesCheckboxShowsWhileTheBoatsSplitAndSwitchesTheGaps()
	{
		TestScene.Loaded(true);
		Program.Command("click NGUI/Stop");
		// The Times checkbox is absent while every boat sails the same leg.
		Assert.Null(Program.Find("NGUI/Viewer/Legend/Times"));
		StateController.Instance.toTime(108f); // the leader rounded mark 1 8 s ago
		Program.Command("wait 0.1");
		UILabel gap = Program.Find("NGUI/Viewer/Legend/Rows/BoatEntry_0003/Gap").GetComponent<UILabel>();
		Assert.Equal("0:08", gap.text);
		// Clicking Times switches the same row from time behind to metres behind.
		Program.Command("click NGUI/Viewer/Legend/Times");
		Program.Command("wait 0.1");
		Assert.Equal("+79m", gap.text);
	}

	[Fact]
	public void NguiRowBannerTakesItsBoatsNewColour()
	{
		TestScene.Loaded(true);
		YachtController boat = StateController.Instance.getActiveYachtRace().Yachts[0].contr;
		boat.colour = Color.green;
		Program.Command("wait 0.1");
		Color banner = boat.ourLegendEntry.banner.color;
		// Only the colour channels are compared, and the banner's alpha is left out.
		Assert.Equal(Color.green, new Color(banner.r, banner.g, banner.b, 1f));
	}

	[Fact]
	public void NguiSpeedTrialRanksByItsOwnSort()
	{
		Scene();
		// At 80120 Charlie is 40 m short of the gate, while Alpha is 800 m and Bravo 833 m from
		// the finish, so they trail Charlie by 760 m and 793 m.
		Race(1, 1).speedTrials = true;
		engine.setPostRace(0);
		At(80120f);
		Host.Step(); // the boats' speed-trial times follow the race's leg a frame later
		// by distance to the next mark: Charlie, still short of the gate, is nearest
		Assert.Equal("1 Charlie +0m|2 Alpha +760m|3 Bravo +793m", NRows());
		Assert.Equal(NRows(), Rows());
	}

	[Fact]
	public void BoatLabelTakesItsYachtsFlag()
	{
		Scene();
		YachtController alpha = Race(1, 1).Yachts[0].contr;
		// The flag and its icon are set before the race becomes active.
		alpha.Flag = "flag_alpha";
		alpha.flagIcon = new Texture2D(4, 4);
		engine.setPostRace(0);
		At(80050f);
		UI_LabelBoat label = labels.GetComponentsInChildren<UI_LabelBoat>().Single(l => l.ourYacht == alpha);
		Assert.Same(alpha.flagIcon, label.flagRend.material.GetTexture("_MainTex"));
		// There are exactly three boat labels, one for each boat.
		Assert.Equal(3, labels.GetComponentsInChildren<UI_LabelBoat>().Length);
	}

	[Fact]
	public void NguiLabelsRenewForANewRaceOfAsManyBoats()
	{
		Scene();
		Race(1, 1);
		// Race 2 uses teams 4 to 6 with the same roundings, so after the switch its rows read like
		// race 1's with the new names.
		Race(2, 4);
		engine.setPostRace(0);
		At(80050f);
		engine.setPostRace(1);
		At(80050f);
		// Sorted by name, the NGUI labels hold only race 2's boats.
		Assert.Equal("Delta,Echo,Foxtrot", string.Join(",", nlabels.GetComponentsInChildren<NGUI_BoatLabel>().Select(l => l.boatName.text).OrderBy(n => n)));
		Assert.Equal("1 Delta|2 Echo +45m|3 Foxtrot +100m", Rows());
		Assert.Equal(Rows(), NRows());
	}

	[Fact]
	public void BoatLabelWithAnImageButNoIconTakesItsTabsAndItsFlagByName()
	{
		Scene();
		UI_LabelBoat prefab = labels.labelPrefab.GetComponent<UI_LabelBoat>();
		prefab.flagImage = Child(prefab.gameObject, "FlagImage", typeof(Image)).GetComponent<Image>();
		prefab.colorTabs = new[] { Child(prefab.gameObject, "Tab", typeof(Image)).GetComponent<Image>() };
		YachtController alpha = Race(1, 1).Yachts[0].contr;
		alpha.Flag = "blank.png";
		// With no icon, the flag blank.png is looked up by name while the resources folder points
		// at TestScene.Data. The folder is cleared again after three frames.
		Host.SetResourcesFolder(TestScene.Data);
		engine.setPostRace(0);
		At(80050f);
		Host.Step(3);
		Host.SetResourcesFolder(null);
		UI_LabelBoat label = labels.GetComponentsInChildren<UI_LabelBoat>().Single(l => l.ourYacht == alpha);
		// With colorTabs set, each tab takes the yacht's colour.
		Assert.Equal(alpha.colour, label.colorTabs[0].color);
		Assert.NotNull(label.flagImage.overrideSprite);
	}

	[Fact]
	public void ARequestedMarkLabelStaysBesideTheRacesLabels()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		At(80050f);
		UI_LabelBoat boat = labels.GetComponentInChildren<UI_LabelBoat>();
		BuoyController finish = engine.getActiveYachtRace().Buoys.Single(b => b.contr.key == 2).contr;
		// requestBuoyLabel adds a mark label on top of the race's own labels. Three frames later,
		// both it and a boat label still exist.
		UI_LabelBuoy extra = labels.requestBuoyLabel("Extra", finish.gameObject);
		extra.setController(finish);
		Host.Step(3);
		// != null uses Unity's comparison, which also treats a destroyed component as null.
		Assert.True(extra != null && boat != null);
	}

	[Fact]
	public void BoardLetsGoOfItsRaceWhenNoRaceIsActive()
	{
		Scene();
		Race(1, 1);
		engine.setPostRace(0);
		At(80050f);
		UI_LegendValues[] rows = board.GetComponentsInChildren<UI_LegendValues>();
		// An ID of -1 matches no race, and the rows must still exist after three frames with no
		// race active.
		engine.activeRaceID = -1;
		Host.Step(3);
		Assert.All(rows, r => Assert.True(r != null));
	}
}
