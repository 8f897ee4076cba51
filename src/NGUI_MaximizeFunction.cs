/*
 * Toggles between full screen and a fixed window, swapping which of the maximize and minimize
 * buttons is shown. While going full screen it rescales the NGUI root from the screen height
 * itself.
 */
using UnityEngine;

public class NGUI_MaximizeFunction : MonoBehaviour 
{
	public GameObject maximizeButton;
	public GameObject minimizeButton;

	public UIRoot ourUIRoot;

	// Use this for initialization
	void Start () 
	{
		maximizeButton.SetActive( true );
		minimizeButton.SetActive( false );

	} // end start

	void goFullScreen()
	{
		GoFullScreen( true );
		maximizeButton.SetActive( false );
		minimizeButton.SetActive( true );

	} // end goFullScreen

	void goSmallScreen()
	{
		GoFullScreen( false );
		maximizeButton.SetActive( true );
		minimizeButton.SetActive( false );

	} // end goSmallScreen

	public virtual void GoFullScreen( bool full )
	{
		if ( full )
		{
			// The full-screen path first drops to a 1024×576 window and rescales, then switches to
			// the desktop resolution in full screen and rescales again.
			Screen.SetResolution( 1024, 576, false );
			UpdateNGUI();
			
			Screen.SetResolution( Screen.currentResolution.width, Screen.currentResolution.height, true );
			Screen.fullScreen = true;
			UpdateNGUI();
			
			
		}
		else
		{
			
			Screen.SetResolution(980, 735, false );        
			Screen.fullScreen = false;
			
		} // end screen size
		
	} // end FullScreen

	public int activeHeight
	{
		get
		{
			// Uses the desktop resolution height, at least 2. FixedSize returns manualHeight;
			// otherwise the height is clamped to the root's minimum and maximum, so 1080 with
			// limits 320 and 1536 stays 1080.
			int height = Mathf.Max(2, Screen.currentResolution.height);

			if (ourUIRoot.scalingStyle == UIRoot.Scaling.FixedSize) return ourUIRoot.manualHeight;
			if (height < ourUIRoot.minimumHeight) return ourUIRoot.minimumHeight;
			if (height > ourUIRoot.maximumHeight) return ourUIRoot.maximumHeight;
			return height;
		
		} // end activeheight

	} // end activeHeight

	void UpdateNGUI()
	{
		Transform _transform = ourUIRoot.transform;
		
		if (_transform != null)
		{
			float _height = activeHeight;
			
			if (_height > 0f)
			{
				// Maps the active height to 2 units, so 1080 gives about 0.00185. The scale is
				// written only when a component differs by more than float.Epsilon.
				float scale = 2f / _height;
				Vector3 localScale = _transform.localScale;

				if (Mathf.Abs(localScale.x - scale) > float.Epsilon ||
				    Mathf.Abs(localScale.y - scale) > float.Epsilon ||
				    Mathf.Abs(localScale.z - scale) > float.Epsilon)
				{
					_transform.localScale = new Vector3(scale, scale, scale);
				}
			}
		}

	} // end UpdateNGUI

} // end class
