using UnityEngine;
using System;

/// <summary>
/// Controls passing of time of the race.
/// </summary>
public class TimeController:MonoBehaviour
{
	public float raceTime = 0.0f; // time that all yachts operate on
	public float maxTime = 0.0f; // global max time
	public float actMaxTime = 0.0f; // adjust the max time to be the actual max, with extrapolation for 1-2 seconds at the most
	public float minTime = 0.0f; // minimum time
	public float raceTimeScale = 1.0f; // multiplier during playing back. 1 is realtime, 60 is 60 times faster.
	public float raceStartTime = -1.0f; // start time of the race
	public float raceDeltaTime = 0.0f; // how much time is passing since last mesh update
	public DateTime raceStartDateAndTime;
    private Active activeLink;
	private StateController stateLink;
	public string raceStartDateTime;
    public bool keepUp; // whether racetime should go to maxtime or not
    public DateTime liveRecMaxTime; // if in live mode, this is the time stamp of the last recorded track point of all yachts. 
	public MarkRoundTimes markTimes = new MarkRoundTimes(); // time of each mark rounding for all the boats. Dynamic, as it is possible to change the leg count of a race.
	
	
	
	// GUI shiz
    private NGUI_TimeControl GUILink; // NGUI GUI
	private UI_TimeControl uGUILink; // uGUI GUI
	private float lastTime = 0.0f;
    private float deltaTime = 0.0f;
    public float timeScaleView = 1.0f; // multiplier for orbit/follow cameras - how fast they should orbit and catch up when not in full playback

	public float approxLegTime = 600.0f;

	private void Start()
    {
		activeLink = this.GetComponent<Active>();
		stateLink = GameObject.FindWithTag("Engine").GetComponent<StateController>();
		
		GameObject nGUIHolder = GameObject.FindWithTag("NGUI");
		if (nGUIHolder)
		{
			GUILink = nGUIHolder.GetComponent<NGUI_TimeControl>();
		}
		GameObject uGUIHolder = GameObject.FindWithTag("UIObject");
		if (uGUIHolder)
		{
			uGUILink = uGUIHolder.GetComponentInChildren<UI_TimeControl>();
		}
    }
	
	
	// determine which leg we're on from current time.
	public int SpeedTrialRound
	{
		get
		{
			// Starts at leg 1 and takes the highest i + 1 whose mark range holds raceTime. Once
			// past the last mark, every i matches. For example, with 6 marks the loop runs i =
			// 0..2 and returns 3.
			int currentLeg = 1;
				
			// check each range
       	    for (int i = 0; i < markTimes.marks.Length/2; i++)
            {
                if ((raceTime >= markTimes.getMark(i * 2) && raceTime <= markTimes.getMark(i * 2 + 2))
                    || (raceTime > markTimes.getMark(markTimes.marks.Length - 1)))
                {
                   currentLeg = Mathf.Max(i + 1, currentLeg);
                    
                }
            }	
			
			return currentLeg;
		}

	}


	// rewind raceTime by 5 minutes
    public void rewind()
    {
        // No point if we're already at the start
        if (maxTime < raceStartTime - 300.0f
			  || raceStartTime == -1.0f)
            return;

        // set time
		setRaceTime(raceStartTime - 300.0f);
        // disable keeping up (continuing onto maxtime)
        keepUp = false;
    }
	
	// skip to start of race
	public void toStart()
    {
        // No point if we don't have that many yet.
        if (maxTime < raceStartTime
			|| raceStartTime == -1.0f)
            return;

        // set time
		setRaceTime(raceStartTime);

        // disable keeping up (continuing onto maxtime)
        keepUp = false;
    }



	public float getDeltaTimeFromMark(int i, float tm)
	{
		// 100000 marks a mark that has not been set yet. Such marks, and out-of-range indices,
		// give 0.
		if (i >= 0 && i < markTimes.marks.Length && markTimes.marks[i] != 100000.0f)
		{
			return tm - markTimes.marks[i];
		}
		else
		{
			return 0.0f;
		}
	}


    public bool timeWithinRaceTime(float time)
    {
        if (time > minTime && time < maxTime)
        {
            return true;
        }

        return false;
    }
	
	
	public void setMark(int i, float tm)
	{
		// Only an earlier time replaces a stored mark, as the name says.
		markTimes.setMarkIfLT(GetComponent<YachtRace>().numLegs(), i, tm);
	}
	
	
	public float getFinishTime()
	{
		// The finish is the mark at index numLegs. float.MaxValue means it has not been reached.
		if(markTimes.marks.Length > GetComponent<YachtRace>().numLegs())
		{
			return markTimes.getMark(GetComponent<YachtRace>().numLegs());
		}
		return float.MaxValue;
	}
	
	public int GetMarkAtTime(float t)
	{
		return markTimes.getMarkAtTime(t);
	}
	
	

    public float totalTime() // gets the total time from actual Start (not race start) to maxtime. 
    {
        // Never negative. This is 0 before the start time is known or reached.
        if (maxTime - raceStartTime > 0.0f)
        {
            return maxTime - raceStartTime;
        }
        else
        {
            return 0.0f;
        }
    }

    // private singleton wrapper function for DRY-style coding.
    private void setRaceTime(float tm)
    {
        // Holds the size of the jump, not its direction. Backward and forward moves look the same
        // here.
        raceDeltaTime = Mathf.Abs(tm - raceTime);
        raceTime = tm;
    }

    // jump raceTime to time tm, with it being between raceStartTime and maxTime
    public void toTime(float tm)
    {
        // self clamp. Don't need to check other bounds as raceStartTime is guaranteed to be lower than the rest.
        if (tm + raceStartTime < maxTime)
        {
            // tm is an offset from raceStartTime. keepUp is cleared even when the jump is skipped.
            setRaceTime(tm + raceStartTime);
        }
        // disable keeping up (continuing onto maxtime)
        keepUp = false;
    }

	
	// jump raceTime to time tm, with it being between 0 and maxTime, rather than being relative to raceStartTime
	public void toTimeAbs(float tm)
    {
		// this is mostly a self clamp. No point having it be lower than raceStartTime as that's what is used for zero reference for the rest of the app.
    	// but can go to above raceStartTime, which will then display specific events nearby the timecode of this function call,
		if (tm > minTime&& tm <= maxTime) 
		{
			setRaceTime(tm);
		}
        // disable keeping up (continuing onto maxtime)
        keepUp = false;
    }
	
	
	// jump to a specific mark
	public void toMark(int i)
	{
		if(markTimes == null)
		{
			return;
		}
		if(i < markTimes.marks.Length)
		{
	        // Only the upper bound is checked here, so callers pass i >= 0.
	        float tm = markTimes.marks[i];
	
	        // No point if we don't have that many yet.
	        if (maxTime < tm || raceStartTime == -1.0f)
	            return;
	
	        // set time
	        setRaceTime(tm);
	
	        // disable keeping up (continuing onto maxtime)
	        keepUp = false;
		}
		else
		{
			return;
		}
	}
	
	// jump to a specific mark, with an offset of time. (default -30s)
	public void toMarkOffset(int i, float timeOffset)
	{
		if(markTimes == null)
		{
			return;
		}
		if(i < markTimes.marks.Length)
		{
	        float tm = markTimes.marks[i];
	
	        // No point if we don't have that many yet.
	        if (maxTime < tm || raceStartTime == -1.0f)
	            return;
	
	        // set time
	        setRaceTime(tm + timeOffset);
	
	        // disable keeping up (continuing onto maxtime)
	        keepUp = false;
		}
		else
		{
			return;
		}
	}




    // jump to maxTime.
    public void toEnd()
    {
        // Goes to actMaxTime rather than maxTime. In live mode this sits up to 2 s behind, which
        // keeps playback from running past received data.
        setRaceTime(actMaxTime);
        // Enable keeping up (continuing onto maxtime)
        keepUp = true;
    }
	
	public float getRaceStartTime()
	{
		return raceStartTime;
	}
	
	public void setRaceStartTime(float startTime)
	{
		raceStartTime = startTime;
		// raceStartTime is taken as seconds since midnight. For example, 36000 gives today's date
		// at 10:00.
		raceStartDateTime = DateTime.Today.AddSeconds(raceStartTime).ToString("MMMM d, HH:mm");
	}
	
	public void SetRaceStartTime(DateTime dt)
	{
		raceStartDateAndTime = dt;
		raceStartDateTime = dt.TimeOfDay.ToString();
		// Only the time of day feeds raceStartTime. The date is kept in raceStartDateAndTime.
		raceStartTime = (float)dt.TimeOfDay.TotalSeconds;
	}
	
	public string getRaceStartDateTime()
	{
		return raceStartDateTime;
	}
	
	public float getRaceElapsedTime()
	{
		// -1 means the start time has not been set.
		if (raceStartTime == -1.0f)
			return -1.0f;
		
		return (raceTime - raceStartTime);
	}
	
	public float getRaceProgress()
	{
		// Example: start 1000, max 1600, raceTime 1300 gives 0.5. Times before the start give 0.
		return Mathf.Clamp((raceTime - raceStartTime) / (maxTime - raceStartTime), 0.0f, 1.0f);
	}

	
	// should we be going to the max at any cost?
    public void setKeepUp(bool b)
    {
        keepUp = b;
    }

	
	// just a normal get/set other than set being clamped to decrease only to set a global min
	public void setMinTime(float tm)
    {
        // Can only decrease. With the initial 0, only negative values change it.
        minTime = Mathf.Min(tm, minTime);
    }

	
	// just a normal get/set other than set being clamped to increase only to set a global max and update the last time anything was received
	public void setMaxTime(float tm)
    {
        // Can only increase. The wall-clock stamp is refreshed only when new data extends maxTime,
        // and Update measures the live delay from it.
        if (tm > maxTime)
        {
            maxTime = tm;
            liveRecMaxTime = System.DateTime.Now;
        }
    }

	
	// how long since certain marshall has fired
    public float getTimeSinceMark(int t)
    {

        if (t >= markTimes.marks.Length)
        {
            return 0.0f;
        }

        if (t >= markTimes.marks.Length || markTimes.marks[t] == 100000.0f)
        {
            return 0.0f;
        }
        else
        {
            return raceTime - markTimes.marks[t];
        }
    }

	// return the raceTime at which fired at a certain mark
    public float getTimeAtMark(int t)
    {
        if(t >= markTimes.marks.Length || markTimes.marks[t] == 100000.0f )
        {
            return 0.0f;
        }
        else
        {
            return markTimes.marks[t];
        }
    }

	
	// same as above but can be greater then zero
    public float getFullTimeAtMark(int t)
    {
		print ("t: " + t);
        // Unlike getTimeAtMark, an unset mark returns 100000 here, not 0.
        if (t >= markTimes.marks.Length || markTimes.marks[t] == 100000.0f)
        {
            return 100000.0f;
        } else {
            return markTimes.marks[t];
        }
    }
	
	// has a leg been fired at?
    public bool getMarkSet(int i)
    {
        if (i >= markTimes.marks.Length || markTimes.marks[i] == 100000.0f)
        {
            return false;
        }
        return true;
    }

	
	// works out current %age of universal time spent on the current legs
	// also extrapolates the leg time if the race is currently in progress (rather than complete and thus length equal to maxTime/number of legs)
    public float getMaxLegFraction()
    {
        // get current leg
        int currentLeg = 0;
        float legFraction = 0.0f;
        
		// what mark are we at
        currentLeg = markTimes.getMarkAtTime(maxTime);

        // Past the last mark, the whole leg count is returned with no fraction.
        if(currentLeg >= stateLink.numLegs())
        {
            return stateLink.numLegs();
        }
        // use the average leg time once the race is complete
        if (stateLink.getRunMode() == StateController.POSTRACE)
        {
            // Post-race, the estimate is replaced by the average over all legs and stays changed
            // afterwards.
            approxLegTime = maxTime / stateLink.numLegs();
        }
    
        // Example: on leg 2, 300 s past its mark, with approxLegTime 600, this returns 2.5. The
        // fraction is capped at 1 until the next mark arrives.
        legFraction = Mathf.Clamp((maxTime - markTimes.getMark(currentLeg)) / (approxLegTime), 0.0f, 1.0f);
        return currentLeg + legFraction;
    }
	
	
    // Update is called once per frame
    private void Update()
	{	
		// work out small delay time to compensate for connection 'jitter'.
		if(stateLink.getRunMode() == StateController.LIVE)
		{
			TimeSpan timeFromLastUpdate = System.DateTime.Now.Subtract(liveRecMaxTime);
			// Uses the Seconds and Minutes components of the span, not its totals.
			if(timeFromLastUpdate.Seconds < 2 && timeFromLastUpdate.Minutes < 1)
			{
			// compensation
				actMaxTime = maxTime + (float)timeFromLastUpdate.Seconds + ((float)timeFromLastUpdate.Milliseconds/1000.0f) - 2.0f;
			}
			else // no message in last 2 seconds, re-compensate
			{
				actMaxTime = maxTime;
			}
		}
		else
		{
			actMaxTime = maxTime;
		}
		
		
		
		// While inactive, time is pinned to the live edge and the GUI handlers, including the
		// deltaTime bookkeeping, are skipped.
		if (!activeLink.getActive())
        {
			setRaceTime(actMaxTime);
            return;
        }
		
		// The uGUI control takes priority when found. Otherwise GUILink must have been found in
		// Start.
		if (uGUILink)
		{
			GUIuGUI();
		}
		else
		{
			GUINGUI();
		}
    }
	
	
	// used for playback timer controls.
	public float timeDeltaTime
	{
		get{ return deltaTime; }
	}
	
	
    // timecontrol updated with NGUI UI (default)
    void GUINGUI()
    {
        // deltaTime is measured from Time.time for the playback timer. Stepping below uses
        // Time.deltaTime.
        deltaTime = Time.time - lastTime;
        lastTime = Time.time;

        // play and FFWD are handled here - incrementing.
        if (GUILink.currentPlayBackMode == NGUI_TimeControl.ePlayBackMode.PLAY ||
            GUILink.currentPlayBackMode == NGUI_TimeControl.ePlayBackMode.FFWD)
        {
            // keep-up is for live races - we're behind current ongoing time (so want to keep up) so make sure we apply the keepUp magnitude of playback
            // to catch back to the present
            if (keepUp == true && raceTime < (actMaxTime - 5.0) && stateLink.getRunMode() == StateController.LIVE)
            {
                // Catch-up eases toward the live edge rather than stepping linearly. At 60 fps,
                // Lerp t is about 5 * 0.0167 * 1.1 ≈ 0.09, closing about 9% of the gap per frame
                // when more than 20 s behind. Closer than that, it closes about 1.8% per frame.
                raceTimeScale = 1.1f;

                if (raceTime < actMaxTime - 20.0f)
                {
                    // if we're way back, increment quicker to get back.
                    setRaceTime(Mathf.Lerp(raceTime, actMaxTime, 5.0f * Time.deltaTime * raceTimeScale));
                }
                else
                {
                    setRaceTime(Mathf.Lerp(raceTime, actMaxTime, Time.deltaTime * raceTimeScale));
                }
            }
            else
            {
                // add player-set time delta * multiplier, and clamp in between the start and max.
                setRaceTime(Mathf.Clamp(raceTime + Time.deltaTime * raceTimeScale, minTime, actMaxTime));
            }

            // Approximately lets the Lerp, which only nears the target, count as arrival. Reaching
            // the live edge re-enables following it.
            if (Mathf.Approximately(raceTime, actMaxTime) == true)
            {
                // reset multiplier
                raceTimeScale = 1.0f;
                // enable keeping up (continuing onto maxtime)
                keepUp = true;
            }
        }

        if (GUILink.currentPlayBackMode == NGUI_TimeControl.ePlayBackMode.FBWD)
        {
            // disable keeping up (continuing onto maxtime)
            keepUp = false;

            // subtract player-set time delta * multiplier, and clamp in between the start and max.
            setRaceTime(Mathf.Clamp(raceTime - Time.deltaTime * raceTimeScale, minTime, actMaxTime));

            // Reaching minTime resets the speed multiplier so play does not resume at the rewind
            // speed.
            if (Mathf.Approximately(raceTime, minTime) == true)
            {
                // reset multiplier
                raceTimeScale = 1.0f;
            }
        }

        if (GUILink.currentPlayBackMode == NGUI_TimeControl.ePlayBackMode.STOP)
        {
            // disable keeping up (continuing onto maxtime)
            keepUp = false;
        }
    }
	
	
	
	
    // timecontrol updated with uGUI UI
    void GUIuGUI()
    {
        // Mirrors GUINGUI step for step. A change to one handler has to be made to the other.
        deltaTime = Time.time - lastTime;
        lastTime = Time.time;

        // play and FFWD are handled here - incrementing.
        if (uGUILink.currentPlayBackMode == UI_TimeControl.ePlayBackMode.PLAY ||
            uGUILink.currentPlayBackMode == UI_TimeControl.ePlayBackMode.FFWD)
        {
            // keep-up is for live races - we're behind current ongoing time (so want to keep up) so make sure we apply the keepUp magnitude of playback
            // to catch back to the present
            if (keepUp == true && raceTime < (actMaxTime - 5.0) && stateLink.getRunMode() == StateController.LIVE)
            {
                raceTimeScale = 1.1f;

                if (raceTime < actMaxTime - 20.0f)
                {
                    // if we're way back, increment quicker to get back.
                    setRaceTime(Mathf.Lerp(raceTime, actMaxTime, 5.0f * Time.deltaTime * raceTimeScale));
                }
                else
                {
                    setRaceTime(Mathf.Lerp(raceTime, actMaxTime, Time.deltaTime * raceTimeScale));
                }
            }
            else
            {
                // add player-set time delta * multiplier, and clamp in between the start and max.
                setRaceTime(Mathf.Clamp(raceTime + Time.deltaTime * raceTimeScale, minTime, actMaxTime));
            }

            if (Mathf.Approximately(raceTime, actMaxTime) == true)
            {
                // reset multiplier
                raceTimeScale = 1.0f;
                // enable keeping up (continuing onto maxtime)
                keepUp = true;
            }
        }

        if (uGUILink.currentPlayBackMode == UI_TimeControl.ePlayBackMode.FBWD)
        {
            // disable keeping up (continuing onto maxtime)
            keepUp = false;

            // subtract player-set time delta * multiplier, and clamp in between the start and max.
            setRaceTime(Mathf.Clamp(raceTime - Time.deltaTime * raceTimeScale, minTime, actMaxTime));

            if (Mathf.Approximately(raceTime, minTime) == true)
            {
                // reset multiplier
                raceTimeScale = 1.0f;
            }
        }

        if (uGUILink.currentPlayBackMode == UI_TimeControl.ePlayBackMode.STOP)
        {
            // disable keeping up (continuing onto maxtime)
            keepUp = false;
        }
    }
}
