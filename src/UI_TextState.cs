/*
 * Shows the text in hoverColor while the pointer is over it, and restores the colour it had at
 * Start when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_TextState : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	
	public Text theText;
	public Color hoverColor = Color.red;
	Color normalColor = Color.white;
	// Use this for initialization
	void Start () 
	{
		normalColor = theText.color;
	}

	public void OnPointerEnter(PointerEventData eventData){
		
		theText.color = hoverColor;
	}
	
	public void OnPointerExit(PointerEventData eventData){
		
		theText.color = normalColor;
	}
}
