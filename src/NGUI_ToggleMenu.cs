/*
 * Slides a menu between a hidden and a shown position according to bActive, easing a 0 to 1
 * lerpPosition toward its target each frame. With no animPositions, Start computes both world
 * positions from collider sizes; with two or more, the menu moves between the first two in local
 * space. A nearly closed inactive menu has its UIPanel made transparent.
 */
using UnityEngine;

public class NGUI_ToggleMenu : MonoBehaviour {
	public 	enum enSlideType {DOWN,UP,LEFT,RIGHT}
	public 	enSlideType slideType= enSlideType.DOWN;

	public 	Vector3[] 	animPositions;
			
			float 		lerpSpeed = 10f;
			Vector3 	offPosition = Vector3.zero;
			Vector3 	onPosition = Vector3.zero;
			
			float		localScale = 1f;
			Vector3 	animatedPosition = Vector3.zero;
	
	private	Transform	parent;
	private	float		lerpPosition;
	
	public	bool		bActive = false;
	
	private	UIPanel		ourPanel;
	
	void Start () {
		parent = transform.parent;
		ourPanel = gameObject.GetComponent<UIPanel>();
		
		// Both the hidden and the shown point sit 10 units beyond the parent in z.
		offPosition = parent.transform.position+new Vector3(0,0,10);
		if(animPositions.Length < 2) {
			if(slideType == enSlideType.DOWN || slideType == enSlideType.UP) {
				float myBoundsY = GetComponent<Collider>().bounds.size.y;
				float parBoundsY = parent.GetComponent<Collider>().bounds.size.y;
			// The shown point lies the menu's full height plus half the parent's height away: a
			// 40-high menu under a 20-high parent moves 50 units.
			float yOffset = myBoundsY + (parBoundsY/2);
			
			if(slideType == enSlideType.DOWN) {
				onPosition = parent.transform.position+new Vector3(0,-yOffset,10);
			} else {
				onPosition = parent.transform.position+new Vector3(0,+yOffset,10);
			}
			} else {
				float myBoundsX = GetComponent<Collider>().bounds.size.x;
				float parBoundsX = parent.GetComponent<Collider>().bounds.size.x;
				float xOffset = myBoundsX + (parBoundsX/2);
				// RIGHT takes the negative x offset, LEFT the positive one.
				if(slideType == enSlideType.RIGHT) {
					onPosition = parent.transform.position+new Vector3(-xOffset,0,10);
				} else {
					onPosition = parent.transform.position+new Vector3(xOffset,0,10);
				}
			}
		}
	}

	public void setState(bool thisState){bActive = thisState;}
	
	void Update () {
		if(animPositions.Length == 0) {
			animateElements();
		} else if (animPositions.Length > 1) {
			doAnimPositions();
		} else {
			Debug.LogError("You need two or no animPositions to use NGUI_ToggleMenu on "+gameObject.name);
		}
	}
	
	void doAnimPositions() {
		if(bActive) {
			if(lerpPosition < .9999f) {
				// Each frame closes deltaTime*10 of the remaining gap, about a sixth at 60 fps, so
				// the value approaches 1 without reaching it; the .9999 and .0001 limits stop the
				// updates.
				lerpPosition = Mathf.Lerp(lerpPosition, 1f, Time.deltaTime*lerpSpeed);
				transform.localPosition = Vector3.Lerp(animPositions[0],animPositions[1],lerpPosition);
			}
		} else {
			if(lerpPosition > .0001f) {
				lerpPosition = Mathf.Lerp(lerpPosition, 0f, Time.deltaTime*lerpSpeed);
				transform.localPosition = Vector3.Lerp(animPositions[0],animPositions[1],lerpPosition);
			}
		}
		if(ourPanel != null) {
			// The alpha cutoff .0002 lies above the .0001 stop limit, so a settled closed menu
			// always ends hidden.
			if(!bActive && lerpPosition < .0002f) {
				ourPanel.alpha = 0;
			} else {
				ourPanel.alpha = 1;
			}
		}
	}
	
	void animateElements() {
		if(bActive) {
			if(lerpPosition < .9999f) {
				lerpPosition = Mathf.Lerp(lerpPosition, 1f, Time.deltaTime*lerpSpeed);
				transform.position = Vector3.Lerp(offPosition,onPosition,lerpPosition);
			}
		} else {
			if(lerpPosition > .0001f) {
				lerpPosition = Mathf.Lerp(lerpPosition, 0f, Time.deltaTime*lerpSpeed);
				transform.position = Vector3.Lerp(offPosition,onPosition,lerpPosition);
			}
		}
		if(!bActive && lerpPosition < .0002f) {
			if(ourPanel ) {
				ourPanel.alpha = 0;
			}
		} else if(ourPanel) {
			ourPanel.alpha = 1;
		}
	}
}
