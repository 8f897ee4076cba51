using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The wind readings of a race.
/// </summary>
public class WindManager : MonoBehaviour
{
	public List<WindData> Winds = new List<WindData>();
}
