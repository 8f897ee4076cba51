using UnityEngine;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// The live data connection and its status: a client of the live data server that cuts the stream
/// into packets (framed as the replay file) and hands them to StateController.
/// </summary>
public class ServerData : MonoBehaviour
{
	public static ServerData Instance;
	public bool connected, heartBeat, firstBoat, checkData;

	TcpClient client;
	Task opening;
	byte[] buffer = new byte[4096];
	List<byte> packet;
	bool escaped;

	void Awake()
	{
		Instance = this;
	}

	public void connect(string ip, int port)
	{
		disconnect();
		Debug.Log("Connecting to live server " + ip + ":" + port);
		TcpClient c = client = new TcpClient();
		opening = Task.Run(() => c.Connect(ip, port));
	}

	public void disconnect()
	{
		if (client != null)
			client.Close();
		client = null;
		packet = null;
		connected = heartBeat = firstBoat = escaped = false;
	}

	void OnDestroy()
	{
		disconnect();
	}

	void Update()
	{
		if (client != null && !StateController.Instance.isLive())
			disconnect();
		if (client == null || !opening.IsCompleted)
			return;
		try
		{
			opening.Wait();
			connected = true;
			while (client != null && client.Available > 0)
			{
				int n = client.GetStream().Read(buffer, 0, buffer.Length);
				for (int i = 0; i < n && client != null; i++)
				{
					byte[] p = cut(buffer[i], ref packet, ref escaped);
					if (p != null) received(p);
				}
			}
			// readable with nothing to read: the server has closed the connection
			if (client != null && client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0)
				throw new SocketException((int)SocketError.ConnectionReset);
		}
		catch (Exception e)
		{
			Debug.Log("Live server: " + e.GetBaseException().Message);
			disconnect();
		}
	}

	// 0x10 starts a packet; inside one, 10 10 is a data 0x10 and 10 03 ends it; returns each packet it ends
	public static byte[] cut(byte b, ref List<byte> packet, ref bool escaped)
	{
		if (packet == null)
		{
			if (b == 0x10)
				packet = new List<byte>();
		}
		else if (escaped)
		{
			escaped = false;
			if (b != 0x03)
				packet.Add(b);
			else
			{
				byte[] p = packet.ToArray();
				packet = null;
				return p;
			}
		}
		else if (b == 0x10)
			escaped = true;
		else
			packet.Add(b);
		return null;
	}

	// Heartbeats (0x00 in the first protocol, 0xB0 in the later ones) only mark the channel alive;
	// the rest go to the live races, boat packets (0x03, 0xB3) marking the first boat.
	void received(byte[] p)
	{
		if (checkData)
			Debug.Log("Live packet: " + BitConverter.ToString(p));
		if (p.Length == 0)
			return;
		if (p[0] == (byte)PacketType.miroviaHEARTBEAT || p[0] == 0xB0)
		{
			heartBeat = true;
			return;
		}
		if (p[0] == (byte)PacketType.miroviaBOAT || p[0] == 0xB3)
			firstBoat = true;
		StateController.Instance.addLivePacket(p);
	}
}
