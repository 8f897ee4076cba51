/*
 * Base on-screen label that follows a world transform and fades in and out. LateUpdate places it
 * with UI_Math.WorldToGUI, which also outputs visibility and depth, then eases the canvas group
 * toward labelOn. Subclasses override tracking, stats, setup and fading.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Label : MonoBehaviour
{
	public Transform target;
	public Text name;
	protected float alpha;
	protected CanvasGroup ourGroup;
	protected float depth;
	protected bool bIsVisible = true, bLabelOn = true;
	
	public bool labelOn
	{
		get
		{
			return bLabelOn;
		}

		set
		{
			bLabelOn = value;
		}
	}

	// Use this for initialization
	void Start()
	{
		// setBoatLabelFade writes this group every frame, so the object needs a CanvasGroup.
		ourGroup = gameObject.GetComponent<CanvasGroup>();
	}

	private void LateUpdate()
    {
        if (target)
        {
            trackTarget(target);
        }

		setBoatLabelFade();
	}

	protected virtual void trackTarget (Transform thisTarget)
    {
       gameObject.transform.position = UI_Math.WorldToGUI(thisTarget.position,out bIsVisible,out depth);
	}

	protected virtual void trackPosition(Vector3 thisPosition)
    {
		gameObject.transform.position = UI_Math.WorldToGUI(thisPosition, out bIsVisible, out depth);
	}

	protected virtual void trackStats()
    {
    }

	public virtual void setTarget(Transform t)
	{
		target = t;
	}

	public virtual void setupLabel(string labelName, string labelDetail, Color labelColor, string labelFlag,Texture2D newFlagImage)
	{
		name.text = labelName;
	}

	public virtual void setBoatLabelFade()
	{
		// Each frame closes 2×deltaTime of the remaining gap; at 60 fps that is about 3%.
		alpha = Mathf.Lerp(alpha, bLabelOn ? 1 : 0, Time.deltaTime * 2);
		
		ourGroup.alpha = alpha;
	}
}
