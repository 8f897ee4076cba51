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
		bool escaped = false;
		foreach (byte b in data)
		{
			byte[] p = ServerData.cut(b, ref packet, ref escaped);
			if (p != null) found.Add(p);
		}
		return found;
	}
}
