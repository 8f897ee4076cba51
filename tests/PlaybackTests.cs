/*
 * Drives the playback controls of both layouts (the Unity UI HUD when ngui is false, the NGUI
 * layout when it is true) through Program.Command text commands against the example replay. After
 * each step it checks the active race's TimeController and the on-screen labels. Each theory runs
 * once per layout. Load goes through TestScene.Loaded and returns the race clock, Click presses
 * whichever of a button or its lit variant is present, and Text reads a label whichever UI library
 * draws it. StateController.Instance.toTime counts seconds from the start, so toTime(105f) puts
 * the clock at 36105.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

// The playback buttons, the time slider and its leg markers, the fleet clocks and the title and leg
// readout, in the start's scene with the example replay loaded (start 36000, marks at +100 and +180,
// the leader first round each, data to +210).
public class PlaybackTests
{
	/// <summary>
	/// Returns the TimeController of the race the loaded scene makes active, so the tests compare
	/// raceTime in absolute seconds, with the start at 36000.
	/// </summary>
	static TimeController Load(bool ngui)
	{
		return Loaded(ngui).getActiveYachtRace().RaceTimeLink;
	}

	// NGUI shows a mode's button lit in place of its idle one; the user clicks whichever is shown.
	static void Click(string path)
	{
		// A GameObject converts to false when Find finds nothing, and that is what selects the
		// path plus On name.
		Program.Command("click " + (Program.Find(path) ? path : path + "On"));
	}

	static string Text(string path)
	{
		GameObject g = Program.Find(path);
		// Tries the Unity UI Text first and falls back to NGUI's UILabel; a node with neither
		// throws, so the path must name a label.
		return g.GetComponent<Text>() ? g.GetComponent<Text>().text : g.GetComponent<UILabel>().text;
	}

	[Theory, InlineData(false), InlineData(true)]
	public void ButtonsMoveTheRaceClockAsTheirLabelsSay(bool ngui)
	{
		TimeController clock = Load(ngui);
		string p = ngui ? "NGUI/" : "HUD/TimeControl/";
		// Stop first so the clock stands still, and the following one-second wait must leave
		// raceTime unchanged.
		Program.Command("click " + p + "Stop");
		float t = clock.raceTime;
		Program.Command("wait 1");
		Assert.Equal(t, clock.raceTime);
		Program.Command("click " + p + "FastForward");
		t = clock.raceTime;
		Program.Command("wait 1");
		// Fast forward runs at four times real time here: one second of waiting adds 4 s, compared
		// to one decimal place.
		Assert.Equal(t + 4f, clock.raceTime, 1);
		Assert.True(ngui ? Program.Find("NGUI/FastForwardOn") != null : Program.Find("HUD/TimeControl/FastForward/On") != null);
		Program.Command("click " + p + "Stop");
		Program.Command("click " + p + "Finish");
		// Finish jumps to the last rounding at +180.
		Assert.Equal(36180f, clock.raceTime);
		Program.Command("click " + p + (ngui ? "PreviousLeg" : "StepBack"));
		// NGUI's PreviousLeg lands on mark 1 at 36100, while the HUD's StepBack lands one second
		// before it, at 36099.
		Assert.Equal(ngui ? 36100f : 36099f, clock.raceTime);
		StateController.Instance.toTime(140f); // from mid leg 2 too, back to just before mark 1
		Program.Command("wait 0.1");
		Program.Command("click " + p + (ngui ? "PreviousLeg" : "StepBack"));
		Assert.Equal(ngui ? 36100f : 36099f, clock.raceTime);
		Program.Command("click " + p + "Start");
		Assert.Equal(36000f, clock.raceTime);
		// five minutes before the start is before the data, so play resumes from the first data
		Program.Command("click " + p + "Rewind");
		Assert.Equal(clock.minTime, clock.raceTime);
		Program.Command("click " + p + "Live");
		// Live goes to the end of the data at +210; precision 0 tolerates the clock having moved a
		// fraction of a second since the click.
		Assert.Equal(36210f, clock.raceTime, 0);
		// PlayStop exists only on the HUD layout.
		if (ngui) return;
		Program.Command("click " + p + "PlayStop");
		// The first click starts play and removes the stop icon, and the second click brings it
		// back.
		Assert.Null(Program.Find(p + "PlayStop/StopIcon"));
		Program.Command("click " + p + "PlayStop");
		Assert.NotNull(Program.Find(p + "PlayStop/StopIcon"));
	}

	[Theory, InlineData(false), InlineData(true)]
	public void FastForwardWhileRewindingSlowsTheRewind(bool ngui)
	{
		TimeController clock = Load(ngui);
		string p = ngui ? "NGUI/" : "HUD/TimeControl/";
		Program.Command("click " + p + "Stop");
		Program.Command("click " + p + "Finish");
		// Three FastRewind clicks, then FastForward, all through Click because each NGUI button
		// may be showing as its lit variant.
		for (int i = 0; i < 3; i++) Click(p + "FastRewind");
		Click(p + "FastForward");
		float t = clock.raceTime;
		Program.Command("wait 1");
		// The combined rate runs the clock two seconds backwards per real second.
		Assert.Equal(t - 2f, clock.raceTime, 1);
	}

	[Theory, InlineData(false), InlineData(true)]
	public void MarkersJumpToTheirMarksAndTheSliderScrubsTheLegs(bool ngui)
	{
		TimeController clock = Load(ngui);
		string bar = ngui ? "NGUI/Viewer/TimeSlider/" : "HUD/Viewer/TimeSlider/";
		// The HUD nests its markers one level deeper, under Base.
		string markers = bar + (ngui ? "Markers/" : "Markers/Base/");
		Program.Command("click " + (ngui ? "NGUI/" : "HUD/TimeControl/") + "Stop");
		// Marker 1 jumps to the first rounding at 36100, and F jumps to the finish at 36180.
		Program.Command("click " + markers + "1");
		Assert.Equal(36100f, clock.raceTime);
		Program.Command("click " + markers + "F");
		Assert.Equal(36180f, clock.raceTime);
		Program.Command("slide " + bar + "Slider 0.75");
		// The slider gives each of the two legs half its length, so 0.75 is halfway through leg 2:
		// 36100 + 0.5 × 80 = 36140.
		Assert.Equal(36140f, clock.raceTime);
		GameObject slider = Program.Find(bar + "Slider");
		// The slider's own value must match the position set, read from UISlider or Slider
		// depending on the layout.
		Assert.Equal(0.75f, ngui ? slider.GetComponent<UISlider>().sliderValue : slider.GetComponent<Slider>().value, 3);
		if (ngui) return;
		// a click on the track near its start snaps to the start
		Camera gui = Program.hud.GetComponent<UI_Math>().GUICam;
		// Puts the slider at a fixed world point so the screen point worked out below through the
		// GUI camera falls on its track.
		slider.transform.position = new Vector3(0f, 0f, 10f);
		// Aims the mouse at local x −195 on the slider, near the left end of the track, before the
		// click.
		Host.SetMousePosition(gui.WorldToScreenPoint(slider.transform.TransformPoint(new Vector3(-195f, 0f, 0f))));
		Program.Command("click " + bar + "Slider");
		Assert.Equal(36000f, clock.raceTime);
	}

	[Theory, InlineData(false), InlineData(true)]
	public void TheFleetClockTimesTheSplitSinceTheLeaderRounded(bool ngui)
	{
		TimeController clock = Load(ngui);
		Program.Command("click " + (ngui ? "NGUI/" : "HUD/TimeControl/") + "Stop");
		string time = (ngui ? "NGUI" : "HUD") + "/Viewer/FleetClock/Time";
		// Before the leader has rounded a mark, the clock text is empty.
		Assert.Equal("", Text(time));
		StateController.Instance.toTime(105f);
		Program.Command("wait 0.5");
		FleetClock fleet = Program.Find((ngui ? "NGUI" : "HUD") + "/Viewer/FleetClock").GetComponent<FleetClock>();
		// At +105 the leader rounded mark 1 five seconds ago; half a second after the jump the
		// fade is about half way in, and the panel's or canvas group's alpha equals fade exactly.
		Assert.Equal("0:05", Text(time));
		Assert.InRange(fleet.fade, 0.4f, 0.6f);
		Assert.Equal(fleet.fade, ngui ? fleet.GetComponent<UIPanel>().alpha : fleet.GetComponent<CanvasGroup>().alpha);
		Assert.Equal("MARK 1", StateController.Instance.getMarkLabel());
		// jumping back before the rounding shows no negative time
		StateController.Instance.toTime(20f);
		Program.Command("wait 0.1");
		Assert.Equal("0:05", Text(time));
		StateController.Instance.toTime(130f);
		Program.Command("wait 2");
		Assert.False(fleet.vis);
		// Two seconds after moving to +130, the clock has hidden itself and faded fully out.
		Assert.Equal(0f, fleet.fade);
	}

	[Fact]
	public void TorronixClockFadesInOnceItsBackgroundHasPlayedBack()
	{
		// Loads the HUD scene and adds the Torronix clock on a new object, with its own animated
		// background.
		Load(false);
		GameObject g = new GameObject("Torronix");
		AnimatedTexture2D background = g.AddComponent<AnimatedTexture2D>();
		TorronixFleetClock torronix = g.AddComponent<TorronixFleetClock>();
		torronix.background = background;
		Program.Command("wait 1");
		// The background plays through to 1 during the first second.
		Assert.Equal(1f, background.Value);
		Program.Command("click HUD/TimeControl/Stop");
		StateController.Instance.toTime(105f);
		Program.Command("wait 0.5");
		// Half a second after the split starts, the background is about half played while the
		// clock has not begun to fade in; two seconds later the fade settles at 0.8, not 1.
		Assert.Equal(0f, torronix.fade);
		Assert.InRange(background.Value, 0.4f, 0.6f);
		Program.Command("wait 2");
		Assert.Equal(0.8f, torronix.fade);
	}

	[Theory, InlineData(false), InlineData(true)]
	public void TitlesAndLegReadoutFollowTheRace(bool ngui)
	{
		Load(ngui);
		Program.Command("click " + (ngui ? "NGUI/" : "HUD/TimeControl/") + "Stop");
		string legend = ngui ? "NGUI/Viewer/Legend/" : "HUD/Viewer/Title/";
		// Only the HUD has a Leg readout, and the scene starts before the gun.
		if (!ngui) Assert.Equal("PRE-START", Text(legend + "Leg"));
		StateController.Instance.toTime(50f);
		Program.Command("wait 0.1");
		// The layouts split the title differently: NGUI puts the race name under Event and the
		// date under Race, while the HUD puts both under Race and an upper-case date under Info.
		Assert.Equal(ngui ? "Race 1" : "RACE 1 November 14, 10:00", Text(legend + (ngui ? "Event" : "Race")));
		Assert.Equal(ngui ? "November 14, 10:00" : "NOVEMBER 14, 10:00", Text(legend + (ngui ? "Race" : "Info")));
		Assert.Equal("0:00:50", Text(legend + "Clock"));
		if (ngui) return;
		// At +50 the leader is on leg 1 of 2; at +185, past the finish at +180, the readout says
		// FINISH.
		Assert.Equal("LEG 1/2", Text(legend + "Leg"));
		StateController.Instance.toTime(185f);
		Program.Command("wait 0.1");
		Assert.Equal("FINISH", Text(legend + "Leg"));
	}

	[Fact]
	public void TopBarWaitsQuietlyForTheRaceToHaveBoats()
	{
		// Builds a bare engine and race by hand, with no loaded scene and no boats fed, then steps
		// the top bar for three frames; any exception logged in that time fails the test.
		Host.Reset();
		List<string> errors = new List<string>();
		Application.RegisterLogCallback((m, s, type) => { if (type == LogType.Exception) errors.Add(m); });
		StateController engine = new GameObject("Engine") { tag = "Engine" }.AddComponent<StateController>();
		GameObject race = new GameObject("Race", typeof(TimeController), typeof(Active));
		race.GetComponent<TimeController>().enabled = false;
		engine.postRaces.races.Add(race.AddComponent<YachtRace>());
		engine.setPostRace(0);
		UI_TopBar top = new GameObject("TopBar").AddComponent<UI_TopBar>();
		top.titleBarTitle = new GameObject("Title").AddComponent<Text>();
		Host.Step(3);
		// Unhooks the callback before asserting, so the handler no longer writes into this list
		// afterwards.
		Application.RegisterLogCallback(null);
		Assert.Empty(errors);
	}

	[Fact]
	public void TheTitleClockFollowsTheSameRaceLoadedAgain()
	{
		Load(false);
		// Opens the menu and picks a race again through TestScene.Pick, then checks that the title
		// clock follows the reloaded race's time.
		Program.Command("click HUD/Viewer/Menu");
		Pick(false);
		Program.Command("click HUD/TimeControl/Stop");
		StateController.Instance.toTime(50f);
		Program.Command("wait 0.1");
		Assert.Equal("0:00:50", Text("HUD/Viewer/Title/Clock"));
	}
}
