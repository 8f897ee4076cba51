/*
 * Drives race playback. Each frame Update highlights the transport button matching
 * currentPlayBackMode, and the other methods change that mode and write a speed from timeSteps
 * into the active yacht race's raceTimeScale. currentTimeStep is a signed index: above 1 is fast
 * forward, exactly 1 is play, below 1 is rewind, and its absolute value picks the table entry. The
 * skip methods pick a leg boundary from the current leg and its progress, then hand it to
 * stateLink.
 */
using UnityEngine;

public class NGUI_TimeControl : NGUI_Base {
	public int[] timeSteps = new int[]{1,2,4,8,16,32,64,128,256};
	public int currentTimeStep = 1;
	public enum ePlayBackMode{PLAY,STOP,FFWD,FBWD};
	public ePlayBackMode currentPlayBackMode = ePlayBackMode.PLAY;
	public GameObject 		stopButton;
	public GameObject 		playButton;
	public GameObject 		fastForwardButton;
	public GameObject 		fastRewindButton;
	public GameObject 		stopButtonActive;
	public GameObject 		playButtonActive;
	public GameObject 		fastForwardButtonActive;
	public GameObject 		fastRewindButtonActive;
	
	public float 			FFFB_SPEED = 1f;
	public float 			FFFB_INC = 1f;
	private float			ffFactor;
	private void Update() {
		// For each pair exactly one object is active: the highlighted variant when its mode is
		// current, the plain button otherwise.
		playButton.SetActive(!(currentPlayBackMode == ePlayBackMode.PLAY));
		playButtonActive.SetActive(currentPlayBackMode == ePlayBackMode.PLAY);

		stopButton.SetActive(!(currentPlayBackMode == ePlayBackMode.STOP));
		stopButtonActive.SetActive(currentPlayBackMode == ePlayBackMode.STOP);

		fastForwardButton.SetActive(!(currentPlayBackMode == ePlayBackMode.FFWD));
		fastForwardButtonActive.SetActive(currentPlayBackMode == ePlayBackMode.FFWD);

		fastRewindButton.SetActive(!(currentPlayBackMode == ePlayBackMode.FBWD));
		fastRewindButtonActive.SetActive(currentPlayBackMode == ePlayBackMode.FBWD);
	}
	
	protected void setPlay() {
		currentPlayBackMode = ePlayBackMode.PLAY;
		currentTimeStep = 0;
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
		FFFB_SPEED = 1f;
	}
	
	protected void setStop() {
		currentPlayBackMode = ePlayBackMode.STOP;
		currentTimeStep = 1;
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
	}
	
	protected void rewind() {
		stateLink.rewind();
		currentPlayBackMode = ePlayBackMode.PLAY;
		currentTimeStep = 1;
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
	}

	private void skipForward() {
		int thisLeg = stateLink.getCurrentLeg();
		// Late in a leg while rewinding, the target moves on one leg. Example: leg 3 at progress
		// 0.8 in FBWD with 5 legs gives 4, so the playhead jumps to the end of leg 4.
		if(stateLink.getLegProg() > .75f && currentPlayBackMode == ePlayBackMode.FBWD) {
			thisLeg++;
		}
		// Legs before the last jump to their end, the last leg goes to the race finish, and any
		// higher number calls end().
		if(thisLeg < stateLink.numLegs()) {
			jumpToEndOfLeg(thisLeg);
		} else if (thisLeg == stateLink.numLegs()) {
			toRaceFinish();
		} else {
			end ();
		}
	}

	private void skipBackwards() {
		int thisLeg = stateLink.getCurrentLeg();
		// Early in a leg, unless rewinding, the target drops back one leg. Example: leg 3 at 0.1
		// while playing becomes 2 and jumps to the end of leg 1; leg 1 at 0.1 becomes 0 and falls
		// through to rewind().
		if(stateLink.getLegProg() < .25f && currentPlayBackMode != ePlayBackMode.FBWD) {
			thisLeg--;
		}
		if(thisLeg > 1) {
			jumpToEndOfLeg(thisLeg -1);
		} else if (thisLeg == 1) {
			rewindStart();
		} else {
			rewind();
		}
	}

	protected void rewindStart() {
		stateLink.rewindStart();
	}
	
	protected void jumpToEndOfLeg(int leg) {
		stateLink.jumpToEndOfLeg(leg);
	}

	protected void toRaceFinish() {
		stateLink.toRaceFinish();
	}

	protected void end() {
		stateLink.end();
		currentPlayBackMode = ePlayBackMode.PLAY;
		// Writes scale 1 directly and leaves currentTimeStep unchanged.
		StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = 1f;
	}

	/// <summary>
	/// Steps up one table entry, capped at the last index. From -3 the next step is -2, giving
	/// rewind scale 4, so it walks back through the rewind speeds toward zero.
	/// </summary>
	protected void setFastForward() {
		currentTimeStep ++;

		if(currentTimeStep > timeSteps.Length-1) {
			currentTimeStep = timeSteps.Length-1;
		}
		if(currentTimeStep > 0) {
			StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
		} else {
			StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[Mathf.Abs(currentTimeStep)];
		}
		if(currentTimeStep == 1) {
			currentPlayBackMode = ePlayBackMode.PLAY;
		} else if(currentTimeStep > 1) {
			currentPlayBackMode = ePlayBackMode.FFWD;
		} else if(currentTimeStep < 1) {
			currentPlayBackMode = ePlayBackMode.FBWD;
		}


	}
	
	protected void setFastRewind() {
		currentTimeStep --;

		// The lower bound -(Length-1), -8 for the default table, mirrors the upper clamp in
		// setFastForward.
		if(currentTimeStep < -timeSteps.Length+1) {
			currentTimeStep = -(timeSteps.Length-1);
		}
		// Steps of zero and below read the table by absolute value, so step -2 runs at the same
		// scale as step 2; the sign is not passed to raceTimeScale.
		if(currentTimeStep > 0) {
			StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[currentTimeStep];
		} else {
			StateController.Instance.getActiveYachtRace().RaceTimeLink.raceTimeScale = timeSteps[Mathf.Abs (currentTimeStep)];
		}
		// The mode follows from the step alone, so from step 1 one press gives step 0, scale
		// timeSteps[0] and FBWD.
		if(currentTimeStep == 1) {
			currentPlayBackMode = ePlayBackMode.PLAY;
		} else if(currentTimeStep > 1) {
			currentPlayBackMode = ePlayBackMode.FFWD;
		} else if(currentTimeStep < 1) {
			currentPlayBackMode = ePlayBackMode.FBWD;
		}
	}
}
