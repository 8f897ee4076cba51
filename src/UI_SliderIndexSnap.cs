/*
 * Turns a click on the timeline slider into a jump to a leg boundary. Start converts
 * buttonTouchSize into a fraction of the slider width. getClick ignores drags, normalises the
 * pointer's x position and snaps when it lies within that fraction of a leg mark or of the end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_SliderIndexSnap : MonoBehaviour
{
	public RectTransform sliderArea;
	public float buttonTouchSize = 40f;
	float touchThreshold = 0.05f;
	
	// Use this for initialization
	void Start () {
		// Half the touch size over the width; for example, 40 over 400 gives 0.05 on each side.
		touchThreshold = buttonTouchSize * 0.5f/sliderArea.rect.width;
	}
	
		public void getClick(BaseEventData data){
			
		PointerEventData thisEvent = data as PointerEventData;

		//Check for Currently Dragging to Exit Snap Drag ...        			
		if(thisEvent.dragging)
			return;
		
		Vector2 touchPos = UI_Math.getRectLocal(sliderArea, new Vector2(Input.mousePosition[0], Input.mousePosition[1]));		
		
		// Adding the pivot offset maps the left edge to 0 and the right edge to 1; for example,
		// pivot 0.5, width 400 and local x of -200 give 0.
		float normTouchPos = ((touchPos[0] + sliderArea.rect.width * sliderArea.pivot[0])/sliderArea.rect.width);
		
		Debug.Log("touchPos: " + normTouchPos);
		for(int i = 0; i < StateController.Instance.getActiveYachtRace().numLegs(); i++){
			float markPos = i/(float)StateController.Instance.getActiveYachtRace().numLegs();
			if(Mathf.Abs(normTouchPos - markPos) < touchThreshold){
				snapToLeg(i);
			}
			if(normTouchPos > 1f - touchThreshold){
				snapToLeg(StateController.Instance.getActiveYachtRace().numLegs());
			}
		}
	}
	
	/// <summary>
	/// The leg count goes to the race finish, 0 rewinds to the start, and any other index jumps to
	/// the end of that leg.
	/// </summary>
	void snapToLeg(int thisButton){
		
		Debug.Log("Phantom time Line Set: " + thisButton);
		
		if(thisButton == StateController.Instance.numLegs())
		{
			StateController.Instance.toRaceFinish();
		}
		else if(thisButton == 0)
		{
			StateController.Instance.rewindStart();
		}
		else
		{
			StateController.Instance.jumpToEndOfLeg(thisButton);
		}
	}
}
