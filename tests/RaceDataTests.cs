/*
 * Builds races in code, encodes packets as VEBinaryDataGenerator frames them, and feeds them to
 * the PacketProcessor chosen by a format code (MIROVIA, MIROVIA2, TORRONIX, PROCESSORU4,
 * PROCESSORU5). It then checks what lands in the boats, marks, wind, penalties, boundary and race
 * clock. Race makes a texture bank with two entries and inactive yacht and mark templates. NewRace
 * wraps that bank in a race whose TimeController is disabled, so At sets raceTime by hand and
 * steps the host one frame. Pkt frames one packet and cuts it out again, while the small encoders
 * turn metres, seconds and degrees into fixed-point fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceDataTests
{
	const uint Start = 1700000000; // 2023-11-14 22:13:20 UTC: the race clock starts at 80000 s

	/// <summary>
	/// Keeps the last sail byte passed to Sail, so a test can read what the boat sent to its sails.
	/// </summary>
	class SailProbe : reciever_Sail
	{
		public byte state;
		public override void Sail(byte sails) { state = sails; }
	}

	// The texture bank set up in code, and the race object as the program makes it.
	static YachtRace Race(string code)
	{
		// The bank carries the textureBankTag name and the processor type picked by the code; its
		// two entries have bow numbers 5 and 7.
		TextureController tc = new GameObject(StateController.textureBankTag).AddComponent<TextureController>();
		tc.packetProcessorType = PacketProcessor.GetPacketProcessorType(code);
		tc.yachtEntries = new[] { Entry(5, "Team A"), Entry(7, "Team B") };
		tc.prefab = Template("Yacht", typeof(YachtController));
		tc.buoyPrefab = Template("Mark", typeof(BuoyController));
		// The GPS tests' Utm helper subtracts the offsets this call sets, which is why their
		// expected positions are relative to the bank.
		tc.calculateOffsets(50f, -1f, 0);
		return NewRace(tc);
	}

	static YachtRace NewRace(TextureController tc)
	{
		GameObject go = new GameObject("Race", typeof(YachtRace), typeof(TimeController), typeof(Active));
		go.GetComponent<TimeController>().enabled = false; // the tests set the race clock
		YachtRace race = go.GetComponent<YachtRace>();
		race.ID = 1;
		race.texContr = tc;
		return race;
	}

	static GameObject Template(string name, params Type[] types)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		foreach (Type t in types)
			go.AddComponent(t);
		return go;
	}

	static GameObject Child(GameObject parent, params Type[] types)
	{
		// The components are added while the object is inactive, then it is parented and
		// activated; under an inactive template the child still stays inactive in the hierarchy.
		GameObject go = Template("Child", types);
		go.transform.parent = parent.transform;
		go.SetActive(true);
		return go;
	}

	static yachtEntry Entry(int bow, string name)
	{
		return new yachtEntry { bowNumber = bow, teamName = name, teamLabel = name, legendHover = name };
	}

	// A packet as the project's generator frames it, cut out again. byte, ushort and uint are
	// written as such, int as 24 bits.
	static byte[] Pkt(params object[] parts)
	{
		VEBinaryDataGenerator g = new VEBinaryDataGenerator();
		List<byte> d = new List<byte>();
		g.StartPacket(d);
		foreach (object o in parts)
		{
			if (o is byte b) g.AddByte(d, b);
			else if (o is ushort s) g.AddBytes(d, s);
			else if (o is uint u) g.AddBytes(d, u);
			else
			{
				// BitConverter uses the host byte order; on a little-endian machine the reverse
				// puts the most significant byte first, and starting at index 1 skips that top
				// byte, so 800050 goes out as 0C 35 32.
				byte[] be = BitConverter.GetBytes((int)o);
				Array.Reverse(be);
				g.AddBytes(d, be, 1, 3);
			}
		}
		g.EndPacket(d);
		// Single throws unless the generator's output holds exactly one frame.
		return Frames(d.ToArray()).Single();
	}

	static List<byte[]> Frames(byte[] data)
	{
		// Splits a byte stream on 0x10 markers: a 0x10 outside a frame opens one, 0x10 0x10 inside
		// a frame is one literal 0x10, and 0x10 followed by any other byte closes the frame and
		// drops that byte. Bytes outside frames are ignored, and a frame still open at the end is
		// discarded. For 10 01 10 10 02 10 03 the result is the single frame 01 10 02.
		List<byte[]> frames = new List<byte[]>();
		List<byte> cur = null;
		for (int i = 0; i < data.Length; i++)
		{
			if (cur == null)
			{
				if (data[i] == 0x10) cur = new List<byte>();
			}
			else if (data[i] != 0x10) cur.Add(data[i]);
			else if (data[++i] == 0x10) cur.Add(0x10);
			else { frames.Add(cur.ToArray()); cur = null; }
		}
		return frames;
	}

	/// <summary>
	/// Fixed point offset by 2^31: Pos(-100) = 2147483648 − 100000 = 2147383648 at the default
	/// thousandths, and the GPS packets pass 1e6 or 1e7 for degrees.
	/// </summary>
	static uint Pos(double m, double scale = 1000) { return (uint)(2147483648L + (long)Math.Round(m * scale)); }
	static ushort U(double v) { return (ushort)Math.Round(v); }
	/// <summary>
	/// Hundredths of a second, so T(80000.5) = 8000050.
	/// </summary>
	static uint T(double t) { return (uint)Math.Round(t * 100); }

	/// <summary>
	/// A course packet with the leg count, course angle 270 and status 1, stamped with Start.
	/// </summary>
	static byte[] V2Course(int legs) { return Pkt((byte)0xB1, (byte)1, (ushort)1, Start, (byte)legs, (ushort)270, (byte)1); }
	static byte[] V2Boat(int key, double t, double x, double y, double heading, double heel, byte sails = 2, byte status = 0, double speed = 5)
	{
		// Heading is in hundredths of a degree and heel is offset by 180, so heel 5 becomes 18500
		// and speed 5 becomes 500; the final 0 is an int and so goes out as 24 bits.
		return Pkt((byte)0xB3, (byte)2, (ushort)1, (ushort)key, T(t), Pos(x), Pos(y), (ushort)32768, U(heading * 100), U((heel + 180) * 100), (ushort)18000, sails, status, U(speed * 100), 0);
	}
	static byte[] V2Round(int key, int mark, double t) { return Pkt((byte)0xB4, (byte)1, (ushort)1, (ushort)key, (byte)mark, T(t)); }
	static byte[] V2Mark(int id, int state, double t, double x, double y) { return Pkt((byte)0xB5, (byte)1, (ushort)1, (ushort)id, (ushort)state, (byte)1, T(t), Pos(x), Pos(y), (ushort)0, (byte)1, (byte)3); }
	static byte[] V2Wind(int t, double dir) { return Pkt((byte)0xB2, (byte)1, (ushort)1, t, (ushort)7500, U(dir * 100), (ushort)4000, (ushort)14000); }
	/// <summary>
	/// The penalty time is in tenths of a second as a 24-bit int, so 80010.5 becomes 800105; 12500
	/// and 4550 read back as distance 12.5 and angle 45.5.
	/// </summary>
	static byte[] V2Penalty(int key, double t) { return Pkt((byte)0xB6, (byte)1, (ushort)1, (ushort)key, (int)Math.Round(t * 10), (byte)1, (byte)2, 12500, (ushort)4550); }
	// Torronix, U4 and U5 boats: lat/lon at the given scale, then slots 6 to 9 as raw hundredths
	static byte[] GpsBoat(int ver, int key, double t, double lat, double lon, double scale, double s6, double speed, double heading, double s9, params object[] tail)
	{
		// Slot 6 is in thousandths around 32768, speed is plain hundredths, and heading and slot 9
		// are offset by 180, so heading 30 becomes 21000; the tail objects follow the bytes 2 and
		// 0.
		return Pkt(new object[] { (byte)0xB3, (byte)ver, (ushort)1, (ushort)key, T(t), Pos(lat, scale), Pos(lon, scale), U(s6 * 1000 + 32768), U(speed * 100), U((heading + 180) * 100), U((s9 + 180) * 100), (byte)2, (byte)0 }.Concat(tail).ToArray());
	}

	static void Feed(YachtRace race, params byte[][] packets)
	{
		// Passes every packet in order to the processor for the bank's type; order matters, since
		// roundings and penalties for a boat with no boat packet yet are dropped, as
		// RaceFeedsItsClock shows.
		PacketProcessor pp = PacketProcessor.GetPacketProcessor(race.texContr.packetProcessorType);
		foreach (byte[] p in packets)
			pp.ProcessPacket(race, p, true, false);
	}

	static void At(YachtRace race, float t)
	{
		race.RaceTimeLink.raceTime = t;
		// The host step runs one frame so boats and marks take up the newly set time.
		Host.Step();
	}

	/// <summary>
	/// First throws if no boat has that ID.
	/// </summary>
	static YachtController Boat(YachtRace race, int key) { return race.Yachts.First(y => y.contr.ID == key).contr; }

	static Vector3 Utm(double lat, double lon, TextureController tc)
	{
		int zone = 0, band = 0;
		UTMConverter.latlon2utm(lat, lon, 361, ref zone, ref band, out double e, out double n);
		// Shifts the UTM result by the bank's offsets to match the race's local coordinates.
		return new Vector3((float)(e - tc.offsetX), 0f, (float)(n - tc.offsetY));
	}

	static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		// Compares by distance, so one tolerance covers all three axes.
		Assert.True((expected - actual).magnitude < tolerance, "expected " + expected.x + "," + expected.y + "," + expected.z + " got " + actual.x + "," + actual.y + "," + actual.z);
	}

	static void Angle(float expected, float actual)
	{
		// Wraps the difference into −180 to 180 first, so expected 359 and actual 1 come out 2
		// apart: Repeat(−178, 360) − 180 = 2.
		Assert.Equal(0f, Mathf.Repeat(actual - expected + 180f, 360f) - 180f, 2);
	}

	[Fact]
	public void V2BoatStandsBetweenItsSamples()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		// Samples at −10, 0 and +10 s from the start; at 80005 the boat is midway between the last
		// two, (0,0) and (100,50), giving (50,25), and speeds 5 and 6 average 5.5 knots.
		Feed(race, V2Course(3), V2Boat(0x41, 79990, -100, -50, 330, 5, speed: 4), V2Boat(0x41, 80000, 0, 0, 350, 5), V2Boat(0x41, 80010, 100, 50, 10, 5, speed: 6));
		At(race, 80005f);
		YachtController yc = Boat(race, 0x41);
		Assert.Equal("Team A", yc.teamName);
		Assert.Same(race.transform, yc.transform.parent);
		Near(new Vector3(50f, 0f, 25f), yc.transform.position);
		Angle(0f, yc.transform.eulerAngles.y); // 350 to 10 the short way
		Angle(5f, yc.transform.eulerAngles.z);
		Assert.Equal(5.5f, yc.GetBoatSpeed(SpeedUnit.KNOTS), 3);
	}

	[Fact]
	public void V1BoatsMarksAndAdvantageLineLand()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA");
		// The V1 boat packets carry headings 7000, 9000 and 11000 in hundredths, so 80005 reads
		// 100, and the 9500 heel slot reads 5 after the V1 offset. The 24-bit 800050 on the last
		// packet is 80005 in tenths.
		Feed(race,
			Pkt((byte)3, (ushort)1, (ushort)9, T(79990), Pos(-100), Pos(-50), (ushort)37768, U(7000), U(9500), U(9000), (byte)2, (byte)0),
			Pkt((byte)3, (ushort)1, (ushort)9, T(80000), Pos(0), Pos(0), (ushort)37768, U(9000), U(9500), U(9000), (byte)2, (byte)0),
			Pkt((byte)3, (ushort)1, (ushort)9, T(80010), Pos(100), Pos(50), (ushort)37768, U(11000), U(9500), U(9000), (byte)2, (byte)0),
			Pkt((byte)5, (ushort)1, (ushort)4, (ushort)0, (byte)1, T(80000), Pos(10), Pos(20)),
			Pkt((byte)6, (ushort)1, (byte)2, 80003),
			Pkt((byte)7, (ushort)1, (ushort)9, 800050, (byte)1, (byte)3));
		At(race, 80005f);
		YachtController yc = Boat(race, 9);
		Near(new Vector3(50f, 0f, 25f), yc.transform.position);
		Angle(100f, yc.transform.eulerAngles.y);
		Angle(5f, yc.transform.eulerAngles.z); // heel offset by 90 in V1
		Assert.Equal(9.719f, yc.GetBoatSpeed(SpeedUnit.KNOTS), 3); // the speed slot's 5 m/s, not the height
		BuoyController mark = race.Buoys.Single().contr;
		// The single mark packet gives theta −1 and position (10, 20).
		Assert.Equal(-1f, mark.Positions[0].theta);
		Near(new Vector3(10f, 0f, 20f), mark.transform.position);
		// advLineStates is private, so reflection reads it; its first entry holds state 2 from the
		// 0x06 packet.
		Assert.Equal(2, ((AdvLineState)((ArrayList)typeof(YachtRace).GetField("advLineStates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(race))[0]).state);
		Assert.Equal(80005f, yc.penalties.PenList.Single().timePen);
		// a wind point: speed and direction after the longitude
		typeof(PacketProcessor).GetMethod("ProcessWindPointPacket", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(PacketProcessor.GetPacketProcessor(race.texContr.packetProcessorType),
			new object[] { race, Pkt((byte)0xBE, (byte)1, (byte)3, (byte)1, T(80000), Pos(50.0, 1e7), Pos(-1.0, 1e7), U(1250), U(18000)), true });
		WindPoint wp = race.WindMgr.Points.Single();
		Assert.Equal(new[] { 12.5f, 180f }, new[] { wp.speed, wp.theta });
	}

	[Fact]
	public void TorronixBoatReadsDegreesAndItsOwnSlots()
	{
		Host.Reset();
		YachtRace race = Race("TORRONIX");
		// height, speed, heading, heel
		Feed(race, GpsBoat(1, 0x41, 79990, 49.999, -1.0, 1e6, 0, 3, 10, 3), GpsBoat(1, 0x41, 80000, 50.0, -1.0, 1e6, 0, 5, 30, 3), GpsBoat(1, 0x41, 80010, 50.001, -1.0, 1e6, 0, 7, 50, 3));
		At(race, 80005f);
		YachtController yc = Boat(race, 0x41);
		// The expected position is the midpoint of the UTM points of the 80000 and 80010 samples,
		// with half a metre of tolerance.
		Near((Utm(50.0, -1.0, race.texContr) + Utm(50.001, -1.0, race.texContr)) / 2, yc.transform.position, 0.5f); // degrees in floats
		Angle(40f, yc.transform.eulerAngles.y);
		Angle(3f, yc.transform.eulerAngles.z);
		Assert.Equal(6f, yc.getBoatSpd(), 3);
		Assert.Equal("Team A", yc.teamName);
	}

	[Fact]
	public void U4BoatFindsItsTeamByBowNumberAndFlies()
	{
		Host.Reset();
		YachtRace race = Race("PROCESSORU4");
		// heel, speed, heading, pitch, then fc and fly percentage
		// the millionths of a degree that a float loses (0.2 m)
		Feed(race, GpsBoat(2, 0x01C1, 79990, 50.000002, -1.001, 1e6, 4, 5, 90, 2, (ushort)100, 500), GpsBoat(2, 0x01C1, 80000, 50.000002, -1.0, 1e6, 4, 5, 90, 2, (ushort)100, 500),
			GpsBoat(2, 0x01C1, 80010, 50.000002, -0.999, 1e6, 4, 5, 90, 2, (ushort)100, 500));
		// The 80005 point is midway in longitude at −0.9995; heel 4 comes from slot 6, pitch 2
		// from slot 9 appears as rotation about x, and the trailing fly fields make getFlying
		// true.
		At(race, 80005f);
		YachtController yc = Boat(race, 0x01C1);
		Assert.Equal("Team B", yc.teamName);
		Near((Utm(50.000002, -1.0, race.texContr) + Utm(50.000002, -0.999, race.texContr)) / 2, yc.transform.position, 0.05f);
		Angle(90f, yc.transform.eulerAngles.y);
		Angle(4f, yc.transform.eulerAngles.z);
		Angle(2f, yc.transform.eulerAngles.x);
		Assert.True(yc.posCurves.getFlying(80005f));
	}

	[Fact]
	public void EntryListFillsTheBankBeforeAnyLeaderboard()
	{
		Host.Reset();
		string dir = Directory.CreateTempSubdirectory().FullName;
		File.WriteAllText(Path.Combine(dir, "entries.txt"), "Red Team;RED;gb;Red\n");
		Host.SetResourcesFolder(dir);
		GameObject bank = new GameObject(StateController.textureBankTag);
		// The bank is inactive while its fields are set, so the component starts only on
		// SetActive(true), with both the entry and the list already in place.
		bank.SetActive(false);
		TextureController tc = bank.AddComponent<TextureController>();
		// One empty entry for the list to fill.
		tc.yachtEntries = new[] { new yachtEntry() };
		// Resources.Load reads from the temporary folder the host was pointed at just above.
		tc.yachtEntryList = (TextAsset)Resources.Load("entries", typeof(TextAsset));
		bank.SetActive(true);
		Host.SetResourcesFolder(null);
		Directory.Delete(dir, true);
		// The file's fields, in order name, label, country and hover, land as team name, label,
		// legend hover and flag_ followed by the country code.
		Assert.Equal(new[] { "Red Team", "RED", "Red", "flag_gb" }, new[] { tc.yachtEntries[0].teamName, tc.yachtEntries[0].teamLabel, tc.yachtEntries[0].legendHover, tc.yachtEntries[0].flag });
	}

	[Fact]
	public void U5ReadsTenMillionthsRanksBoatsAndDropsEmptySamples()
	{
		Host.Reset();
		YachtRace race = Race("PROCESSORU5");
		object[] v2 = { (ushort)0, 0, (ushort)10000 };
		// 0x0141 gets four samples, the last at latitude and longitude 0; that sample is kept but
		// marked as no data, so maxTime stays at 80010.
		Feed(race, GpsBoat(2, 0x0141, 79990, 49.999, -1.0, 1e7, 0, 5, 0, 0, v2), GpsBoat(2, 0x0141, 80000, 50.0, -1.0, 1e7, 0, 5, 0, 0, v2), GpsBoat(2, 0x0141, 80010, 50.001, -1.0, 1e7, 0, 5, 0, 0, v2),
			GpsBoat(2, 0x0141, 80020, 0, 0, 1e7, 0, 5, 0, 0, v2),
			GpsBoat(2, 0x01C1, 80000, 50.0, -1.001, 1e7, 0, 5, 0, 0, v2), GpsBoat(2, 0x01C1, 80010, 50.001, -1.001, 1e7, 0, 5, 0, 0, v2),
			Pkt((byte)0xE0, (byte)1, (ushort)1, T(80000), (byte)2,
				(ushort)5, (byte)2, (byte)2, (byte)1, 1000, (ushort)50, (ushort)10,
				(ushort)7, (byte)1, (byte)1, (byte)1, 1050, (ushort)0, (ushort)0));
		At(race, 80005f);
		YachtController a = Boat(race, 0x0141);
		Near((Utm(50.0, -1.0, race.texContr) + Utm(50.001, -1.0, race.texContr)) / 2, a.transform.position, 0.05f);
		Assert.False(a.Positions[3].dataPnt);
		Assert.Equal(80010f, race.RaceTimeLink.maxTime);
		Assert.Equal(new[] { 0x01C1, 0x0141 }, race.SortRankingDataOrder().Select(y => y.contr.ID));
	}

	[Fact]
	public void EveryV2PacketKindLandsInTheRace()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		Feed(race, V2Course(3), V2Boat(0x0141, 80000, 0, 0, 0, 0), V2Round(0x0141, 0, 80000.5), V2Mark(1, 0x20, 80000, 100, 0), V2Mark(101, 0x20, 80000, 100, 20),
			V2Wind(80000, 225.5), V2Penalty(0x0141, 80010.5),
			Pkt((byte)0xB9, (byte)1, (ushort)1, T(80000), (byte)2, Pos(-1.5), Pos(2.25), Pos(3), Pos(4)),
			Pkt((byte)0xBA, (byte)1, (byte)2, (byte)5, (byte)0),
			Pkt((byte)0xBE, (byte)1, (ushort)1, (byte)3, (byte)1, T(80000), Pos(50.0, 1e7), Pos(-1.0, 1e7), U(18000), U(1250)));
		Assert.Equal(3, race.numLegs());
		Assert.Equal(270f, race.courseAngle);
		Assert.Equal(1, race.raceStatus);
		Assert.Equal(80000.5f, Boat(race, 0x0141).getMarkTime(0));
		// Marks 1 and 101 become each other's SisterBuoy.
		Assert.Same(race.Buoys[0].contr.gameObject, race.Buoys[1].contr.SisterBuoy);
		Assert.Same(race.Buoys[1].contr.gameObject, race.Buoys[0].contr.SisterBuoy);
		WindData w = race.WindMgr.Winds.Single();
		// The wind fields are in hundredths: 7500 becomes 7.5, 22550 becomes 225.5, 4000 becomes
		// 40 and 14000 becomes 140.
		Assert.Equal(new[] { 80000f, 7.5f, 225.5f, 40f, 140f }, new[] { w.chron, w.speed, w.theta, w.uwLLAngle, w.dwLLAngle });
		Penalty pen = Boat(race, 0x0141).penalties.PenList.Single();
		Assert.Equal(new[] { 80010.5f, 2f, 1f, 12.5f, 45.5f }, new[] { pen.timePen, pen.type, pen.number, pen.distance, pen.angle });
		// The boundary packet's two points, in thousandths, come back as (x, 0, z).
		Assert.Equal(new[] { new Vector3(-1.5f, 0f, 2.25f), new Vector3(3f, 0f, 4f) }, race.Boundary.history.Single().Points);
		Assert.Equal(5, race.AudioChannels[0]);
		// Unlike the V1 wind point, direction 18000 comes before speed 1250 here, yet speed reads
		// 12.5; the point sits at the latitude and longitude passed to calculateOffsets and lands
		// within 0.01 of the origin.
		WindPoint wp = race.WindMgr.Points.Single();
		Assert.Equal(3, wp.station);
		Assert.Equal(12.5f, wp.speed);
		Assert.True(Mathf.Abs(wp.positionX) < 0.01f && Mathf.Abs(wp.positionY) < 0.01f);
	}

	[Fact]
	public void BoatsAndMarksMoveOnTheRaceClock()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		// The boat runs along x at 2 m/s from −200 to 200, rounding the start at 80000 and mark 1
		// at 80050; mark 2 moves from (300,0) at 80000 to (300,40) at 80070.
		Feed(race, V2Course(2), V2Boat(0x0141, 79900, -200, 0, 90, 0), V2Boat(0x0141, 80000, 0, 0, 90, 0), V2Boat(0x0141, 80100, 200, 0, 90, 0, status: 2),
			V2Round(0x0141, 0, 80000), V2Round(0x0141, 1, 80050), V2Mark(1, 0, 80000, 100, 0),
			V2Mark(2, 0x61, 80000, 300, 0), V2Mark(2, 0x61, 80070, 300, 40), V2Penalty(0x0141, 80030), V2Penalty(0x0141, 80090));
		At(race, 80040f);
		YachtController yc = Boat(race, 0x0141);
		float travelled = yc.distTravelled;
		// At 80080 the boat is at x 160 on leg 2, and mark 2, past its last sample, sits at
		// (300,40), so the distance to it is the length of (140,40). Mark 1 at (100,0) lies 60
		// behind, only the penalty at 80030 has passed, and the boat covered 80 m since 80040.
		At(race, 80080f);
		BuoyController mark = race.Buoys.First(b => b.contr.ID == 2).contr;
		Near(new Vector3(300f, 0f, 40f), mark.transform.position);
		Assert.Equal(0x61, mark.displayState);
		Assert.Equal(3f, mark.haloRadius);
		Assert.Equal(2, yc.getCurrentLeg());
		Assert.Equal(new Vector2(140f, 40f).magnitude, yc.currentLegDistToMark, 2);
		Assert.Equal(60f, yc.currentLegDistToPrevMark, 2);
		Assert.Equal(1, yc.PenaltyCount);
		Assert.Equal(2, yc.boatStatus);
		Assert.Equal(80f, yc.distTravelled - travelled, 1);
	}

	[Fact]
	public void BoatFeedsItsSailsWakesAndTrails()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		GameObject prefab = race.texContr.prefab;
		// Children added under the template are cloned into each boat; the inactive trail child
		// must still be linked to its boat's controller.
		Child(prefab, typeof(SailProbe));
		Child(prefab, typeof(MeshFilter), typeof(MeshRenderer), typeof(Wake));
		WakePhysical physical = Child(prefab, typeof(MeshFilter), typeof(MeshRenderer), typeof(WakePhysical)).GetComponent<WakePhysical>();
		physical.WakeShape = physical.WakeHeight = physical.WakeWidth = physical.WakeAlpha = physical.speedAlpha = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		Child(prefab, typeof(TrailMesh)).SetActive(false);
		// Sails are 2 through 80000 and 3 at 80010; the boat reports 2 at 80001 and 3 by 80008.
		Feed(race, V2Boat(0x0141, 79990, -100, -50, 0, 0, sails: 2), V2Boat(0x0141, 80000, 0, 0, 0, 0, sails: 2), V2Boat(0x0141, 80010, 100, 50, 0, 0, sails: 3));
		YachtController yc = Boat(race, 0x0141);
		Assert.Same(yc, yc.GetComponentsInChildren<TrailMesh>(true).Single().ourYachtController);
		At(race, 80001f);
		Assert.Equal(2, yc.GetComponentInChildren<SailProbe>().state);
		At(race, 80008f);
		Assert.Equal(3, yc.GetComponentInChildren<SailProbe>().state);
		Wake wake = yc.GetComponentInChildren<Wake>();
		Assert.True(wake.rend.enabled);
		// At 80008 the boat is at (80,40); the wake's first central vertex sits there, and the
		// fifth, at (70,35), lies back along the track.
		Near(new Vector3(80f, 0f, 40f), wake.transform.TransformPoint(wake.centralVerts[0]));
		Near(new Vector3(70f, 0f, 35f), wake.transform.TransformPoint(wake.centralVerts[4]));
		WakePhysical started = yc.GetComponentInChildren<WakePhysical>();
		// Once started, the physical wake holds exactly wakeLength central vertices.
		Assert.Equal(started.wakeLength, started.centralVerts.Length);
		Near(new Vector3(80f, 0f, 40f), started.transform.TransformPoint(started.centralVerts[0]));
	}

	[Fact]
	public void RaceAnswersItsQueries()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		// Wind is from 90. 0x01C1 runs 10 m north of 0x0141 at 1 m/s and rounds only the start, at
		// 80002, while 0x0141 runs at 2 m/s and rounds the start at 80000 and mark 1 at 80050.
		// Marks 1 and 101 stand at (100,0) and (100,20).
		Feed(race, V2Course(2), V2Wind(80000, 90),
			V2Boat(0x01C1, 79900, -100, 10, 90, 0), V2Boat(0x01C1, 80000, 0, 10, 90, 0), V2Boat(0x01C1, 80100, 100, 10, 90, 0), V2Round(0x01C1, 0, 80002),
			V2Boat(0x0141, 79900, -200, 0, 90, 0), V2Boat(0x0141, 80000, 0, 0, 90, 0), V2Boat(0x0141, 80100, 200, 0, 90, 0), V2Round(0x0141, 0, 80000), V2Round(0x0141, 1, 80050),
			V2Mark(1, 0x20, 80000, 100, 0), V2Mark(101, 0x20, 80000, 100, 20));
		race.registerFreeLabel(race.gameObject, null, null);
		At(race, 80060f);
		Assert.True(race.hasBoats());
		Assert.Equal(2, race.numLegs());
		Assert.Equal(2, race.currentLeg);
		Assert.False(race.allBoatsSameLeg());
		Assert.Equal(new[] { 0x0141, 0x01C1 }, race.Yachts.Select(y => y.contr.ID));
		Assert.Equal(new[] { 0x0141, 0x01C1 }, race.sortMarkRoundingOrder().Select(y => y.contr.ID));
		// At 80060, 0x01C1 is at (60,10), and 40 is its distance to (100,10), midway between marks
		// 1 and 101.
		Assert.Equal(40f, Boat(race, 0x01C1).currentLegDistToMark, 2);
		// The speed ranking puts the 2 m/s boat first.
		Assert.Equal(new[] { 0x0141, 0x01C1 }, race.SortSpeedTrialOrder().Select(y => y.contr.ID));
		// With wind from 90, heading 90 is 180 off the wind and heading 0 is 90 off it.
		Assert.Equal(180f, race.getAngleToWind(90f), 3);
		Assert.Equal(90f, race.getAngleToWind(0f), 3);
		// 60 s since the 80000 start.
		Assert.Equal("0:01:00", race.ElapsedTimeStr);
		Assert.Equal("Race 1", race.InfoTitles[1]);
		Assert.Same(race.gameObject, race.FreeLabels.Single().target);
	}

	[Fact]
	public void RaceFeedsItsClock()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		Feed(race, V2Course(3), V2Boat(0x0141, 79990, 0, 0, 0, 0), V2Boat(0x0141, 80010, 0, 0, 0, 0),
			V2Round(0x0141, 0, 80001), V2Round(0x01C1, 0, 80000.5), V2Penalty(0x01C1, 80005), V2Round(0x0141, 3, 80100));
		TimeController clock = race.RaceTimeLink;
		Assert.Single(race.Yachts); // no boat packet came for 0x01C1: its rounding and penalty are dropped
		// Start gives the 80000 start and its calendar time, and min and max come from the first
		// and last boat samples.
		Assert.Equal(80000f, clock.raceStartTime);
		Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), clock.raceStartDateAndTime);
		Assert.Equal(79990f, clock.minTime);
		Assert.Equal(80010f, clock.maxTime);
		Assert.Equal(80001f, clock.getTimeAtMark(0));
		// a race's roundings use its own leg count, whichever race is active
		Assert.Equal(80100f, clock.getFinishTime());
	}

	[Fact]
	public void ToTimeGoesNoFurtherThanTheData()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		Feed(race, V2Course(3), V2Boat(0x0141, 80000, 0, 0, 0, 0), V2Boat(0x0141, 80100, 0, 0, 0, 0));
		// toTime counts from the start, so 30 gives 80030; 200 would be 80200, past maxTime 80100,
		// so the clock stays where it was.
		race.RaceTimeLink.toTime(30f);
		Assert.Equal(80030f, race.RaceTimeLink.raceTime);
		race.RaceTimeLink.toTime(200f);
		Assert.Equal(80030f, race.RaceTimeLink.raceTime);
	}

	[Fact]
	public void BoatAtItsLastSampleKeepsItsHeading()
	{
		Host.Reset();
		YachtRace race = Race("MIROVIA2");
		Feed(race, V2Course(3), V2Boat(0x0141, 80000, 0, 0, 40, 0), V2Boat(0x0141, 80010, 10, 0, 60, 0));
		// At the last sample the heading is that sample's 60.
		At(race, 80010f);
		Angle(60f, Boat(race, 0x0141).transform.eulerAngles.y);
	}

	[Theory]
	[InlineData("MIROVIA")]
	[InlineData("MIROVIA2")]
	public void WrittenRaceReadsBackTheSame(string code)
	{
		Host.Reset();
		YachtRace a = Race(code);
		// Fills race a through the Add methods, writes it with WriteBinary to a temporary file,
		// frames the file and feeds it to a fresh race b that shares the bank, then compares field
		// by field.
		a.UpdateRaceInformation(Start, 270f, 3, 1);
		// millimetres that a float near 2^31 loses, and a V2 penalty's distance and angle
		a.AddBoatData(179, 0x0141, 80000f, 12.345f, -1.234f, 0f, 45.5f, 5.25f, 0f, 2, 0, true, false, 5.25f, 12.345f, 0f);
		a.AddBoatData(179, 0x0141, 80001.5f, 13.001f, -0.999f, 0f, 46f, 5.5f, 0f, 3, 0, true, false, 5.5f, 0f, 0f);
		a.AddMarkRoundTime(0x0141, 0, 80000.5f);
		a.AddBuoyData(1, 0x21, 2, 100.125f, -50.501f, 80000f, 90f, 1, 3);
		a.AddWindData(7.5f, 225.5f, 80000, 40f, 140f);
		a.AddPenaltyData(0x0141, 80010.5f, 1, 2, 12.5f, 45.5f);
		a.UpdateCourseBoundary(80000f, new[] { new Vector3(12.345f, 0f, -1.234f), new Vector3(-7.001f, 0f, 3.003f) });
		string file = Path.GetTempFileName();
		PacketProcessor.GetPacketProcessor(a.texContr.packetProcessorType).WriteBinary(a, file);
		YachtRace b = NewRace(a.texContr);
		Feed(b, Frames(File.ReadAllBytes(file)).ToArray());
		File.Delete(file);

		bool v2 = code == "MIROVIA2";
		Assert.Equal(new[] { a.numLegs(), (int)a.courseAngle, a.raceStatus }, new[] { b.numLegs(), (int)b.courseAngle, b.raceStatus });
		Assert.Equal(a.RaceTimeLink.raceStartTime, b.RaceTimeLink.raceStartTime);
		YachtController ya = Boat(a, 0x0141), yb = Boat(b, 0x0141);
		// V1 files keep no speed or distToLeader, so for MIROVIA those compare against 0, and V1
		// penalties likewise lose their distance and angle.
		Assert.Equal(ya.Positions.Select(p => new object[] { p.chron, p.positionX, p.positionY, p.theta, p.heelAng, p.sails, v2 ? p.speed : 0f, v2 ? p.distToLeader : 0f }),
			yb.Positions.Select(p => new object[] { p.chron, p.positionX, p.positionY, p.theta, p.heelAng, p.sails, p.speed, p.distToLeader }));
		Assert.Equal(ya.getMarkTimes(), yb.getMarkTimes());
		BuoyController ma = a.Buoys.Single().contr, mb = b.Buoys.Single().contr;
		Assert.Equal(new object[] { ma.model, ma.firstLegVisible, ma.lastLegVisible, ma.Positions[0].positionX, ma.Positions[0].positionY, ma.Positions[0].theta, ma.Positions[0].state },
			new object[] { mb.model, mb.firstLegVisible, mb.lastLegVisible, mb.Positions[0].positionX, mb.Positions[0].positionY, mb.Positions[0].theta, mb.Positions[0].state });
		WindData wa = a.WindMgr.Winds[0], wb = b.WindMgr.Winds.Single();
		Assert.Equal(new[] { wa.chron, wa.speed, wa.theta, wa.uwLLAngle, wa.dwLLAngle }, new[] { wb.chron, wb.speed, wb.theta, wb.uwLLAngle, wb.dwLLAngle });
		Penalty pa = ya.penalties.PenList[0], pb = yb.penalties.PenList.Single();
		Assert.Equal(new[] { pa.timePen, pa.type, pa.number, v2 ? pa.distance : 0f, v2 ? pa.angle : 0f }, new[] { pb.timePen, pb.type, pb.number, pb.distance, pb.angle });
		Assert.Equal(a.Boundary.history[0].Points, b.Boundary.history.Single().Points);
	}
}
