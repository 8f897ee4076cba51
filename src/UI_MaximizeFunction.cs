using UnityEngine;

public class UI_MaximizeFunction : MonoBehaviour {
	
	/// <summary>
	/// Going full screen first sets a small windowed size, then the desktop size, so the switch
	/// takes effect on Linux.
	/// </summary>
	public virtual void GoFullScreen(){
	
		if(!Screen.fullScreen){
			
			//Change Resolution and change back to the current screen for Linux
			
			Screen.SetResolution(1024, 576, false);
			Screen.SetResolution(
				Screen.currentResolution.width,
				Screen.currentResolution.height, true);
			Screen.fullScreen = true;
		}

		else {
			Screen.SetResolution(980, 735, false);
			Screen.fullScreen = false;
		}
	}
}
