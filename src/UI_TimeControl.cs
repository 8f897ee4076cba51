/*
 * Tracks a playback mode and an index into timeSteps, and turns the two into a scale that it
 * writes to the active race's RaceTimeLink.raceTimeScale. Each frame the mode is mirrored into
 * four state buttons. The skip, step, jump and end methods pass through to
 * StateController.Instance, and several of them first reset the mode and index. Every path that
 * sets a scale needs StateController.Instance to have an active yacht race.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TimeControl : MonoBehaviour {

	public enum ePlayBackMode { PLAY, STOP, FFWD, FBWD };

	public ePlayBackMode currentPlayBackMode;

	/// <summary>
	/// Update sets bState on each of these four buttons every frame, so they must all be assigned.
	/// </summary>
	public UI_StateButton playButton;
	public UI_StateButton stopButton;
	public UI_StateButton fastForwardButton;
	public UI_StateButton fastRewindButton;

	private float ffFactor;

	/// <summary>
	/// Indexed by currentTimeStep: positive indices are used as they are, and negative ones by
	/// their absolute value, so the index ranges from -(Length-1) to Length-1. With the nine
	/// defaults that is -8..8, and the scale runs from 1 to 256.
	/// </summary>
	public int[] timeSteps = {1, 2, 4, 8, 16, 32, 64, 128, 256};

	/// <summary>
	/// Read as a mode by the fast methods: 1 gives PLAY, above 1 gives FFWD, and below 1 (zero
	/// included) gives FBWD.
	/// </summary>
	public int currentTimeStep = 1;

	public float FFFB_SPEED = 1.0f;
	public float FFFB_INC = 1.0f;


	/// <summary>
	/// Exactly one of the four buttons ends up true, because the mode has one value at a time.
	/// </summary>
	void Update() {
		playButton.bState = currentPlayBackMode==ePlayBackMode.PLAY;
		stopButton.bState = currentPlayBackMode==ePlayBackMode.STOP;
		fastForwardButton.bState = currentPlayBackMode==ePlayBackMode.FFWD;
		fastRewindButton.bState = currentPlayBackMode==ePlayBackMode.FBWD;
	}

	/// <summary>
	/// Toggles between play and stop.
	/// </summary>
	public void setPlayStop() {
		if (currentPlayBackMode == ePlayBackMode.PLAY) {
			setStop();
		} else {
			setPlay();
		}
	}

	public void setPlay() {
		currentPlayBackMode = ePlayBackMode.PLAY;
		// Index 0 gives timeSteps[0], a scale of 1.
		currentTimeStep = 0;
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
		FFFB_SPEED = 1.0f;
	}

	public void setStop() {
		currentPlayBackMode = ePlayBackMode.STOP;
		// Index 1 gives timeSteps[1], a scale of 2 with the defaults.
		currentTimeStep = 1;
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
	}

	public void rewind() {
		// StateController moves the race back first, and only then are the mode and the scale
		// reset.
		StateController.Instance.rewind();
		currentPlayBackMode = ePlayBackMode.PLAY;
		currentTimeStep = 1;
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
	}


	/// <summary>
	/// Targets the current leg. While fast-rewinding past 75% of a leg it targets the next one.
	/// Below numLegs it jumps to that leg's end, at numLegs it goes to the finish, and past numLegs
	/// it calls end(). Example: 4 legs, leg 4, progress 0.8 in FBWD gives target 5, so end() runs.
	/// </summary>
	void skipForward() {
		int legToIncrementTo = StateController.Instance.getCurrentLeg();
		if(StateController.Instance.getLegProg() > 0.75f && currentPlayBackMode==ePlayBackMode.FBWD) legToIncrementTo++;
		if(legToIncrementTo < StateController.Instance.numLegs()) {
			jumpToEndOfLeg(legToIncrementTo);	
		}
		else if(legToIncrementTo == StateController.Instance.numLegs()) {
			toRaceFinish();
		}
		else  {
			end();
		}
	}

	/// <summary>
	/// Steps back a leg when less than 25% into it, unless fast-rewinding. A target above 1 jumps
	/// to the end of the leg before it, 1 goes to the start, and anything lower rewinds fully.
	/// Example: leg 3 at progress 0.1 gives target 2, so jumpToEndOfLeg(1).
	/// </summary>
	void skipBackwards() {
		int legToDecrementTo = StateController.Instance.getCurrentLeg();
		if(StateController.Instance.getLegProg() < 0.25f && currentPlayBackMode!=ePlayBackMode.FBWD) legToDecrementTo--; 
		if(legToDecrementTo>1) {
			jumpToEndOfLeg(legToDecrementTo-1);	
		}
		else if(legToDecrementTo ==1 ) {
			rewindStart();
		}
		else{
			rewind();
		}
	}

	public void rewindStart() {
		StateController.Instance.rewindStart();
	}

	public void jumpToEndOfLeg (int i) {
		StateController.Instance.jumpToEndOfLeg(i);
	}

	public void jumpToEndOfLegOffset (int i , float timeOffset) {
		StateController.Instance.jumpToEndOfLegOffset(i , timeOffset);
	}

	public void toRaceFinish() {
		StateController.Instance.toRaceFinish(); 
	}

	public void stepForward() {
		// Stops playback before jumping so the new position is not run on past.
		setStop();
		// If getTimeSinceMark for the current leg is above -2 s, it targets the next leg, clamped
		// to 0..numLegs; otherwise it targets the current leg. Either way the offset is +1 s.
		if(StateController.Instance.getTimeSinceMark(StateController.Instance.getActiveYachtRace().currentLeg)>-2.0f) jumpToEndOfLegOffset( Mathf.Clamp(StateController.Instance.getActiveYachtRace().currentLeg+1, 0, StateController.Instance.getActiveYachtRace().numLegs()), 1.0f);
		else jumpToEndOfLegOffset( StateController.Instance.getActiveYachtRace().currentLeg, 1.0f);
	}

	public void stepBack() {
		// Stops playback before jumping.
		setStop();
		// Within 2 s of the last mark it goes back two legs, otherwise one, clamped to 0..numLegs
		// with a -1 s offset. Example: leg 3 and 1.5 s since the mark gives leg 1.
		if(StateController.Instance.getTimeSinceLastMark()<2.0f) jumpToEndOfLegOffset( Mathf.Clamp(StateController.Instance.getActiveYachtRace().currentLeg-2, 0, StateController.Instance.getActiveYachtRace().numLegs()), -1.0f);
		else jumpToEndOfLegOffset( Mathf.Clamp(StateController.Instance.getActiveYachtRace().currentLeg-1, 0, StateController.Instance.getActiveYachtRace().numLegs()), -1.0f);
	}


	public void end() {
		StateController.Instance.end();
		currentPlayBackMode = ePlayBackMode.PLAY;
		// Sets the scale straight to 1 and leaves currentTimeStep as it was.
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = 1.0f;
	}	

	public void setFastForward() {
		currentTimeStep++;
		// Caps the index at the last entry, 256 with the defaults.
		if(currentTimeStep > (timeSteps.Length -1)) currentTimeStep = (timeSteps.Length -1);

		// A zero or negative index uses its absolute value, so the scale stays positive and the
		// direction is carried only by the mode.
		if(currentTimeStep>0) StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
		else StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[Mathf.Abs(currentTimeStep)];

		// Example: after setPlay the index is 0; one call makes it 1, which gives a scale of 2 in
		// PLAY mode, and a second call makes it 2, which gives a scale of 4 in FFWD.
		if(currentTimeStep == 1 ) currentPlayBackMode = ePlayBackMode.PLAY;
		else if(currentTimeStep > 1) currentPlayBackMode = ePlayBackMode.FFWD;
		else if(currentTimeStep <1 ) currentPlayBackMode = ePlayBackMode.FBWD;

	}
	public void setFastRewind() {	
		currentTimeStep--;
		// Caps the negative index at -(Length-1).
		if(currentTimeStep < -(timeSteps.Length -1)) currentTimeStep = -(timeSteps.Length -1);
		if(currentTimeStep>0) StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
		else StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[Mathf.Abs(currentTimeStep)];
		// Example: from index 1, one call gives index 0, which is FBWD with scale timeSteps[0] =
		// 1; the next gives -1, which is FBWD with scale 2.
		if(currentTimeStep == 1 ) currentPlayBackMode = ePlayBackMode.PLAY;
		else if(currentTimeStep > 1) currentPlayBackMode = ePlayBackMode.FFWD;
		else if(currentTimeStep <1 ) currentPlayBackMode = ePlayBackMode.FBWD;	
	}
}
