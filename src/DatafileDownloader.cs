using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Downloads a race data file and cuts it into packets. A packet is framed as 0x10, the payload
/// with every 0x10 doubled, then 0x10 0x03.
/// </summary>
public class DatafileDownloader : MonoBehaviour
{
	public string error;
	public List<byte[]> packets = new List<byte[]>();

	public IEnumerator Download(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		error = www.error;
		packets = error == null ? getPackets(www.bytes) : new List<byte[]>();
	}

	public static List<byte[]> getPackets(byte[] data)
	{
		List<byte[]> found = new List<byte[]>();
		List<byte> packet = null;
		for (int i = 0; i < data.Length; i++)
		{
			if (data[i] != 0x10)
			{
				if (packet != null) packet.Add(data[i]);
			}
			else if (packet == null)
			{
				packet = new List<byte>();
			}
			else if (++i < data.Length)
			{
				// 10 03 ends the packet, 10 10 is a data 0x10
				if (data[i] == 0x03)
				{
					found.Add(packet.ToArray());
					packet = null;
				}
				else packet.Add(data[i]);
			}
		}
		return found;
	}
}
