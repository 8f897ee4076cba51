/*
 * Colours targetText with colorOn or colorOff according to the given state.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TextColorSet : MonoBehaviour
{
	public Text targetText;
	public Color colorOn;
	public Color colorOff;
	
	public void setColor(bool bState)
	{
		targetText.color = (bState ? colorOn : colorOff);
	}
}
