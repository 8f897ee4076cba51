/*
 * Scales its object by distance from the main camera every frame. When usePolySwtich is set, it
 * switches between the low- and high-detail models once the scale crosses a threshold. Start
 * caches the camera's transform, and without a camera the scale stays at one.
 */
using UnityEngine;

public class CameraScaleObject : MonoBehaviour {
	private Transform camTrans;
	public GameObject yachtLow;
	public GameObject yachtHigh;
	
	public float baseScale = 1.0f;
	private Transform transformLink;
	
	private float distance;
	private float scale = 1.0f;
	public float minHeight = 500.0f;
	public float doublingDist = 500.0f;		//distance where scale is x2
	
	public float polySwitchScale = 1.3f;
	public float polySwitchHys = 0.1f;
	public bool usePolySwtich = true;
	
	void Start() {
		transformLink = transform;
		if(Camera.main)
			camTrans = Camera.main.transform;
	}
	
	void LateUpdate() {
	     if(camTrans)
	     {
		     distance = (camTrans.position - transform.position).magnitude;
		     // Scale grows by one for each doublingDist beyond minHeight. With the defaults, a
		     // distance of 1500 gives 1 + 1000/500 = 3, which is then multiplied by baseScale.
		     scale = 1.0f + (distance > minHeight ? (distance - minHeight) / doublingDist : 0.0f);
			 scale *= baseScale;
			 transform.localScale = new Vector3(scale, scale, scale);
			 
		     if(usePolySwtich)
		     {
			     // The gap between the two thresholds (1.3 and 1.4 by default) stops the models
			     // from flickering while the scale hovers near one value.
			     if(scale > (polySwitchScale + polySwitchHys))
			     	ActivateLowPoly();
				 if(scale < polySwitchScale)
				 	ActivateHighPoly();
			 }
		}
		else
		{
			transformLink.localScale = Vector3.one;
		}
	}
	
	private void ActivateLowPoly() {
		if(yachtHigh && yachtHigh.active)
				yachtHigh.SetActiveRecursively(false);
		if(yachtLow && !yachtLow.active)
			yachtLow.SetActiveRecursively(true);
		
	}
	
	private void ActivateHighPoly() {
		if(yachtHigh && !yachtHigh.active)
				yachtHigh.SetActiveRecursively(true);
		if(yachtLow && yachtLow.active)
				yachtLow.SetActiveRecursively(false);
	}
}
