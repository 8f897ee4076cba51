/// <summary>
/// One boat sample: time, position, attitude, sails and status.
/// </summary>
[System.Serializable]
public class PosRotTime
{
	public float chron;
	public float positionX;
	public float positionY;
	public float positionZ;
	public float theta;
	public float heelAng;
	public float pitch;
	public float speed;
	public float distToLeader;
	public byte sails;
	public byte status;
	public bool dataPnt;
}
