/// <summary>
/// One wind reading: time in seconds, speed in m/s, direction and layline angles in degrees.
/// </summary>
[System.Serializable]
public class WindData
{
	public float chron;
	public float speed;
	public float theta;
	public float uwLLAngle;
	public float dwLLAngle;
}
