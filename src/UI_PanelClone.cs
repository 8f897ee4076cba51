using UnityEngine;

/// <summary>
/// Copies the target's size every frame, so this panel follows it with at most one frame of lag.
/// </summary>
public class UI_PanelClone : MonoBehaviour
{
	public RectTransform targetRect;

	
	// Update is called once per frame
	void Update ()
	{
		if(targetRect != null){
			this.gameObject.GetComponent<RectTransform>().sizeDelta = targetRect.sizeDelta;
		}
	}
}
