/*
 * Checks the data formats under the viewer: UTM conversion both ways, DLE framing of packets in
 * memory and on disk, the position fields offset by 2^31, XML path lookups, and the map from
 * processor codes to decoders. The assembly attribute makes every test in the assembly run one
 * after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The module initializer runs once, when the test assembly loads and before any test.
/// </summary>
static class TestRun
{
	// Each run keeps its settings (PlayerPrefs) in a folder of its own.
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Init() { UnityEngine.Host.SetDataFolder(Path.Combine(Path.GetTempPath(), "viewer-tests-" + Guid.NewGuid().ToString("N"))); }
}

public class FormatTests
{
	[Fact]
	public void UtmRoundTripGivesTheSamePlace()
	{
		// yzone comes back holding the latitude band letter as a char code. Longitude 174.76 falls
		// in zone floor((174.76 + 180) / 6) + 1 = 60, and latitude -36.85 falls in band H, which
		// runs from -40 to -32.
		int xzone = 0, yzone = 0;
		UTMConverter.latlon2utm(-36.85, 174.76, 1000.0, ref xzone, ref yzone, out double easting, out double northing);
		Assert.Equal(60, xzone);
		Assert.Equal('H', (char)yzone);
		Assert.True(northing > 5000000 && northing < 6000000);
		UTMConverter.utm2latlon(xzone, (char)yzone, easting, northing, out double lat, out double lon);
		Assert.Equal(-36.85, lat, 4);
		Assert.Equal(174.76, lon, 4);
	}

	[Fact]
	public void FramingDoublesDleAndEndsWithDleEtx()
	{
		// Expected bytes, traced: StartPacket gives one 0x10. AddByte(0x10) gives 0x10 0x10. The
		// ushort 0x1041 goes out high byte first with its 0x10 doubled: 0x10 0x10 0x41. A slice
		// from offset 1 with length 5 over a three-byte array adds nothing. EndPacket ends the
		// packet with 0x10 0x03.
		VEBinaryDataGenerator gen = new VEBinaryDataGenerator();
		List<byte> data = new List<byte>();
		gen.StartPacket(data);
		gen.AddByte(data, 0x10);
		gen.AddBytes(data, (ushort)0x1041);
		gen.AddBytes(data, new byte[] { 1, 2, 3 }, 1, 5);
		gen.EndPacket(data);
		Assert.Equal(new byte[] { 0x10, 0x10, 0x10, 0x10, 0x10, 0x41, 0x10, 0x03 }, data.ToArray());
	}

	[Fact]
	public void BinaryGeneratorWritesTheFramedPacketToItsFile()
	{
		// 0x80000010 goes out high byte first as 0x80 0 0 0x10, and only its 0x10 is doubled. The
		// file is read only after Close.
		string file = Path.GetTempFileName();
		BinaryGenerator bg = new BinaryGenerator(file);
		List<byte> data = new List<byte>();
		bg.StartPacket(data);
		bg.AddBytes(data, (uint)0x80000010);
		bg.EndPacket(data);
		bg.WritePacket(data);
		bg.Close();
		Assert.Equal(new byte[] { 0x10, 0x80, 0, 0, 0x10, 0x10, 0x10, 0x03 }, File.ReadAllBytes(file));
	}

	[Fact]
	public void PositionsAreOffsetByTwoPow31()
	{
		// 0x800003E8 is 2^31 + 1000 and 0x7FFFFC18 is 2^31 - 1000, which give +1 and -1.
		// BitPosition therefore takes off 2^31 and divides by 1000. U5BitPosition turns 515000000
		// above 2^31 into 51.5, a division by 1e7.
		Assert.Equal(1.0f, PacketProcessor.BitPosition(new byte[] { 0x80, 0, 0x03, 0xE8 }));
		Assert.Equal(-1.0f, PacketProcessor.BitPosition(new byte[] { 0x7F, 0xFF, 0xFC, 0x18 }));
		uint raw = 0x80000000u + 515000000u;
		Assert.Equal(51.5, PacketProcessor.U5BitPosition(new byte[] { (byte)(raw >> 24), (byte)(raw >> 16), (byte)(raw >> 8), (byte)raw }), 9);
	}

	[Fact]
	public void AnXmlPathDescendsThroughAChildNode()
	{
		// The path splits on '>'. A name picks a child, a number picks an entry of the list under
		// it, and '@' picks an attribute, so b>c>0>d>0>@v reaches the inner d's v.
		XMLNode root = new XMLNode(), child = new XMLParser().Parse("<c v=\"1\"><d v=\"2\"/></c>");
		root["b"] = child;
		Assert.Equal("2", root.GetValue("b>c>0>d>0>@v"));
		Assert.Same(child, root.GetNode("b"));
	}

	[Fact]
	public void ProcessorCodesMapToTheirDecoders()
	{
		// An unknown code maps to NONE, NORMAL gets no decoder, and STAR's decoder is a
		// MiroViaPacketProcessorV2 or derives from it.
		Assert.Equal(PacketProcessorType.ACUPV2, PacketProcessor.GetPacketProcessorType("MIROVIA2"));
		Assert.Equal(PacketProcessorType.NONE, PacketProcessor.GetPacketProcessorType("bogus"));
		Assert.IsType<PacketProcessorU5>(PacketProcessor.GetPacketProcessor(PacketProcessorType.PROCESSORU5));
		Assert.IsAssignableFrom<MiroViaPacketProcessorV2>(PacketProcessor.GetPacketProcessor(PacketProcessorType.STAR));
		Assert.Null(PacketProcessor.GetPacketProcessor(PacketProcessorType.NORMAL));
		Assert.Equal("MIROVIA2", PacketProcessor.GetPacketProcessorName(PacketProcessor.GetPacketProcessorType("MIROVIA2")));
	}
}
