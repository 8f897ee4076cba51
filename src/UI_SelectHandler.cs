/*
 * Reports whether the pointer is held on this element: true from pointer down until pointer up.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_SelectHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public bool isSelected;

	public bool IsSelected { get { return isSelected; } }

	public void OnPointerDown(PointerEventData eventData){
		isSelected = true;
		
	}
	
	public void OnPointerUp(PointerEventData eventData){
		isSelected = false;
	}
}
