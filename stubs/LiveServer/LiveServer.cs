// Stand-in for the live data server, the race feed's server (not part of this project, not rebuilt here).
// Not the original code. It listens on 127.0.0.1:PORT and sends each client the packets of replay files,
// framed as the files hold them, in race-time order, paced at SPEED times real time, with a heartbeat
// packet each second between them; --audio B,B,.. adds an audio packet (the boat of each channel,
// 0 for commentary) after each heartbeat.
// usage: dotnet run --project stubs/LiveServer -- PORT SPEED FILE [FILE...] [--audio B,B,..]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public static class LiveServer
{
	// packet ID -> offset, size and divisor of its time: wind, boat, rounding, penalty (first and later protocols)
	static readonly Dictionary<byte, (int at, int size, float div)> times = new Dictionary<byte, (int, int, float)>
	{
		{ 2, (3, 3, 1) }, { 3, (5, 4, 100) }, { 4, (6, 4, 100) }, { 7, (5, 3, 10) },
		{ 0xB2, (4, 3, 1) }, { 0xB3, (6, 4, 100) }, { 0xB4, (7, 4, 100) }, { 0xB6, (6, 3, 10) }
	};

	public static void Main(string[] args)
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
		listener.Start();
		Console.WriteLine("Live server on 127.0.0.1:" + args[0]);
		Serve(listener, float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture), args.Skip(2).ToArray());
	}

	// Serves each client on its own thread until the listener stops.
	public static void Serve(TcpListener listener, float speed, string[] args)
	{
		int a = Array.IndexOf(args, "--audio");
		byte[] audio = a < 0 ? null : args[a + 1].Split(',').Select(byte.Parse).ToArray();
		List<(float t, byte[] frame)> packets = args.Where((f, i) => a < 0 || i < a || i > a + 1).SelectMany(f => Frames(File.ReadAllBytes(f))).OrderBy(p => p.t).ToList();
		byte beatId = packets.Count > 0 && packets[0].frame[1] >= 0xB0 ? (byte)0xB0 : (byte)0;
		try
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => Send(client, packets, speed, beatId, audio)) { IsBackground = true }.Start();
			}
		}
		catch (SocketException) { }
		catch (ObjectDisposedException) { }
	}

	static void Send(TcpClient client, List<(float t, byte[] frame)> packets, float speed, byte beatId, byte[] audio)
	{
		Console.WriteLine("Client connected");
		DateTime start = DateTime.Now, beat = start;
		float t0 = packets.Select(p => p.t).FirstOrDefault(t => t >= 0);
		try
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				foreach ((float t, byte[] frame) in packets)
				{
					DateTime due = start.AddSeconds(Math.Max(0, t - t0) / speed);
					while (DateTime.Now < due)
					{
						Thread.Sleep((int)Math.Clamp((due - DateTime.Now).TotalMilliseconds, 1, 100));
						if ((DateTime.Now - beat).TotalSeconds < 1)
							continue;
						beat = DateTime.Now;
						Beat(stream, beatId, audio);
					}
					stream.Write(frame, 0, frame.Length);
				}
				Console.WriteLine("All packets sent");
				while (true)
				{
					Thread.Sleep(1000);
					Beat(stream, beatId, audio);
				}
			}
		}
		catch (IOException)
		{
			Console.WriteLine("Client gone");
		}
	}

	static void Beat(NetworkStream stream, byte beatId, byte[] audio)
	{
		Write(stream, new byte[] { beatId, 1, 0, 0 });
		if (audio != null)
			Write(stream, new byte[] { (byte)(beatId == 0 ? 186 : 0xBA), 1, (byte)audio.Length }.Concat(audio).ToArray());
	}

	static void Write(NetworkStream stream, byte[] payload)
	{
		List<byte> f = new List<byte> { 0x10 };
		foreach (byte b in payload)
		{
			f.Add(b);
			if (b == 0x10)
				f.Add(b);
		}
		f.Add(0x10);
		f.Add(0x03);
		stream.Write(f.ToArray(), 0, f.Count);
	}

	// Cuts a replay file into frames as it holds them (10 .. 10 03, 10 10 a data 0x10), each with the
	// race time of its packet, -1 for packets sent at once.
	static IEnumerable<(float t, byte[] frame)> Frames(byte[] data)
	{
		List<byte> payload = new List<byte>();
		int start = -1;
		for (int i = 0; i < data.Length; i++)
		{
			if (start < 0)
			{
				if (data[i] == 0x10)
					start = i;
			}
			else if (data[i] != 0x10)
				payload.Add(data[i]);
			else if (++i < data.Length && data[i] != 0x03)
				payload.Add(data[i]);
			else if (i < data.Length)
			{
				float t = -1;
				if (payload.Count > 0 && times.TryGetValue(payload[0], out var f) && payload.Count >= f.at + f.size)
				{
					long v = 0;
					for (int b = 0; b < f.size; b++)
						v = (v << 8) | payload[f.at + b];
					t = v / f.div;
				}
				yield return (t, data.Skip(start).Take(i + 1 - start).ToArray());
				payload.Clear();
				start = -1;
			}
		}
	}
}
