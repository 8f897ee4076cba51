/*
 * Animates a panel between closed and open. factor moves 0 to 1 at 3 per second: its first half
 * stretches the backing image between the two sizes, and its second half fades in the content
 * group, which is deactivated while fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_BoxReveal : MonoBehaviour {

	public bool bOpen;

	public Vector2 closedWidth = new Vector2(32, 32);
	public Vector2 openWidth = new Vector2(32, 32);


	public Image backingImage;
	public CanvasGroup fadeGroup;

	float factor;
	float mFactor = 1f;


	void Update () 
	{
		// smoothly animate slide in/out
		factor = Mathf.MoveTowards( factor, bOpen ? 1: 0, Time.deltaTime * 3f );
		// Writes are skipped once factor stops changing; mFactor starts at 1 while factor starts
		// at 0, so the first frame applies the closed state.
		if( factor != mFactor)
		{ 
			// Example: factor 0.75 gives the full open size and content alpha 0.5.
			backingImage.rectTransform.sizeDelta = Vector2.Lerp( closedWidth, openWidth, Mathf.Clamp01( factor * 2 ));

			fadeGroup.gameObject.SetActive( Mathf.Clamp01(factor * 2 -1)> 0);

			// fade in with stretch
			fadeGroup.alpha = Mathf.Clamp01(factor * 2 -1);


			mFactor = factor;
		}

	}

	public void setState( bool bState )
	{
		bOpen = bState;
	}

}
