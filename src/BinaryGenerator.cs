/*
 * Builds DLE-framed packets in a byte list the caller owns and writes them to a file that the
 * constructor creates or truncates. The caller opens a packet with StartPacket, appends the
 * payload through AddByte or AddBytes, closes it with EndPacket, then passes the list to
 * WritePacket. Close must follow the last write.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class BinaryGenerator {

	const uint TWO31 = 0x80000000;
	
	FileStream fs;
	BinaryWriter bw;
	
	public BinaryGenerator(string filename){
		Debug.Log("Writing Binary: " + filename);
		fs = new FileStream(filename,FileMode.Create);
		bw = new BinaryWriter(fs);
	}

	public void Close(){
		bw.Close();
		fs.Close();
	}
	
	public void StartPacket(List<byte> data)
	{
		data.Add(0x10);			// DLE
	}
	
	public void EndPacket(List<byte> data)
	{
		data.Add(0x10);			// DLE
		data.Add(0x03);			// ETX
	}
	
	/// <summary>
	/// A 0x10 payload byte is doubled so the reader can tell it apart from the DLE markers, so a
	/// payload of 10 41 is written as 10 10 41.
	/// </summary>
	public void AddByte(List<byte> data, byte toAdd)
	{
		data.Add(toAdd);
		if(toAdd == 0x10)
		{
			data.Add(toAdd);
		}
	}
	
	public void AddBytes(List<byte> data, byte[] toAdd)
	{
		foreach(byte b in toAdd)
		{
			AddByte(data, b);	
		}
	}
	
	/// <summary>
	/// Copies toAdd[startIdx..endIdx] with both ends included, so 1 and 3 give three bytes. An
	/// out-of-range index logs a message and adds nothing.
	/// </summary>
	public void AddBytes(List<byte> data, byte[] toAdd, int startIdx, int endIdx)
	{
		if(startIdx < 0 || endIdx >= toAdd.Length)
		{
			Debug.Log("Array index out of bounds");
			return;	
		}
		for(int i = startIdx; i <= endIdx; i++)
		{
			AddByte(data, toAdd[i]);
		}
	}
	
	/// <summary>
	/// BitConverter returns bytes in host order, so reversing them gives big-endian output on a
	/// little-endian host: 0x1234 is written as 12 34.
	/// </summary>
	public void AddBytes(List<byte> data, ushort toAdd)
	{
		byte[] bArr = System.BitConverter.GetBytes(toAdd);
		System.Array.Reverse(bArr);
		AddBytes(data, bArr);
	}
	
	public void AddBytes(List<byte> data, uint toAdd)
	{
		byte[] bArr = System.BitConverter.GetBytes(toAdd);
		System.Array.Reverse(bArr);
		AddBytes(data, bArr);	
	}
	
	public void AddBytes(List<byte> data, ulong toAdd)
	{
		byte[] bArr = System.BitConverter.GetBytes(toAdd);
		System.Array.Reverse(bArr);
		AddBytes(data, bArr);	
	}
	
	public void WritePacket(List<byte> packet)
	{
		bw.Write(packet.ToArray());
	}
	
	private byte[] ReverseArray(byte[] bArr)
	{
		int n = bArr.Length;
		byte[] ret = new byte[n];
		for(int i = 0; i < n; i++)
			ret[(n - i) - 1] = bArr[i];
		return ret;
	}
}
