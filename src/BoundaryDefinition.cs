using UnityEngine;

/// <summary>
/// The course boundary from Time on, as points (x, 0, y).
/// </summary>
[System.Serializable]
public class BoundaryDefinition
{
	public float Time;
	public Vector3[] Points;
}
