using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows on or off by tinting the image; set bState rather than mState so the colour stays in step.
/// </summary>
public class UI_StateButton : MonoBehaviour
{
	public Image buttonimg;
	public Color onColor = new Color(0.890625f, 0.1484375f, 0.09375f, 1f);
	public Color offColor = new Color(0.5625f, 0.5625f, 0.5625f, 1f);
	
	protected bool mState;
	public bool bStartActive;
	
	public virtual bool bState
	{
		get{
			return mState;
		}
		set{
			mState = value;
			buttonimg.color = value ? onColor : offColor;
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		//	Set the State to Default On Start ... 
		bState = bStartActive;
	}
}
