/*
 * Shows the active race's title and elapsed time in a top bar. The title is rebuilt only when the
 * race ID or race object changes, except in speed trials, where the round number is written into
 * it every frame. Nothing is updated until the active race has boats.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UI_TopBar : MonoBehaviour {
	protected YachtRace race;
	public Text titleBarTitle;
	public Text raceTimeLabel;

	protected int currentRaceID = -1;
	public void setYachtRace(YachtRace thisRace) {
		race = thisRace;
	}

	public void pushTitles(string mainTitle ) {
		titleBarTitle.text = mainTitle;
	}

	void Update() {
		if(StateController.Instance.getActiveYachtRace()!=null && StateController.Instance.getActiveYachtRace().hasBoats()) {
			// Caches the race so the title is not rebuilt every frame; a changed ID or a different
			// race object forces a refresh.
			if( (currentRaceID != StateController.Instance.GetRaceID() || race != StateController.Instance.getActiveYachtRace()) && StateController.Instance.getActiveYachtRace().hasBoats()) {
				currentRaceID = StateController.Instance.GetRaceID();
				race = StateController.Instance.getActiveYachtRace();
				// Needs InfoTitles to have at least three entries.
				pushTitles(  race.InfoTitles[1].ToUpper() + " " + race.InfoTitles[2] ); 
			} 

			if(race.speedTrials) {
				pushTitles(race.InfoTitles[1].ToUpper() + " Round - " + race.RaceTimeLink.SpeedTrialRound);
			}

			if(raceTimeLabel) { raceTimeLabel.text = race.ElapsedTimeStr; } 
		}
	}
}
