/*
 * Shows the scrollbar only when the content is taller than its container. The height test runs on
 * rect dimension changes, and Update applies it, calling SetActive only on a change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ScrollbarEnabler : MonoBehaviour
{
	private bool enableScrollbar;
	[SerializeField]
	private RectTransform container;
	[SerializeField]
	private RectTransform content;
	[SerializeField]
	private Scrollbar scrollbar;	
	
	// Update is called once per frame
	void Update () 
	{
		if(enableScrollbar != scrollbar.gameObject.activeSelf)
		{
			scrollbar.gameObject.SetActive(enableScrollbar);
		}
	}
	
	void OnRectTransformDimensionsChange()
	{
		enableScrollbar = container.rect.height < content.rect.height;
	}
}
