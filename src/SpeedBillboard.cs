/// <summary>
/// Floating label that shows the value of the free label it is linked to.
/// </summary>
public class SpeedBillboard : UI_Label
{
	public UI_freeLabelBase sta;
}
