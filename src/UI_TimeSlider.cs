/*
 * Shows a race timeline slider while the StateController is running a non-speed-trial active race,
 * and hides the marker system otherwise. Update rebuilds one clickable marker per leg boundary
 * when the leg count changes, and each click jumps the race to that boundary. RaceProgress, a 0..1
 * fraction, comes from the controller each frame unless the user holds the slider, and
 * pushSliderTime maps a dragged position back into a race time. numLegs is shared state:
 * setRaceProgress and pushSliderTime refresh it, and Update uses it to size the markers.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TimeSlider : MonoBehaviour {

	public GameObject timeMarkerSystem, timeMarkerBase, timeMarker_Prefab, legMarker_Prefab;

	public GameObject[] timeMarkerArray;

	public UI_SelectHandler sliderSelect;

	public Slider timeSlider;

	/// <summary>
	/// Stays 0 until setRaceProgress or pushSliderTime reads it, and Update builds no markers while
	/// it is 0.
	/// </summary>
	private int numLegs;
	private int maxLegs = 10;

	private float LegWidth;

	public float barWidth = 300.0f, buttonWidth = 6.0f;
	private Vector3 markerStart = new Vector3( 0, -12.0f, 0);
	private Vector3 markerEnd = new Vector3(432.0f, -12.0f, 0);

	/// <summary>
	/// Fraction of the whole race, 0..1, written to timeSlider.value each frame.
	/// </summary>
	private float RaceProgress;

	private bool bMovePause;

	/// <summary>
	/// Marker index 0 is the start and index numLegs is the finish; any other index jumps to the
	/// end of that leg.
	/// </summary>
	void timeLineButton(int thisButton ) {
		Debug.Log("Time Line Set: " + thisButton);
		if(thisButton == StateController.Instance.numLegs()) StateController.Instance.toRaceFinish();
		else if (thisButton == 0) StateController.Instance.rewindStart();
		else StateController.Instance.jumpToEndOfLeg(thisButton);
	}

	void Start() {
		// Replaces any inspector value with the handler on the slider's own object.
		sliderSelect = timeSlider.gameObject.GetComponent<UI_SelectHandler>();

	}

	public void snapLeg(string thisNumber) {
		// int.Parse throws on text that is not a number; the marker listeners always pass
		// i.ToString().
		timeLineButton(int.Parse(thisNumber));
	}

	public void getClick() {
		Debug.Log("Got Click");
	}

	// Update is called once per frame
	void Update () {
		// The first test relies on Unity's object-to-bool check, so it fails when there is no
		// controller instance.
		if(StateController.Instance && StateController.Instance.getStatus() == StateController.rpStateControllerState.RUNNING && StateController.Instance.IsSpeedTrial()==false && StateController.Instance.HasActiveYachtRace() ) {
			timeMarkerSystem.SetActive(true);

			// Rebuilds only when the marker count differs from numLegs+1. Example: 4 legs needs 5
			// markers, labelled S, 1, 2, 3 and F.
			if(timeMarkerArray.Length!=(numLegs+1) && numLegs!=0) {
				/// Dispose ///
				if(timeMarkerArray != null) foreach( GameObject oldMarker in timeMarkerArray) Destroy(oldMarker);
				timeMarkerArray = new GameObject [numLegs+1];

				for(int  i=0; i<(numLegs+1); i++) {
					GameObject newButton;
					// The start and finish use timeMarker_Prefab, and the interim legs use
					// legMarker_Prefab.
					if(i != 0 && i!=numLegs) newButton = (GameObject)Instantiate( legMarker_Prefab, timeMarkerBase.transform.position, timeMarkerBase.transform.rotation );
					else newButton = (GameObject)Instantiate( timeMarker_Prefab, timeMarkerBase.transform.position, timeMarkerBase.transform.rotation );

					newButton.transform.SetParent(timeMarkerBase.transform);
					// Resets the scale after parenting so the marker is not scaled by the canvas
					// hierarchy.
					newButton.transform.localScale = Vector3.one;

					Text legNames = newButton.GetComponentInChildren<Text>();
					if(i==0) legNames.text = "S";
					else if(i==numLegs) legNames.text = "F";
					else legNames.text = string.Empty + i;

					/// The Button ########## 
					Button buttonFunction = newButton.GetComponent<Button>();
					// A for-loop variable is shared by all iterations, so each listener captures
					// its own copy instead of i.
					string legCall = i.ToString();
					// Drops any listeners carried over from the prefab before adding the jump.
					buttonFunction.onClick.RemoveAllListeners();
					buttonFunction.onClick.AddListener(() => {
						snapLeg(legCall);
					});
					/// #################### 

					timeMarkerArray[i] = newButton;

				}
				HorizontalLayoutGroup thisLayout = timeMarkerBase.GetComponent<HorizontalLayoutGroup>();
				// Example: with the defaults 300 and 6 and 4 legs, the spacing is (300 - 24) / 4 =
				// 69.
				thisLayout.spacing = (barWidth - (buttonWidth*numLegs)) / (numLegs ) ;

			}

			// While the slider is held, progress is not recomputed, so the value the drag set
			// through pushSliderTime is kept.
			if(sliderSelect.IsSelected==false) setRaceProgress();
			timeSlider.value = RaceProgress;

		} else {
			timeMarkerSystem.SetActive(false);
		}
	}


	/// <summary>
	/// A live race with a valid next mark uses the leg progress from the controller; other races
	/// use time since the last mark over the span between marks. Example: 4 legs, leg 2, progress
	/// 0.5 gives 1/4 + 0.5/4 = 0.375.
	/// </summary>
	void setRaceProgress() {
		numLegs = StateController.Instance.numLegs();
		if(StateController.Instance.isLive() && StateController.Instance.nextMarkValid()  ) {
			if(numLegs!=0 && StateController.Instance.getCurrentLeg()>0 ) { 
				// Completed legs give the whole-leg part; leg numbers are counted from 1.
				RaceProgress = Mathf.Clamp01( (float) (StateController.Instance.getCurrentLeg()-1) / (float)numLegs);
				RaceProgress = RaceProgress + ( StateController.Instance.getLegProg() / (numLegs) );
				RaceProgress = Mathf.Clamp01(RaceProgress);
			}
			else RaceProgress = 0.0f;

		} else {
			if(numLegs != 0 && StateController.Instance.getCurrentLeg()>0 ) {
				RaceProgress = Mathf.Clamp01( (float)(StateController.Instance.getCurrentLeg()-1) / (float)numLegs) ;
				// Example: 30 s since the last mark and 120 s between marks is 0.25 of a leg,
				// which adds 0.25/numLegs.
				RaceProgress = RaceProgress + ( ( StateController.Instance.getTimeSinceLastMark() / ( StateController.Instance.getTimeAtNextMark() - StateController.Instance.getTimeAtPreviousMark() ) ) / (numLegs)  );
				RaceProgress = Mathf.Clamp01(RaceProgress);
			}
			else RaceProgress = 0.0f;


		}
	}

	public void pushSliderTime(float sliderIntendedPosition) {
		// Acts only during a drag, so setting the value from code does not move the race.
		if(sliderSelect.IsSelected == false) return;
		numLegs = StateController.Instance.numLegs();

		if(StateController.Instance.isLive()) {
			// Example: 4 legs at position 0.6 gives 2.4, so index 2 and fraction 0.4.
			int legIndex = Mathf.FloorToInt(  sliderIntendedPosition * numLegs  );
			float legFraction = sliderIntendedPosition * numLegs  - legIndex;
			float targetTime = StateController.Instance.getRaceTime();

			// If the next mark has a time, it interpolates between the two mark times. If only the
			// current mark has one, the leg length is estimated from elapsed time and progress. If
			// neither has one, the target stays at the current race time.
			if(StateController.Instance.thisMarkSet(legIndex+1) ) {
				//************** UP TO THE NEXT 
				float timeAtThisMark = Mathf.Lerp( StateController.Instance.getTimeAtMark(legIndex) , StateController.Instance.getTimeAtMark(legIndex+1) ,  legFraction );
				// Mark times are converted to a time measured from the race start before being
				// passed to toTime.
				targetTime = timeAtThisMark - StateController.Instance.getRaceStartTime();
			} else if(StateController.Instance.thisMarkSet(legIndex+0) ) {
				// Example: 60 s since the mark at progress 0.5 gives an estimated leg of 120 s.
				float legDuration = (StateController.Instance.getRaceMaxTime() - StateController.Instance.getTimeAtMark(legIndex) ) / StateController.Instance.getActiveLegProg();

				float timeAtInterimMark = StateController.Instance.getTimeAtMark(legIndex) + legDuration;
				float timeAtThisMark = Mathf.Lerp( StateController.Instance.getTimeAtMark(legIndex) , timeAtInterimMark ,  legFraction );
				// Below 5% progress the estimate is unreliable, so the target snaps to the mark
				// itself.
				if(StateController.Instance.getActiveLegProg()<0.05f) timeAtThisMark = StateController.Instance.getTimeAtMark(legIndex);
				targetTime = timeAtThisMark - StateController.Instance.getRaceStartTime();
			}


			StateController.Instance.toTime( targetTime );

			// Taken straight from the slider so the handle does not jump back before the next
			// computed value.
			RaceProgress = sliderIntendedPosition;

		} else {
			int legIndex = Mathf.FloorToInt(  sliderIntendedPosition * numLegs  );
			float legFraction = sliderIntendedPosition * numLegs  - legIndex;

			// A race that is not live is assumed to have a time for every mark, so it always
			// interpolates between the two.
			float timeAtThisMark = Mathf.Lerp( StateController.Instance.getTimeAtMark(legIndex) , StateController.Instance.getTimeAtMark(legIndex+1) ,  legFraction );

			StateController.Instance.toTime( timeAtThisMark - StateController.Instance.getRaceStartTime());

			RaceProgress = sliderIntendedPosition;
		}



	}
}
