using System.Collections.Generic;

/// <summary>
/// The penalties given to one boat.
/// </summary>
public class Penalties
{
	public List<Penalty> PenList = new List<Penalty>();
}
