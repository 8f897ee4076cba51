/*
 * Fades the sibling CanvasGroup in while the Scrollbar handle size is below fullThreshold, and out
 * at or above it. Alpha eases toward its target at deltaTime times 8 each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ScrollBarFade : MonoBehaviour
{
	Scrollbar ourScrollBar;
	CanvasGroup ourCanvasGroup;
	float alpha = 1f;
	public float fullThreshold = 0.98f;
	
	// Use this for initialization
	void Start () {
		ourScrollBar = this.gameObject.GetComponent<Scrollbar>();
		ourCanvasGroup = this.gameObject.GetComponent<CanvasGroup>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(ourScrollBar.size < fullThreshold)
		{
			alpha = Mathf.Lerp(alpha, 1.0f, Time.deltaTime * 8f);
		}
		else
		{
			alpha = Mathf.Lerp(alpha, 0.0f, Time.deltaTime * 8f);
		}
		
		ourCanvasGroup.alpha = alpha;
		
	}
}
