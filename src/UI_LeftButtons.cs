/*
 * Forwards on/off values for display options to matching boolean flags on StateController's shared
 * instance. Each public method takes one bool and writes one flag, so it can be bound to a
 * toggle's value event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;


using UnityEngine.UI; 


public class UI_LeftButtons : MonoBehaviour {



	public void setTrailValue(bool thisValue){
		
		// With no StateController instance the value is dropped rather than stored, here and in
		// every setter below.
		if (StateController.Instance != null){
			
			StateController.Instance.bTrailsOn = thisValue;
			
		}
		
	}
	
	public void setWindValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bWindOn = thisValue;
			
		}
		
	}
	
	public void setAdvantageLineValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bAdvantageOn = thisValue;
			
		}
		
	}
	
	public void setLabelsValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bLabelsOn = thisValue;
			
		}
		
	}
	
	/// <summary>
	/// Sets bAdvantageDistOn, a flag separate from bAdvantageOn, so the advantage line and its
	/// distance switch independently.
	/// </summary>
	public void setAdvantageLineDistanceValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bAdvantageDistOn = thisValue;
			
		}
		
	}
	
	public void setSpeedArrowValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bBoatSpeedOn = thisValue;
			
		}
		
	}
	
	public void setDistanceArrowValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bDistanceArrowOn = thisValue;
			
		}
		
	}
	
	public void setLadderValue(bool thisValue){
		
		if (StateController.Instance != null){
			
			StateController.Instance.bLadderOn = thisValue;
			
		}
		
	}
	


}
