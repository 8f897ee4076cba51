/// <summary>
/// The races loaded for selection, behind StateController.postRaces.
/// </summary>
public class PostRaces
{
	public string[] getList() { return new string[0]; }
}
