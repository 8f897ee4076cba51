/*
 * Restores the saved graphics settings at Start, ticks the matching toggles and applies them, and
 * the public toggle callbacks save each later change. Terrain and fog are stored as 0 for on and 1
 * for off, so an absent key, which reads as 0, means on. Wake and water store a level that also
 * indexes the toggle array. Start waits for StateController to exist before applying wake and
 * terrain, and only then sets settingsMenu active according to bStayActive.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UI_SettingsMenu : MonoBehaviour
{
	
	public bool bStayActive = false;
	
	public Toggle[] fogButtons;
	public Toggle[] terrainButtons;

	public Toggle[] waterButtons;
	public Toggle[] wakeButtons;
	public Toggle[] AAButtons;
	public GameObject settingsMenu;
	
	bool bTerrainOn = true;
	bool bFogOn = true;

	/// <summary>
	/// AA values 0, 2 and 4 tick toggles 0 to 2, and any other value, such as 8, ticks the fourth,
	/// so at least four toggles are needed. The value itself is applied unchanged.
	/// </summary>
	void setAAButton(int AAVal){
		if (AAVal == 0) {
			AAButtons[0].isOn = true;
		} else if (AAVal == 2) {
			AAButtons[1].isOn = true;
		} else if (AAVal == 4) {
			AAButtons[2].isOn = true;
		} else {
			AAButtons[3].isOn = true;
		}

		QualitySettings.antiAliasing = AAVal;
	}
	
	IEnumerator Start () {
		
		//First Run?
		int hasRun = PlayerPrefs.GetInt("firstrun");
		// GetInt returns 0 for a missing key, so the first launch runs doFirstRun, which stores AA
		// 2 before it is read below.
		if(hasRun == 0)
		{
			doFirstRun();				
		}	

		{
			int terrainState = PlayerPrefs.GetInt("terrain");
			bTerrainOn = terrainState == 0 ? true : false;
			setTerrainState(terrainState);
		}

		{
			int fogState = PlayerPrefs.GetInt("fog");
			bFogOn = fogState == 0 ? true : false;
			RenderSettings.fog = bFogOn;
			setFogState(fogState);
		}
		
		{
			int waterState = PlayerPrefs.GetInt("water");			            
			setWaterState(waterState);
		}

		{
			int wakeState = PlayerPrefs.GetInt("wake");								
			setAAButton(PlayerPrefs.GetInt("AA"));

			// Polls once per frame until StateController exists.
			while(StateController.Instance == null)
				yield return null;
			setWakeState(wakeState);
		}

		StateController.Instance.setTerrainActive = bTerrainOn;		
		settingsMenu.SetActive(bStayActive);
	}
	
	void doFirstRun(){
		PlayerPrefs.SetInt("firstrun", 1);		
		PlayerPrefs.SetInt("AA",2);		
	}
	
	/// <summary>
	/// These callbacks act only when their toggle turns on, so the paired toggle switching off does
	/// nothing.
	/// </summary>
	public void terrainOn(bool state){
		if(state){	
			if(StateController.Instance!=null){
				StateController.Instance.setTerrainActive = true;	
			}
			PlayerPrefs.SetInt("terrain", 0);
		}
	}
	
	public void terrainOff(bool state){
		if(state){
			if(StateController.Instance!=null){
				StateController.Instance.setTerrainActive = false;	
			}
			PlayerPrefs.SetInt("terrain", 1);
		}
	}
	
	public void fogOn(bool state){
		if(state){
			
			RenderSettings.fog = true;
			PlayerPrefs.SetInt("fog", 0);
		}
	}
	
	public void fogOff(bool state){
		if(state){
			
			RenderSettings.fog = false;	
			PlayerPrefs.SetInt("fog", 1);
		}
	}
	
	/// <summary>
	/// Callers pass 0 for high, 1 for low and 2 for off. The level is also broadcast as a string to
	/// the active race.
	/// </summary>
	public void setWakeLevel(int level){
		if(StateController.Instance != null){
			StateController.Instance.setWakeResolution(level);	
		}
		PlayerPrefs.SetInt("wake", level);
		
		
		if(StateController.Instance.getActiveYachtRace()!=null){
			StateController.Instance.getActiveYachtRace().gameObject.BroadcastMessage("StartWake", level.ToString(), 
				SendMessageOptions.DontRequireReceiver);
		}
	}
	public void setWakeHigh(bool state){
		if(state){
			setWakeLevel(0);
		}
	}
	public void setWakelow(bool state){
		if(state){
			setWakeLevel(1);
		}
	}
	public void setWakeOff(bool state){
		if(state){
			setWakeLevel(2);
		}
	}
	
	/// <summary>
	/// The slider value is truncated, so 2.7 becomes level 2.
	/// </summary>
	public void setWaterDetail(float thisLevel)
	{
		cubeWaterDriver.Instance.setShaderLevel((int)thisLevel);
		PlayerPrefs.SetInt("water", (int)thisLevel);
	}
	
	/// <summary>
	/// Clamp keeps an out-of-range saved value on a valid toggle; for example, 5 with three buttons
	/// ticks index 2.
	/// </summary>
	void setWaterState(int thisState){
		if(waterButtons.Length > 0){
			waterButtons[Mathf.Clamp(thisState, 0, waterButtons.Length - 1)].isOn = true;
		}
	}
	void setWakeState(int thisState){
		StateController.Instance.wakeState = thisState;
		if(wakeButtons.Length > 0){
			wakeButtons[Mathf.Clamp(thisState, 0, wakeButtons.Length - 1)].isOn = true;
		}
	}
	
	void setTerrainState(int thisState){
		if(terrainButtons.Length > 0){
			terrainButtons[Mathf.Clamp(thisState, 0, terrainButtons.Length - 1)].isOn = true;
		}
	}
		
	void setFogState(int thisState){
		if(fogButtons.Length > 0){
			fogButtons[Mathf.Clamp(thisState, 0, fogButtons.Length - 1)].isOn = true;
		}
	}	

	/// <summary>
	/// Saves and applies the value without updating the toggles.
	/// </summary>
	public void setAAState(int state){
		PlayerPrefs.SetInt("AA", state);
		QualitySettings.antiAliasing = state;
	}
}
