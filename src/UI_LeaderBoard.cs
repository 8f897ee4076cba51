/*
 * Runs a race leaderboard. Each frame Update follows StateController's active race, fills the
 * title and time labels and picks a gap mode. It then makes sure every yacht has a UI_LegendValues
 * entry cloned from leaderboardEntry, and handleLegendLogic ranks the yachts and writes each
 * entry's place, name, gap text, colour and alpha. Entries are children of this object, so their
 * sibling order is their on-screen order, and setPlacing rewrites that order when any rank
 * changes. raceID records the race whose entries exist. bDisplayTimes picks metre gaps when true
 * and mark-rounding time gaps when false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;


using System;
using UnityEngine.UI; 



public class UI_LeaderBoard : MonoBehaviour {
	
	public bool bLeaderboadActive;

	/// <summary>
	/// Prefab cloned once per yacht. Its root must carry a UI_LegendValues component, because the
	/// clone's component is stored on the yacht's controller as its entry.
	/// </summary>
	public GameObject						leaderboardEntry;
	
	
	/// <summary>
	/// Race the entries were built for; it is fetched again from StateController whenever raceID
	/// differs from the active race ID.
	/// </summary>
	protected YachtRace						race;
	
	public Text								raceActualTitle;
	public Text 							raceInfoTitle;
	
	public Text 							raceTimeLabel;
	
	public Image							legendTitle;
	
	/// <summary>
	/// Set only by SetMenu, so Instance stays null until some leaderboard has called it.
	/// </summary>
	private static UI_LeaderBoard instance = null;


	public UICheckbox 						timesCheckbox;

	/// <summary>
	/// Set when the race changes or a ranked yacht has no entry. The next Update then runs the
	/// entry creation pass and clears it.
	/// </summary>
	protected bool							bRequestPopulate = false;
	/// <summary>
	/// Raised when any entry's stored place differs from its new rank; the ranking pass then
	/// reorders all entries and lowers it.
	/// </summary>
	protected bool 							repositionNow = false;

	/// <summary>
	/// displayTimes holds the value in use, possibly set by the toggle. lastAutoDisplayTimes holds
	/// the last automatic choice, so Update can tell when that choice changes.
	/// </summary>
	private bool 							displayTimes = true, lastAutoDisplayTimes = true;
	public int 								nameTrimLength = 14;
	
	/// <summary>
	/// Id of the race whose entries exist; -1 means none, so the next race seen always counts as
	/// new.
	/// </summary>
	private int 							raceID = -1;


	public static UI_LeaderBoard Instance {
		get {
			return instance;
		}
	}

	public bool bDisplayTimes {
		get {
			return displayTimes;
		}
		set {
			displayTimes = value;
		}
	}

	/// <summary>
	/// Update keeps the value set here until its automatic choice next changes.
	/// </summary>
	public void toggleDisplayTimes(bool setValue){

		bDisplayTimes = setValue;

	}
	
	/// <summary>
	/// The first caller becomes the shared instance. A later one removes its own UI_LeaderBoard
	/// component and logs an error, leaving the first in place.
	/// </summary>
	public void SetMenu() {
		if(instance != this && instance != null) {
			Destroy(GetComponent<UI_LeaderBoard>());
			Debug.LogError("Duplicate attempt to create a UI_LeaderBoard");
			return;
		}
		instance = this;
	}
	
	// Use this for initialization
	void Start () {

	}
	
	public void SetGraphics(Texture2D newLegend) {
		return;

	}

	/// <summary>
	/// Makes the next Update treat the current race as new, so it destroys and rebuilds every
	/// entry.
	/// </summary>
	public void resetRaceID(){


		raceID = -1;
	}

	/// <summary>
	/// Applies the same reset each time the component is enabled, so entries are rebuilt after the
	/// leaderboard is shown again.
	/// </summary>
	void OnEnable(){
		raceID = -1;
	}


	// Update is called once per frame
	void Update () {



		// With no active race the cached ID and race are cleared, so a later race with the same ID
		// still triggers a rebuild.
		if (StateController.Instance.activeRaceID == -1){

			raceID = -1;
			race = null;
		}


		// If the ID changed but StateController reports no active yacht race, race keeps its
		// earlier value.
		if (raceID != StateController.Instance.activeRaceID){

			if (StateController.Instance.HasActiveYachtRace())
				race = StateController.Instance.getActiveYachtRace();


		}


		// Everything below needs a race with boats. InfoTitles must hold at least three entries
		// for indexes 1 and 2.
		if ((race) && (race.hasBoats()))
		{


			if (raceActualTitle)
			{

				raceActualTitle.text = race.InfoTitles[1];

			}

			// In speed trials the info title shows the round number instead of InfoTitles[2]. The
			// time label is then set only by the assignment at the end of this block.
			if (!race.speedTrials){
				if (raceInfoTitle)
				{
					
					raceInfoTitle.text = race.InfoTitles[2];
					
				}

				if (raceTimeLabel)
				{
					
					raceTimeLabel.text = race.ElapsedTimeStr;
					
				}

				
			}
			else {

				int round = race.RaceTimeLink.SpeedTrialRound;

				if (raceInfoTitle)
				{

					raceInfoTitle.text = "Round - " + round;
					
				}

			}

			

			// an attempt to match handicap changes mid race
			if (raceID != race.ID)
			{

				// Destroy takes effect only at the end of the frame, so the old children are still
				// counted this frame. The child-count test below starts creation again once they
				// are gone.
				if (gameObject.transform.childCount > 0)
				{

					foreach (Transform child in gameObject.transform) {
						Destroy(child.gameObject);
					}

				}
				
				raceID = race.ID;
				
				bRequestPopulate = true;
				
			}

			// Example: the automatic value flips from false to true. On that frame it differs from
			// lastAutoDisplayTimes, so true is used and stored. On later frames it matches, so the
			// value read here (now true) is used until the toggle changes it.
			bool userDisplayTimes = bDisplayTimes;

			// All boats on one leg gives metre gaps and hides the times checkbox. Otherwise the
			// mode is false for the first 180 seconds after Yachts[0]'s mark time for leg index
			// currentLeg-1, then true. Example: mark time 600, race time 700 gives 100, not over
			// 180, so false.
			if (race.allBoatsSameLeg()){

				bDisplayTimes = true;
				if (timesCheckbox){

					if (!timesCheckbox.isChecked) timesCheckbox.isChecked = false;

					timesCheckbox.gameObject.SetActive(false);
				}
				
			}
			else if ((race.RaceTimeLink.raceTime - race.Yachts[0].contr.getMarkTime(race.currentLeg-1)) > 180f){
				
				bDisplayTimes = true;
				
			}
			else {
				
				bDisplayTimes = false;
				
			}



			// Past the finish time the automatic choice is always false.
			if (race.RaceTimeLink.raceTime > race.RaceTimeLink.getFinishTime()){
				
				bDisplayTimes = false;
				
			}

			// The toggle's choice holds until the automatic choice changes.
			if (bDisplayTimes == lastAutoDisplayTimes && !race.allBoatsSameLeg()) bDisplayTimes = userDisplayTimes; else lastAutoDisplayTimes = bDisplayTimes;
			
			// Creates entries only for yachts whose ourUILegendEntry is null, and destroyed
			// entries compare equal to null in Unity. Existing entries are reused.
			if ((gameObject.transform.childCount != race.Yachts.Count) || bRequestPopulate)
			{
				
				// DisplayLegendEntries
				
				for (int i = 0; i < race.Yachts.Count; i++)
				{
					
					if (race.Yachts[i].contr.ourUILegendEntry == null)
					{
						GameObject go = (GameObject)Instantiate(leaderboardEntry, gameObject.transform.position, Quaternion.identity);
						
						go.transform.SetParent(gameObject.transform);
						go.transform.localScale = Vector3.one;
						// Scale and layer are set after reparenting, because SetParent keeps the
						// world scale by default.
						go.layer = LayerMask.NameToLayer("UI");
						race.Yachts[i].contr.ourUILegendEntry = go.GetComponent("UI_LegendValues") as UI_LegendValues;
					}
					
				}

				
				bRequestPopulate = false;
			}

			// Runs after the entries are ensured, so entries created this frame get their values
			// at once.
			handleLegendLogic ();


			if (raceTimeLabel)
			{
				
				raceTimeLabel.text = race.ElapsedTimeStr;
				
			}
			
	
		}

	}

	/// <summary>
	/// Ranks the same three ways as handleLegendLogic, except that the metre-gap branch ranks by
	/// SortRankingDataOrder instead of taking race.Yachts in list order.
	/// </summary>
	private void handleLegendLogicWithTimingPacket(){


		if ((race.raceStatus != 3) && (race.raceStatus != 2)){
			
			
			
			
			if (race.speedTrials){


				YachtWrapper[] 	orderedYachts = race.SortSpeedTrialOrder();
				race.SpeedTrialClockVisible = false;
				
				bool bAnyOnCurrentLeg = false;
				
				float firstamount = orderedYachts[0].contr.currentLegDistToMark;



				
				for (int i = 0; i < orderedYachts.Length; i++){

					if (orderedYachts[i].contr.HasSpeedTrialTime){

						


						string dispValue = "+"+Mathf.Round(orderedYachts[i].contr.currentLegDistToMark - firstamount)+"m";


						if (orderedYachts[i].contr.ourUILegendEntry == null){

							bRequestPopulate = true;

						}else {

							if (!orderedYachts[i].contr.ourUILegendEntry.placingIs(i+1)) repositionNow = true;
							
							orderedYachts[i].contr.ourUILegendEntry.setvalues(i+1, orderedYachts[i].contr.teamName, orderedYachts[i].contr.legendHover, dispValue, orderedYachts[i].contr.colour, 1.0f, orderedYachts[i]);			
					

						}


						bAnyOnCurrentLeg = (orderedYachts[i].contr.getCurrentLeg() == race.currentLeg);


					
					

					}
					
				}


				if (repositionNow) {

					repositionNow = false;

					for (int i = 0; i < orderedYachts.Length; i++){

						orderedYachts[i].contr.ourUILegendEntry.setPlacing(i);

					}


				} 




				
			}
			else if (bDisplayTimes){
				YachtWrapper[] 	orderedYachts = race.SortRankingDataOrder();

				float firstGap = orderedYachts[0].contr.currentLegDistToMark;
				float firstPrev = orderedYachts[0].contr.currentLegDistToPrevMark;
				int firstLeg = orderedYachts[0].contr.getCurrentLeg();
								
				for (int i = 0; i < orderedYachts.Length; i++){
					
					float amount = Mathf.Round(orderedYachts[i].contr.currentLegDistToMark - firstGap);
					if (firstLeg > orderedYachts[i].contr.getCurrentLeg() ){
						amount = Mathf.Round(orderedYachts[i].contr.currentLegDistToMark + firstPrev);
					}
					string dispValue = "+"+amount+"m";
					
					if (StateController.Instance.getRaceElapsedTime() < 0.0f){
						amount = 0.0f;
					}
					
					if ((amount == 0) || (i == 0) ){

						dispValue = string.Empty;

					}


					if (orderedYachts[i].contr.ourUILegendEntry == null){
						
						bRequestPopulate = true;
						
					}else {

						
						if (!orderedYachts[i].contr.ourUILegendEntry.placingIs(i+1)) repositionNow = true;


						orderedYachts[i].contr.ourUILegendEntry.setvalues(i+1, orderedYachts[i].contr.teamName,  orderedYachts[i].contr.legendHover,  dispValue, orderedYachts[i].contr.colour, 1.0f, orderedYachts[i]);			
					}

				}

				if (repositionNow) {

					repositionNow = false;

					for (int i = 0; i < orderedYachts.Length; i++){

						orderedYachts[i].contr.ourUILegendEntry.setPlacing(i);

					}



				}


			}
			else {
			
				YachtWrapper[] 	orderedYachts = race.sortMarkRoundingOrder();
				
						
				
				
				
				
				for (int i = 0; i < orderedYachts.Length; i++){
					
					string dispValue = string.Empty;
					float alpha = 1.0f;					
					
					if (orderedYachts[i].contr.getCurrentLeg() != race.currentLeg){

						
						alpha = 0.66f;
						
						dispValue = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getDeltaTimeFromMark((race.currentLeg-1), race.RaceTimeLink.raceTime));
						
					}else {
						
						dispValue = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getDeltaTimeFromMark((race.currentLeg-1), orderedYachts[i].contr.getMarkTime((race.currentLeg-1))));
						
					}
					
					if (i == 0){
						dispValue = string.Empty;
					}
					
					
					if (orderedYachts[i].contr.ourUILegendEntry == null){
						
						bRequestPopulate = true;
						
					}
					else {

						if (!orderedYachts[i].contr.ourUILegendEntry.placingIs(i+1)) repositionNow = true;

						orderedYachts[i].contr.ourUILegendEntry.setvalues(i+1, orderedYachts[i].contr.teamName,  orderedYachts[i].contr.legendHover,  dispValue, orderedYachts[i].contr.colour, alpha, orderedYachts[i]);			
					}
				}

				if (repositionNow) {
					
					repositionNow = false;
					
					for (int i = 0; i < orderedYachts.Length; i++){
						
						orderedYachts[i].contr.ourUILegendEntry.setPlacing(i);
						
					}
					
					
					
				}
				
				
			}
			
		}
		else {
			for (int i = 0; i < race.Yachts.Count; i++){
				race.Yachts[i].contr.ourUILegendEntry.setvalues(i+1, race.Yachts[i].contr.teamName,  race.Yachts[i].contr.legendHover, string.Empty, race.Yachts[i].contr.colour, 1.0f, race.Yachts[i]);
			}
		}

	}



	private void handleLegendLogic(){
		
		
		// Only race statuses other than 2 and 3 rank yachts. For 2 and 3 every yacht is listed in
		// race.Yachts order with a blank value, and each must already have an entry.
		if ((race.raceStatus != 3) && (race.raceStatus != 2)){
			
			
			
			
			// Speed trials rank by SortSpeedTrialOrder and hide the speed-trial clock. Each yacht
			// with a speed-trial time shows its rounded currentLegDistToMark minus the first's:
			// 185.4 against 120 gives +65m. Yachts without a time are left unchanged.
			if (race.speedTrials){


				YachtWrapper[] 	orderedYachts = race.SortSpeedTrialOrder();
				race.SpeedTrialClockVisible = false;
				
				bool bAnyOnCurrentLeg = false;
				
				float firstamount = orderedYachts[0].contr.currentLegDistToMark;
				
				for (int i = 0; i < orderedYachts.Length; i++){

					if (orderedYachts[i].contr.HasSpeedTrialTime){

						
						float amount = Mathf.Round(orderedYachts[i].contr.currentLegDistToMark - firstamount);
						
						string dispValue = "+"+amount+"m";
						
						
						// A missing entry only requests a populate pass, so the yacht gets its
						// values on a later frame.
						if (orderedYachts[i].contr.ourUILegendEntry == null){
							
							bRequestPopulate = true;
							
						}else {

							// placingIs compares against the place stored by the last setvalues or
							// setPlacing. Any mismatch reorders all entries after the loop.
							if (!orderedYachts[i].contr.ourUILegendEntry.placingIs(i+1)) repositionNow = true;
							
							orderedYachts[i].contr.ourUILegendEntry.setvalues(i+1, orderedYachts[i].contr.teamName, orderedYachts[i].contr.legendHover, dispValue, orderedYachts[i].contr.colour, 1.0f, orderedYachts[i]);			
					

						}


						bAnyOnCurrentLeg = (orderedYachts[i].contr.getCurrentLeg() == race.currentLeg);


					
					

					}
					
				}
				
				// setPlacing(i) sets sibling index i and stores place i+1, so the child order
				// matches the rank.
				if (repositionNow) {
					
					repositionNow = false;
					
					for (int i = 0; i < orderedYachts.Length; i++){
						
						orderedYachts[i].contr.ourUILegendEntry.setPlacing(i);
						
					}
					
					
					
				} 
				
				
				
				
			}
			else if (bDisplayTimes){
				
				// Metre gaps here use race.Yachts in list order, so Yachts[0] is the reference and
				// list position is the shown place.
				float firstamount = race.Yachts[0].contr.currentLegDistToMark;
				float firstPrev = race.Yachts[0].contr.currentLegDistToPrevMark;
				int firstLeg = race.Yachts[0].contr.getCurrentLeg();
				

				for (int i = 0; i < race.Yachts.Count; i++){
					
					float amount = Mathf.Round(race.Yachts[i].contr.currentLegDistToMark - firstamount);
					// A yacht on an earlier leg than Yachts[0] shows its own distance to its mark
					// plus Yachts[0]'s currentLegDistToPrevMark: 250 m and 40 m give +290m.
					if (firstLeg > race.Yachts[i].contr.getCurrentLeg() ){
						amount = Mathf.Round(race.Yachts[i].contr.currentLegDistToMark + firstPrev);
					}
					string dispValue = "+"+amount+"m";
					
					// Before the start the text is still built, but zeroing amount makes the next
					// check blank it. The first row is always blank.
					if (StateController.Instance.getRaceElapsedTime() < 0.0f){
						amount = 0.0f;
					}
					
					if ((amount == 0) || (i == 0) ){

						dispValue = string.Empty;

					}


					if (race.Yachts[i].contr.ourUILegendEntry == null){
						
						bRequestPopulate = true;
						
					}else {

						
						if (!race.Yachts[i].contr.ourUILegendEntry.placingIs(i+1)) repositionNow = true;


						race.Yachts[i].contr.ourUILegendEntry.setvalues(i+1, race.Yachts[i].contr.teamName,  race.Yachts[i].contr.legendHover,  dispValue, race.Yachts[i].contr.colour, 1.0f, race.Yachts[i]);			
					}

				}

				if (repositionNow) {

					repositionNow = false;

					for (int i = 0; i < race.Yachts.Count; i++){

						race.Yachts[i].contr.ourUILegendEntry.setPlacing(i);

					}



				}
				
				
			}
			else {
			
				// Time gaps are ranked by sortMarkRoundingOrder. A yacht not on the current leg is
				// dimmed to 0.66 and gets getDeltaTimeFromMark for mark index currentLeg-1 against
				// the race time. A yacht on the current leg gets it against its own getMarkTime,
				// and both are formatted by minSecsToStr.
				YachtWrapper[] 	orderedYachts = race.sortMarkRoundingOrder();
				
						
				
				
				
				
				for (int i = 0; i < orderedYachts.Length; i++){
					
					string dispValue = string.Empty;
					float alpha = 1.0f;					
					
					if (orderedYachts[i].contr.getCurrentLeg() != race.currentLeg){

						
						alpha = 0.66f;
						
						dispValue = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getDeltaTimeFromMark((race.currentLeg-1), race.RaceTimeLink.raceTime));
						
					}else {
						
						dispValue = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getDeltaTimeFromMark((race.currentLeg-1), orderedYachts[i].contr.getMarkTime((race.currentLeg-1))));
						
					}
					
					if (i == 0){
						dispValue = string.Empty;
					}
					
					
					if (orderedYachts[i].contr.ourUILegendEntry == null){
						
						bRequestPopulate = true;
						
					}
					else {

						if (!orderedYachts[i].contr.ourUILegendEntry.placingIs(i+1)) repositionNow = true;

						orderedYachts[i].contr.ourUILegendEntry.setvalues(i+1, orderedYachts[i].contr.teamName,  orderedYachts[i].contr.legendHover,  dispValue, orderedYachts[i].contr.colour, alpha, orderedYachts[i]);			
					}
				}

				if (repositionNow) {
					
					repositionNow = false;
					
					for (int i = 0; i < orderedYachts.Length; i++){
						
						orderedYachts[i].contr.ourUILegendEntry.setPlacing(i);
						
					}
					
					
					
				}
				
				
			}
			
		}
		else {
			for (int i = 0; i < race.Yachts.Count; i++){
				race.Yachts[i].contr.ourUILegendEntry.setvalues(i+1, race.Yachts[i].contr.teamName,  race.Yachts[i].contr.legendHover, string.Empty, race.Yachts[i].contr.colour, 1.0f, race.Yachts[i]);
			}
		}
		

		
	}
	


}
