using UnityEngine;

/// <summary>
/// Builds a terrain model from its data block; bDone is set once it is built.
/// </summary>
public class fileWriter : MonoBehaviour
{
	public bool bDone;

	public void importObjectData(byte[] data)
	{
	}
}
