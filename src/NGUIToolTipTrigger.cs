/*
 * Answers NGUI tooltip events by showing toolTipString when it is not empty, and passes null when
 * hidden.
 */
using UnityEngine;

public class NGUIToolTipTrigger : MonoBehaviour
{
	public string toolTipString = "Tool Tip String";

	void OnTooltip (bool show)
	{
		if (show )
		{
			if ( toolTipString.Length > 0 )
			{
				UITooltip.ShowText(toolTipString);
			}
		}
		else
		{
			UITooltip.ShowText(null);

		} // end if
	} // end showtooltip
} // end class
