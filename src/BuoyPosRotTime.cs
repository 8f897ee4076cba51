/// <summary>
/// One mark sample. A theta of -1 means no heading was sent.
/// </summary>
[System.Serializable]
public class BuoyPosRotTime
{
	public float chron;
	public float positionX;
	public float positionY;
	public float theta;
	public int state;
}
