/*
 * Shows, hides or flips a UI element, through the canvas group's alpha when one is assigned and
 * otherwise through the target's active state.
 */
using UnityEngine;

public class UI_EnableTarget : MonoBehaviour
{
    public GameObject target;
    public CanvasGroup ourCanvasGroup;

    public void enableTarget()
    {
        if (ourCanvasGroup)
        {
            ourCanvasGroup.alpha = 1;
        }
        else
        {
            target.SetActive(true);
        }
    }

	public void disableTarget()
	{
        if (ourCanvasGroup)
        {
            ourCanvasGroup.alpha = 0;
        }
        else
        {
            target.SetActive(false);
        }
	}

	public void toggleTarget()
	{
        if (ourCanvasGroup)
        {
            // A partial alpha is mirrored, e.g. 0.3 becomes 0.7.
            ourCanvasGroup.alpha = 1-ourCanvasGroup.alpha;
        }
        else
        {
            target.SetActive(!target.activeSelf);
        }
	}
}
