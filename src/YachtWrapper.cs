/// <summary>
/// Holds a reference to a YachtController in its public field contr.
/// </summary>
public class YachtWrapper
{
	public YachtController contr;
}
