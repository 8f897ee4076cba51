/*
 * Shows a race timeline with a clickable marker at each leg boundary and a slider that follows or
 * sets race progress. While the StateController runs a non-speed-trial race with an active yacht
 * race, Update rebuilds the markers when the leg count changes and calls UpdateLegBar; otherwise
 * the marker system is hidden. UpdateLegBar turns leg and leg progress into a 0 to 1 slider value,
 * or, while the slide bar is held, turns the slider value back into a race time and seeks there.
 */
using UnityEngine;

public class NGUI_TimeSlider : NGUI_Base {
	int 			numLegs;
	float	 		LegWidth;
	float 			RaceProgress;
	
	int 			maxLegs = 10;
	
	public GameObject 	timeMarkerSystem;
	public GameObject 	timeMarker_Prefab;
	public GameObject[] timeMarkerArray;
	
	Vector3 		markerStart = new Vector3(0,-12,0);
	Vector3 		markerEnd = new Vector3(432,-12,0);
	
	public NGUI_ButtonPressed slideBarToggle;
	
	public UISlider		timeSlider;
	
	/// <summary>
	/// Button 0 is the start marker and button numLegs the finish; every other number jumps to the
	/// end of that leg.
	/// </summary>
	private void timeLineButton(int thisButton) {
		Debug.Log("Time Line Set: "+thisButton);
		if(thisButton == StateController.Instance.numLegs()) {
			StateController.Instance.toRaceFinish();
		} else if ( thisButton == 0) {
			StateController.Instance.rewindStart();
		} else {
			StateController.Instance.jumpToEndOfLeg(thisButton);
		}
	}
	
	
	private void Update()
	{
		if(StateController.Instance && StateController.Instance.getStatus()==StateController.rpStateControllerState.RUNNING && !StateController.Instance.IsSpeedTrial() && StateController.Instance.HasActiveYachtRace()) {
				timeMarkerSystem.SetActive(true);
				// numLegs is refreshed in UpdateLegBar after this check, so markers appear one
				// frame after the count is known, and a zero count builds none. With 4 legs, 5
				// markers sit at x 0, 108, 216, 324 and 432, labelled S, 1, 2, 3, F.
				if(timeMarkerArray.Length != numLegs+1 && numLegs != 0) {
					if(timeMarkerArray != null) {
						foreach(GameObject oldMarker in timeMarkerArray) {
							Destroy(oldMarker);
						}
					}
					timeMarkerArray = new GameObject[numLegs+1];
					for(int i=0; i<numLegs+1; i++) {
						GameObject thisMarker = (GameObject)Instantiate(timeMarker_Prefab, timeMarkerSystem.transform.position, timeMarkerSystem.transform.rotation);
						thisMarker.transform.parent = timeMarkerSystem.transform;
						thisMarker.transform.localPosition = Vector3.Lerp(markerStart,markerEnd, (float)i/(float)numLegs);
						thisMarker.transform.localScale = Vector3.one;
						thisMarker.layer = LayerMask.NameToLayer("NGUI_Leaderboard");
						NGUI_TimeButton thistimeButton = thisMarker.GetComponent<NGUI_TimeButton>();
						if(i==0) {
							thistimeButton.setLabel("S");
						} else if(i == numLegs) {
							thistimeButton.setLabel("F");
						} else {
							thistimeButton.setLabel(""+i);
						}
						// Each marker reports its index back to this object, which handles it in
						// timeLineButton.
						thistimeButton.target 		= gameObject;
						thistimeButton.buttonNumber = i;
						timeMarkerArray[i] = thisMarker;
					}
				}
				UpdateLegBar();
				
				// Show current event time value
				timeSlider.sliderValue = RaceProgress;
			} else {
				timeMarkerSystem.SetActive(false);
			}
		
	}
	
	void UpdateLegBar() {
		numLegs = StateController.Instance.numLegs();
		if(!slideBarToggle.bIsPressed()) {
			if(StateController.Instance.isLive() && StateController.Instance.nextMarkValid()) {
				if(numLegs != 0 && StateController.Instance.getCurrentLeg() > 0) {
					// Completed legs plus a fraction of the current one: leg 3 of 4 at progress
					// 0.5 gives 2/4 + 0.5/4 = 0.625.
					RaceProgress = Mathf.Clamp01((float)(StateController.Instance.getCurrentLeg()-1)/(float)numLegs);
					RaceProgress += StateController.Instance.getLegProg()/(float)(numLegs);
					RaceProgress = Mathf.Clamp01(RaceProgress);
				} else {
					RaceProgress = 0f;
				}
			} else {
				if(numLegs != 0 && StateController.Instance.getCurrentLeg() > 0) {
					RaceProgress = Mathf.Clamp01((float)(StateController.Instance.getCurrentLeg()-1)/(float)numLegs);
					// Outside live mode the fraction is the time since the last mark over the gap
					// between the previous and next marks; 30 s into a 120 s leg adds
					// 0.25/numLegs.
					RaceProgress += StateController.Instance.getTimeSinceLastMark()/(StateController.Instance.getTimeAtNextMark()-StateController.Instance.getTimeAtPreviousMark())/(float)(numLegs);
					RaceProgress = Mathf.Clamp01(RaceProgress);
				} else {
					RaceProgress = 0f;
				}
			}
		
		} else {
			float sliderValue = timeSlider.sliderValue;
			if(StateController.Instance.isLive()) {
					// Inverts the progress formula: slider 0.625 with 4 legs gives leg index 2 and
					// fraction 0.5, and the time is interpolated between mark 2 and mark 3.
					float matchedLegNumber = Mathf.FloorToInt(sliderValue*numLegs);
					float matchedRaceProg = (sliderValue*numLegs)-matchedLegNumber;
				
					float newRaceTime = StateController.Instance.getRaceTime();
					if(StateController.Instance.thisMarkSet(Mathf.RoundToInt(matchedLegNumber+1))) {
						float estimatedTimeToMark = Mathf.Lerp(StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber)), StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber+1)), matchedRaceProg);
						newRaceTime = estimatedTimeToMark-StateController.Instance.getRaceStartTime();
					} else {
						// Without the next mark, the leg's end is extrapolated as the mark time
						// plus (getRaceMaxTime minus the mark time) divided by active leg
						// progress; below 5% progress the mark time itself is used. If neither
						// mark is set, the current race time is kept.
						if(StateController.Instance.thisMarkSet(Mathf.RoundToInt(matchedLegNumber))) {
							float timeToConclusion = (StateController.Instance.getRaceMaxTime()-StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber)))/StateController.Instance.getActiveLegProg();
							float estimatedRaceEndTime = StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber))+timeToConclusion;
							float estimatedTimeToMark = Mathf.Lerp(StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber)), estimatedRaceEndTime, matchedRaceProg);
							if(StateController.Instance.getActiveLegProg() < .05f) {
								estimatedTimeToMark = StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber));
							}
							newRaceTime = estimatedTimeToMark-StateController.Instance.getRaceStartTime();
						}
					}
					StateController.Instance.toTime(newRaceTime);
					RaceProgress = sliderValue;
			} else {
					float matchedLegNumber = Mathf.FloorToInt(sliderValue*numLegs);
					float matchedRaceProg = (sliderValue*numLegs)-matchedLegNumber;
				
					// Interpolates between marks without the thisMarkSet checks of the live
					// branch; toTime receives a time relative to race start.
					float estimatedTimeToMark = Mathf.Lerp(StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber)), StateController.Instance.getTimeAtMark(Mathf.RoundToInt(matchedLegNumber+1)), matchedRaceProg);	
					StateController.Instance.toTime(estimatedTimeToMark-StateController.Instance.getRaceStartTime());
					RaceProgress = sliderValue;
			}
		}
	}
}
