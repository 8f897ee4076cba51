using System.Collections.Generic;

/// <summary>
/// The races loaded for selection, behind StateController.postRaces.
/// </summary>
public class PostRaces
{
	public List<YachtRace> races = new List<YachtRace>();

	public string[] getList()
	{
		string[] labels = new string[races.Count];
		for (int i = 0; i < races.Count; i++) labels[i] = "Race " + races[i].ID;
		return labels;
	}
}
