/// <summary>
/// One penalty given to a boat.
/// </summary>
[System.Serializable]
public class Penalty
{
	public float timePen;
	public float distance;
	public float angle;
	public int number;
	public int type;
}
