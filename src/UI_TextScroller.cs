/*
 * Scrolls a label as a marquee when its text is wider than this rect. childText mirrors baseText,
 * and scrollBase slides left by one text width plus 30 units, then wraps. Text that fits hides the
 * copy and resets the scroll position.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TextScroller : MonoBehaviour
{
	public Text baseText;
	public Text childText;
	float scrollProgress;

	RectTransform textRect;
	RectTransform childTextRect;
	RectTransform ourRect;
	
	public GameObject scrollBase;
	RectTransform scrollRect;
	
	public AnimationCurve scrollCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	public float scrollSpeed = 50f;
	
	// Use this for initialization
	void Start () 
	{
		textRect = baseText.gameObject.GetComponent<RectTransform>();
		childTextRect = childText.gameObject.GetComponent<RectTransform>();
		ourRect = this.gameObject.GetComponent<RectTransform>();
		scrollRect = scrollBase.GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		
		if(textRect.sizeDelta.x < ourRect.sizeDelta.x)
		{
			childText.gameObject.SetActive(false);
			scrollRect.anchoredPosition = Vector3.zero;
		} 
		else 
		{			
			
			
			if(baseText.text != childText.text)
			{
				childText.text = baseText.text;
			}
			
				//If no Childtext, push again
				if(!childText.gameObject.activeSelf){
					childText.gameObject.SetActive(true);
				}
				
				// Progress advances scrollSpeed units per second relative to the text width; for
				// example, a width of 500 at speed 50 gives one cycle every 10 seconds.
				scrollProgress += ((Time.deltaTime / textRect.sizeDelta.x) * scrollSpeed);
				scrollProgress = Mathf.Repeat(scrollProgress, 1f);
				// The curve shapes the motion, so the default straight line gives a steady speed.
				scrollRect.anchoredPosition = -Vector3.right
				* scrollCurve.Evaluate(scrollProgress) * (textRect.sizeDelta.x + 30);			
		}
	}
}
