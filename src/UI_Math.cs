/*
 * Static helpers that map points between the main and GUI cameras, plus a linear 0-to-1 curve.
 * Start copies the inspector cameras into static fields, so the static methods need a started
 * UI_Math.
 */
using UnityEngine;

public class UI_Math : MonoBehaviour
{
	public Camera GUICam;
	public Camera MainCam;
	
	static Camera guiCam;
	static Camera mainCam;
	static AnimationCurve lerpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	static Vector3 viewPos;

	public static float evaluateLerp(float atThis){
		return lerpCurve.Evaluate(atThis);
	}
	
	// Use this for initialization
	void Start () 
	{
		guiCam = GUICam;
		mainCam = MainCam;
	}
	
	/// <summary>
	/// Takes main-camera viewport coordinates, whose z is the distance from the main camera, and
	/// reprojects them through the GUI camera.
	/// </summary>
	public static Vector3 WorldToGUI(Vector3 thisPosition, out bool bIsVisible, out float depth)
	{
		bIsVisible = true;
        viewPos = mainCam.WorldToViewportPoint(thisPosition);			
        viewPos = guiCam.ViewportToWorldPoint(viewPos);
		depth = viewPos.z;
			 
		return viewPos;
	}

	public static Vector2 getRectLocal(RectTransform thisRect, Vector2 thisPos){
		Vector2 rPos;
		
		RectTransformUtility.ScreenPointToLocalPointInRectangle(thisRect, thisPos, 
			guiCam,
			out rPos);
		
		return rPos;
	}

}
