/// <summary>
/// Holds one mark's BuoyController, reached through contr.
/// </summary>
public class BuoyWrapper
{
	public BuoyController contr;
}
