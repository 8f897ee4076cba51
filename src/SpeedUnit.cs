/// <summary>
/// Speed unit argument to YachtController.GetBoatSpeed; KNOTS is its only member.
/// </summary>
public enum SpeedUnit
{
	KNOTS
}
