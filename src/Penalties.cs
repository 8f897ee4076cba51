using System.Collections.Generic;

/// <summary>
/// The penalties given to one boat.
/// </summary>
[System.Serializable]
public class Penalties
{
	public List<Penalty> PenList = new List<Penalty>();
}
