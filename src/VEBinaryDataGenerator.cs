/*
 * Builds DLE-framed packets in a byte list the caller supplies and owns. StartPacket adds the
 * leading DLE, AddByte and the AddBytes overloads append the payload with each 0x10 doubled, and
 * EndPacket adds DLE ETX.
 */
using UnityEngine;
using System.Collections.Generic;

public class VEBinaryDataGenerator
{
	const uint TWO31 = 0x80000000;
	
	public VEBinaryDataGenerator()
	{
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
	/// On a little-endian host, multi-byte values are written most significant byte first:
	/// 0x00000110 becomes 00 00 01 10 10, with the 10 doubled.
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
	
	private byte[] ReverseArray(byte[] bArr)
	{
		int n = bArr.Length;
		byte[] ret = new byte[n];
		for(int i = 0; i < n; i++)
			ret[(n - i) - 1] = bArr[i];
		return ret;
	}
}
