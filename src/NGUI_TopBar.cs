/*
 * Fills the race selection popup with post-race names and maps a chosen name back to its index for
 * setPostRace; it also toggles terrain and raises the main menu flags. The list is reloaded
 * whenever the active race's ID differs from the one last loaded.
 */
using UnityEngine;

public class NGUI_TopBar : NGUI_Base {
	
	public	UIPopupList raceListPopup;
	
	string[] labels;
	string[] popUps;
	
	public GameObject terrainButton;

	void RaceSelection(string thisName) {
		if(labels == null || labels.Length == 0) {
			return;
		}
		// Every label equal to the name calls setPostRace with its index, so duplicate names
		// trigger it once each, in order.
		for(int i=0; i<labels.Length; i++) {
			if(labels[i]==thisName) {
				stateLink.setPostRace (i);
			}
		}
		
	}
	private void menuReturn() {
		if(NGUI_MainMenuHandler.Instance != null) {
			NGUI_MainMenuHandler.Instance.mainMenuState = true;
			NGUI_MainMenuHandler.Instance.setMenuButtons = true;
		}
	}
	void toggleTerrain(){
		if(stateLink && stateLink.terrainLink) {
			stateLink.terrainLink.GetComponent<ActivateDeactivate>().ToggleActive();
		}
	}
	
	/// <summary>
	/// Starts at -1 so the first frame with an active race loads the list.
	/// </summary>
	int currentRaceID = -1;
	private void Update() {
		if(stateLink && stateLink.getActiveYachtRace() && currentRaceID != stateLink.getActiveYachtRace().ID) {
			checkRaceLists ();
		}
		
		if(stateLink && stateLink.terrainLink) {
			terrainButton.SetActive(true);
		} else {
			terrainButton.SetActive(false);
		}
	}
	
	
	private void checkRaceLists() {
		try {
			labels = stateLink.postRaces.getList();
		} catch (System.Exception) {
			return;
		}
		currentRaceID = stateLink.getActiveYachtRace().ID;
		if(raceListPopup) {
			raceListPopup.items.Clear();
			for(int i=0; i<labels.Length; i++) {
				raceListPopup.items.Add(labels[i]);
				
			}
		} else {
				Debug.LogError("You need to assign the race selection popup list on "+gameObject.name);
		}
	}
}
