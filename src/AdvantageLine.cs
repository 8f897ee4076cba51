using UnityEngine; 								
using System.Collections;

public class AdvLineState{
	public int state; 	// state of the advantage line
	public float time; 	// time in the race of the advLineState
	
	public AdvLineState(int state, float time){
		this.state = state;
		this.time  = time;
	}
}
// arraylist of advlinestates
class AdvLineStates : System.Collections.ArrayList{
	public AdvLineStates() {}
	
	// add a state
	public void addState(AdvLineState als){
		Add (als);
	}
	
	// return adv state for given time
	public int getState(float time){
		// Without any states the line is in state 0.
		if (Count == 0)
			return 0;
		
		AdvLineState als = new AdvLineState(0, 0.0f);
		// Picks the last added state whose time is strictly before the query; order of adding
		// matters, and times before all entries give 0.
		foreach (AdvLineState advLineState in this){
			if (time > advLineState.time)
				als = advLineState;
		}
		return als.state;
	}
	
}

public class AdvantageLine {
}
