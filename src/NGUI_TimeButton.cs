using UnityEngine;

/// <summary>
/// Sends its buttonNumber to the target on click, such as a timeline index.
/// </summary>
public class NGUI_TimeButton : MonoBehaviour
{
	public int buttonNumber = -1;
	public string functionName = "timeLineButton";
	public UILabel buttonLabel;

	public GameObject target;

	public void setLabel( string thisText )
	{
		if ( buttonLabel)
		{
			buttonLabel.text = thisText;

		} // end if

	} // end setLabel

	void OnClick ()
	{
		if (enabled)
		{
			Send();

		} // end send
		
	} // end sOnclick
	
	void Send()
	{
		// -1 marks an unassigned button, which never sends.
		if (string.IsNullOrEmpty(functionName) || target == null || buttonNumber == -1) return;

		// Without DontRequireReceiver, Unity logs an error if no component on the target has the
		// method.
		target.SendMessage(functionName, buttonNumber );
		
	} // end Send
	
} // end class
