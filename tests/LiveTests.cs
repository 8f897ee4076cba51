/*
 * Drives the program's live mode and its native command handling end to end. A loopback TCP server
 * thread replays files of framed packets, and the program is built in the start scene with its
 * standard output captured. Commands go in through Program.Command, and replies are read back from
 * the captured output by prefix, so the assertions depend on the exact order of printed lines.
 * Every test begins through Start, which resets the host and redirects Console output, because
 * both are shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestScene;

// The live feed from the stand-in server, the native app's commands and the audio channel buttons,
// through the start's scene and commands.
public class LiveTests
{
	// Steps the player loop in real time until the condition holds or the seconds pass.
	static void Run(double seconds, Func<bool> until, Action frame = null)
	{
		// The condition is checked before each step, so a condition that already holds costs no
		// frame. Running out of time ends the loop without failing, which leaves the caller's
		// assertions to report what was missed.
		Stopwatch clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < seconds && !until())
		{
			Host.Step();
			frame?.Invoke();
			// The short sleep keeps the loop from busy-spinning through its time budget and gives
			// the server thread time to deliver data between frames.
			Thread.Sleep(5);
		}
	}

	// The start's scene (uGUI) and its standard output, the native app's replies in it.
	static StringWriter Start(int level = 1)
	{
		Host.Reset();
		// Level 0 is set before Build so the program is built as in the start scene. The requested
		// level loads afterwards, and three frames let it settle.
		Host.SetLoadedLevel(0);
		StringWriter output = new StringWriter();
		// Output is redirected before Build so every line the program prints, the native replies
		// included, lands in the returned writer.
		Console.SetOut(output);
		Program.Build(Data, false);
		Host.SetLoadedLevel(level);
		Host.Step(3);
		return output;
	}

	static string[] Replies(StringWriter output)
	{
		// Keeps only the native notification lines and cuts their 39-character prefix. Trim also
		// removes a trailing carriage return left by splitting on '\n' alone.
		return output.ToString().Split('\n').Where(l => l.StartsWith("OBJCPlugin.SendNotificationFromViewer: ")).Select(l => l.Substring(39).Trim()).ToArray();
	}

	/// <summary>
	/// Builds a framed packet from (value, byte count) pairs, each written big-endian. Any data
	/// byte equal to 0x10 is doubled, and the frame opens with 0x10 and closes with 0x10 0x03. For
	/// example, Frame(0x1210, 2) gives 10 12 10 10 10 03.
	/// </summary>
	static byte[] Frame(params long[] fields)
	{
		List<byte> f = new List<byte> { 0x10 };
		for (int i = 0; i < fields.Length; i += 2)
			for (int b = (int)fields[i + 1] - 1; b >= 0; b--)
			{
				byte v = (byte)(fields[i] >> (8 * b));
				f.Add(v);
				if (v == 0x10) f.Add(v);
			}
		f.AddRange(new byte[] { 0x10, 0x03 });
		return f.ToArray();
	}

	// MIROVIA2: a boat of a team at t seconds (version 1), and a wind reading.
	static byte[] Boat(int race, int team, double t, int x)
	{
		// Time goes in hundredths of a second in four bytes. x is scaled by 1000 and offset by
		// 2^31 so a negative x still fits an unsigned field. The team sits above the low six bits
		// of its two-byte field.
		return Frame(0xB3, 1, 1, 1, race, 2, team << 6 | 1, 2, (long)(t * 100), 4, 2147483648L + x * 1000, 4, 2147483648L, 4, 32768, 2, 9000, 2, 18000, 2, 18000, 2, 2, 1, 0, 1);
	}

	static byte[] Wind(int race, int t)
	{
		return Frame(0xB2, 1, 1, 1, race, 2, t, 3, 5000, 2, 18000, 2, 0, 2, 0, 2);
	}

	[Fact]
	public void LiveRaceFromTheServer()
	{
		const int t0 = 80000;
		// Race 1 holds a wind reading and boats of teams 1 and 2 at 4, 6 and 8 s after t0, on
		// mirrored x. Race 2 holds one later boat, so the second file brings a new race while the
		// first is shown.
		string race1 = Path.GetTempFileName(), race2 = Path.GetTempFileName();
		File.WriteAllBytes(race1, Wind(1, t0).Concat(new[] { 4, 6, 8 }.SelectMany(s => Boat(1, 1, t0 + s, s).Concat(Boat(1, 2, t0 + s, -s)))).ToArray());
		File.WriteAllBytes(race2, Boat(2, 1, t0 + 7, 0));
		// Port 0 lets the system choose a free port, which is read back for the SetLiveIPandPort
		// command.
		TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		server.Start();
		// It runs as a background thread so a server still waiting on its socket cannot keep the
		// test process alive.
		new Thread(() => LiveServer.Serve(server, 2f, new[] { race1, race2 })) { IsBackground = true }.Start();
		StringWriter output = Start();
		try
		{
			Program.Command("native SetLiveIPandPort 127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
			Program.Command("native StartViewerLive");
			StateController sc = StateController.Instance;
			List<string> status = new List<string>();
			Text comments = UI_MainMenuHandler.Instance.loadingComments;
			// Waits until a second race is offered and race 1 shows both boats with its clock
			// within 10 s of the newest data. The frame callback records each new non-empty status
			// text so the connection stages can be checked in order.
			Run(10, () => sc.newRaceAvaliable && sc.hasBoats() && sc.getActiveYachtRace().Yachts.Count == 2 && sc.getRaceMaxTime() - sc.getActiveYachtRace().RaceTimeLink.raceTime < 10, () => { if (comments.text != "" && status.LastOrDefault() != comments.text) status.Add(comments.text); });
			Assert.Equal(new[] { "NO CONNECTION", "CONNECTED - WAITING FOR DATA", "CONNECTED - WAITING FOR RACE DATA", "CONNECTED - RECEIVING RACE DATA" }, status);
			YachtRace race = sc.getActiveYachtRace();
			Assert.True(race.bIsLiveRace && race.ID == 1 && sc.isLive());
			Assert.False(UI_MainMenuHandler.Instance.MainMenu_Base.activeSelf);
			// Skip(1) drops the reply sent when the level loads in Start.
			Assert.Equal(new[] { "OK;Set IP and Port", "OK;StartViewerLive", "HASDATA;Viewer has data LIVE" }, Replies(output).Skip(1));
			TimeController clock = race.RaceTimeLink;
			// within the keep-up band (5 s behind the edge, which allows 2 s for jitter) and a 2 s data step
			Assert.True(clock.keepUp && clock.raceTime > clock.maxTime - 10 && clock.maxTime >= t0 + 6, clock.raceTime + " " + clock.maxTime);
			// one live race at most: the new race takes the place of the one shown when chosen
			UI_MainMenuHandler.Instance.acceptLiveRace();
			// Race 2 is the file with the single boat, so its ID shows the new race took the place
			// of the old one.
			Assert.Equal(2, sc.GetRaceID());
			Assert.False(sc.newRaceAvaliable);
		}
		finally
		{
			// Cleanup runs even when an assertion fails, so a later test gets a stopped listener,
			// a reset host and no leftover temp files.
			server.Stop();
			Host.Reset();
			File.Delete(race1);
			File.Delete(race2);
		}
	}

	[Fact]
	public void NativeCommandsAndTheirReplies()
	{
		// Starting at level 0 leaves the state objects absent, so each command in the first batch
		// gets a NOK reply.
		StringWriter output = Start(0);
		foreach (string c in new[] { "ViewerStatus", "StartViewerLive", "StartViewerHistorical 0", "SetLiveIPandPort 127.0.0.1:1", "ClearAudioStreams", "AddAudioStream id=1", "ResetViewer" })
			Program.Command("native " + c);
		// Loading level 1 produces the AWAKE reply that follows the seven NOK replies.
		Host.SetLoadedLevel(1);
		Host.Step(2);
		// This batch reaches each error branch of the argument parsing: a missing port, a
		// non-numeric port, a non-numeric index, and indexes 1 and -1 outside the single menu
		// item. The valid forms follow.
		foreach (string c in new[] { "ViewerStatus", "ViewerPause", "SetLiveIPandPort 127.0.0.1", "SetLiveIPandPort 127.0.0.1:x", "SetLiveIPandPort 127.0.0.1:5000",
			"StartViewerHistorical x", "StartViewerHistorical 1", "StartViewerHistorical -1", "StartViewerHistorical 0" })
			Program.Command("native " + c);
		// Waits for the HASDATA reply of the historical load; one more step lets the menu close.
		Run(20, () => Replies(output).Last().StartsWith("HASDATA"));
		Host.Step();
		Assert.False(UI_MainMenuHandler.Instance.MainMenu_Base.activeSelf);
		// AddAudioStream and AudioStreamStatus give no reply, so these five commands add only two
		// lines. Exit is checked through Host.QuitRequested.
		foreach (string c in new[] { "AddAudioStream url=\"http://a\",type=audio,id=3", "ClearAudioStreams", "ResetViewer", "AudioStreamStatus playing", "Exit" })
			Program.Command("native " + c);
		Assert.Equal(new[] { "NOK;ViewerStatus", "NOK;statelink is missing", "NOK;statelink or configlink are missing", "NOK;statelink is missing", "NOK;statelink is missing",
			"NOK;statelink is missing", "NOK;statelink is missing", "AWAKE", "OK;ViewerStatus", "PAUSED", "NOK;IP Port missing param", "NOK;Port Parse error", "OK;Set IP and Port",
			"NOK;not a valid argument", "NOK;index out of range 1", "NOK;index out of range -1", "OK;StartViewerHistorical 0", "HASDATA;Viewer has data HIST",
			"OK;Audio streams cleared", "OK;ResetViewer" }, Replies(output));
		// The stored address is the one from the last accepted SetLiveIPandPort.
		Assert.Equal("127.0.0.1:5000", StartupConfig.Instance.mobileServerIP + ":" + StartupConfig.Instance.mobilePort);
		Assert.False(StateController.Instance.HasActiveYachtRace());
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void AFailedLoadIsNotReportedAsData()
	{
		StringWriter output = Start();
		// Pointing the first menu item at a missing file makes the load fail. The test waits for
		// the BREAK state and then expects a NOK reply rather than HASDATA.
		StartupConfig.Instance.menuItems[0].raceFilename = "missing.bin";
		Program.Command("native StartViewerHistorical 0");
		Run(10, () => StateController.Instance.postRaceState == "BREAK");
		Host.Step(2);
		Assert.Equal(new[] { "OK;StartViewerHistorical 0", "NOK;no data HIST" }, Replies(output).Skip(1));
	}

	[Fact]
	public void AudioPacketMakesAChannelButton()
	{
		StringWriter output = Start();
		Program.Command("native StartViewerHistorical 0");
		Run(20, () => StateController.Instance.hasBoats() && StateController.Instance.postRaceState == "NULL");
		Host.Step();
		YachtRace race = StateController.Instance.getActiveYachtRace();
		YachtController boat = race.Yachts[0].contr;
		// Feeds one audio packet straight to the race's packet processor, with no network
		// involved. It yields a channel 0 button for the boat's team and a channel 1 button with
		// no label and the commentary icon.
		race.texContr.GeneratePacketProcessor.ProcessPacket(race, new byte[] { 0xBA, 1, 2, (byte)boat.team, 0 }, true, false);
		UI_audioControlMaster audio = UI_MainMenuHandler.Instance.ourAudioControl;
		UI_audioControlButton[] buttons = audio.buttonsBase.GetComponentsInChildren<UI_audioControlButton>();
		Assert.Equal(new[] { boat.teamName, "" }, buttons.OrderBy(b => b.channel).Select(b => b.labelText.text));
		Assert.True(buttons.Single(b => b.channel == 1).commentaryIcon.gameObject.activeSelf);
		Assert.Equal(boat.colour, buttons.Single(b => b.channel == 0).colorTab.color);
		// Turning on the channel button and the master toggle, then stepping 20 frames, lets the
		// button panel fade fully in and reach its unshifted place.
		buttons.Single(b => b.channel == 0).GetComponent<Toggle>().isOn = true;
		audio.ourToggleButton.isOn = true;
		Host.Step(20);
		Assert.Equal(1f, audio.audioButtonCanvas.alpha);
		Assert.False(audio.ourToggleMove.bIsOffset);
		Program.Command("native ClearAudioStreams");
		Assert.Empty(audio.buttonsBase.GetComponentsInChildren<UI_audioControlButton>());
		string[] calls = output.ToString().Split('\n').Where(l => l.StartsWith("nativeProxy.sendAudioChannel")).Select(l => l.Trim()).ToArray();
		// Distinct collapses repeated sends, so each change appears once in first-seen order.
		// Substring(30) cuts off the call name.
		Assert.Equal(new[] { "0;audio;True", "0;audio;False", "1;audio;False" }, calls.Distinct().Select(c => c.Substring(30)));
	}

	[Fact]
	public void AnOnChannelButtonMovedToAnotherChannelTurnsTheOldOneOff()
	{
		StringWriter output = Start();
		UI_audioControlMaster audio = UI_MainMenuHandler.Instance.ourAudioControl;
		mediaChannel media = new mediaChannel { channel = 0 };
		media.attachedButton = audio.addButton(0, "Red Team", Color.red, false);
		media.attachedButton.GetComponent<Toggle>().isOn = true;
		// Moving an on button from channel 0 to channel 1 is expected to send off for the old
		// channel first, then on for the new one.
		audio.updateButton(media, 1, "Red Team", Color.red, false);
		string[] calls = output.ToString().Split('\n').Where(l => l.StartsWith("nativeProxy.sendAudioChannel")).Select(l => l.Trim().Substring(30)).ToArray();
		Assert.Equal(new[] { "0;audio;True", "0;audio;False", "1;audio;True" }, calls);
	}
}
