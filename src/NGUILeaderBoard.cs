/*
 * Fills and refreshes a leaderboard grid for the active race on every frame. Update picks up the
 * race from StateController and sets the title labels. It clears the grid when the race ID changes
 * and creates a row for each yacht that lacks one. It then chooses between distance gaps and time
 * gaps and writes placing, name, gap text, colour and a grey level into each row. Speed trials
 * always show distance gaps in their own sort order.
 */
using UnityEngine;

[System.Serializable]
public class LegendItem
{
	public GameObject thisObject;
	public NGUI_LegendValues thisValueSet;
}

public class NGUILeaderBoard : MonoBehaviour {

	public bool bLeaderboadActive = false;
	public GameObject leaderboardEntry;

	protected LegendItem[] boatList;
	protected YachtRace race;

	/// <summary>
	/// Single live instance; Awake keeps the first one and logs an error for any later one.
	/// </summary>
	private static NGUILeaderBoard instance = null;
	
	 public static NGUILeaderBoard Instance 
    {
        get { return instance; }
    }

	public UIGrid ourGrid;
	public int nameTrimLength=14;

	public UILabel raceActualTitle;
	public UILabel raceInfoTitle;
	public UILabel raceTimeLabel;

	public UITexture legendTitle;
	private bool displayTimes=true, lastAutoDisplayTimes=true;

	public UICheckbox timesCheckbox;

	protected bool bRequestPopulate;

	public bool bDisplayTimes
	{
		get
		{
			return displayTimes;
		}
		set
		{
			displayTimes=value;
		}

	}
	
	public void toggleDisplayTimes(bool setValue)
	{
		bDisplayTimes = setValue;
	}

	public void Awake()
	{
		if (instance)
        {
            // A later copy removes its DatafileDownloader component and leaves instance pointing
            // at the first.
            Object.Destroy(GetComponent<DatafileDownloader>());
            Debug.LogError("Duplicate attempt to create a NGUILeaderBoard");
        }
        else
        {
            instance = this;
        }
	}

	void Start () 
	{

	}

	private int raceID=-1;
	public void SetGraphics(Texture2D newLegend)
	{
		legendTitle.mainTexture=newLegend;
	}
	
	void Update () 
	{
		// The race is fetched again whenever raceID differs from the active race ID and a race
		// exists. raceID is only updated further down, once the race has boats.
		if((raceID != StateController.Instance.activeRaceID) &&
			StateController.Instance.HasActiveYachtRace())
		{
			race = StateController.Instance.getActiveYachtRace();
		}

		if(race && race.hasBoats())
		{

			if(raceActualTitle)
			{
				// InfoTitles is read at indexes 1 and 2, so it needs at least three entries.
				raceActualTitle.text = race.InfoTitles[1];
			}

			if(!race.speedTrials)
			{
				if(raceInfoTitle)
				{
					raceInfoTitle.text = race.InfoTitles[2];
				}

				if(raceTimeLabel)
				{
					raceTimeLabel.text=race.ElapsedTimeStr;
				}
			}
			else
			{
				int round = race.RaceTimeLink.SpeedTrialRound;

				// Round 
				if(raceInfoTitle)
				{
					raceInfoTitle.text = "Round - "+round;
				}
			}


			// If the Team/hiff has changed,we nukle and redo this baby
			if(raceID!=race.ID)
			{
				// A new race removes every row, so rows are built afresh for its yachts.
				if(ourGrid.gameObject.transform.childCount>0)
				{
					// Cleanup leaderboard
					foreach(Transform trans in ourGrid.gameObject.transform)
					{
						Destroy(trans.gameObject);
					}
					
				}
				
				raceID=race.ID;
				bRequestPopulate=true;
			}

			bool userDisplayTimes = bDisplayTimes;

			// The checkbox is shown only while boats are on different legs.
			timesCheckbox.gameObject.SetActive(!race.allBoatsSameLeg());
			if(race.allBoatsSameLeg())
			{
				bDisplayTimes = true;
				if(!timesCheckbox.isChecked)
					timesCheckbox.isChecked = true;
			}
			else if(race.RaceTimeLink.raceTime-race.Yachts[0].contr.getMarkTime(race.currentLeg-1)>180f)
			{
				// Once more than 180 s have passed since the first yacht in Yachts rounded the
				// previous mark, rows show distance gaps; e.g. rounding at 600 s with race time
				// 790 s gives 190 s. Before that, they show time gaps.
				bDisplayTimes=true;
			}
			else
			{
				bDisplayTimes=false;
			}

			// After the finish time, time gaps show.
			if(race.RaceTimeLink.raceTime > race.RaceTimeLink.getFinishTime())
			{
				bDisplayTimes=false;
			}

			// The toggle's choice holds until the automatic choice changes, which the checkbox then shows.
			if(bDisplayTimes == lastAutoDisplayTimes && !race.allBoatsSameLeg()) bDisplayTimes = userDisplayTimes; else timesCheckbox.isChecked = lastAutoDisplayTimes = bDisplayTimes;

			// Rows are added when the grid holds fewer children than there are yachts or when a
			// repopulate was requested; only yachts without an entry get one.
			if(ourGrid.gameObject.transform.childCount<race.Yachts.Count || bRequestPopulate)
			{
				for(int j=0;j<race.Yachts.Count;j++)
				{
					if(race.Yachts[j].contr.ourLegendEntry == null)
					{

						// Each row is a copy of leaderboardEntry, parented to the grid at unit
						// scale and put on the NGUI_Leaderboard layer. The yacht's controller
						// keeps the row's NGUI_LegendValues.
						GameObject go=(GameObject)GameObject.Instantiate(leaderboardEntry,ourGrid.gameObject.transform.position,Quaternion.identity);
						go.transform.parent=ourGrid.gameObject.transform;
						go.transform.localScale = Vector3.one;

						go.layer = LayerMask.NameToLayer("NGUI_Leaderboard");
					

						race.Yachts[j].contr.ourLegendEntry = go.GetComponent("NGUI_LegendValues") as NGUI_LegendValues;
		
						// Prime it here to stop the ugly "JUDDER"
						ourGrid.repositionNow=true;
					}
				}
			}


			if(race.speedTrials)
			{

				// Sort as per distance to mark
				YachtWrapper[] sortedList = race.SortSpeedTrialOrder();

				race.SpeedTrialClockVisible=false;
				bool zeroOrderFlag=false;

				// The first boat in the sorted order is the reference for every gap, so its own
				// text comes out as +0m.
				float firstDist= sortedList[0].contr.currentLegDistToMark;

				for(int j=0;j<sortedList.Length;j++)
				{

					// If Has a timer
					if(sortedList[j].contr.HasSpeedTrialTime)
					{
						// The gap is measured against the first boat in that order. A boat 450 m from the
						// mark behind one at 300 m shows +150m.
						string displayBox = "+"+(Mathf.Round(sortedList[j].contr.currentLegDistToMark - firstDist))+"m";

						if(sortedList[j].contr.ourLegendEntry == null)
						{
							// A yacht without a row asks for population on a later frame instead
							// of being written now.
							bRequestPopulate =true;
						}
						else
						{
							// If changed then Only then should we reposition
							if(j+1 != sortedList[j].contr.ourLegendEntry.placing)
							{
								// The grid re-sorts only when a row's placing changes.
								ourGrid.repositionNow = true;
							}
							

							sortedList[j].contr.ourLegendEntry.setvalues(j+1,
                            	                sortedList[j].contr.teamName,
                                    	        sortedList[j].contr.legendHover,
                                        	    displayBox,
												sortedList[j].contr.colour,1f, 
                                            	sortedList[j]);
						
						}
                            	                
						zeroOrderFlag = (sortedList[j].contr.getCurrentLeg() == race.currentLeg);
					}	
				}
			}
			else if(bDisplayTimes) // ETAs
			{
				// The first yacht in race.Yachts is the reference for distance gaps.
				float leaderDistToMark=race.Yachts[0].contr.currentLegDistToMark;
				float leaderDistFromPrevMark = race.Yachts[0].contr.currentLegDistToPrevMark;
				int leaderLeg=race.Yachts[0].contr.getCurrentLeg();

				for(int j=0;j<race.Yachts.Count;j++)
				{
					float gapToLeader = Mathf.Round((race.Yachts[j].contr.currentLegDistToMark - leaderDistToMark));
					// If the BOAT is  behind, then the interpolation is wrong unless we change to going from the other direction
					if(leaderLeg>race.Yachts[j].contr.getCurrentLeg())
					{
						// A yacht on an earlier leg than the reference adds its distance to the
						// mark to the reference's distance past that mark: 200 m to go plus 150 m
						// gives +350m.
						gapToLeader = Mathf.Round((race.Yachts[j].contr.currentLegDistToMark + leaderDistFromPrevMark));

					}

					string displayBox = "+"+gapToLeader+"m";

					// Hack to stop small numbers appearing at the start
					if (StateController.Instance.getRaceElapsedTime() <0)
					{
						// Before the start every gap is zeroed, which blanks the text below.
						gapToLeader=0;
					}

					// The reference row and zero gaps show no text.
					if(gapToLeader==0 || j==0)
					{
						displayBox=string.Empty;
					}


					if(race.Yachts[j].contr.ourLegendEntry == null)
					{
						bRequestPopulate =true;
					}
					else
					{
						// If changed then Only then should we reposition
						if(j+1 != race.Yachts[j].contr.ourLegendEntry.placing)
						{
							ourGrid.repositionNow = true;
						}
						

						race.Yachts[j].contr.ourLegendEntry.setvalues(j+1,
                                                race.Yachts[j].contr.teamName,
                                                race.Yachts[j].contr.legendHover,
                                                displayBox,
												race.Yachts[j].contr.colour,1f, 
                                                race.Yachts[j]);
						
					}
					
				}
			}
			else // Elapsed Time
			{	
				// Sort and Display
				YachtWrapper[] sortedList = race.sortMarkRoundingOrder();

				for(int j=0;j<sortedList.Length;j++)
				{
					string displayBox=string.Empty;
					float greyOut = 1f;
					// Yachts not on the current leg are dimmed to 0.66 and their gap uses the
					// present race time. The others use their own rounding time of the previous
					// mark.
					if(sortedList[j].contr.getCurrentLeg() != race.currentLeg)
					{
						greyOut=0.66f;
						displayBox = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getDeltaTimeFromMark(race.currentLeg-1,race.RaceTimeLink.raceTime));
					}
					else
					{
						displayBox = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getDeltaTimeFromMark(race.currentLeg-1,sortedList[j].contr.getMarkTime(race.currentLeg-1)));
					}



                                        // The first row in rounding order never shows a gap.
                                        if(j==0)
                                        {
									        displayBox=string.Empty;
				                        }

					if(sortedList[j].contr.ourLegendEntry == null)
					{
						bRequestPopulate =true;
					}
					else
					{
						// If changed then Only then should we reposition
						if(j+1 != sortedList[j].contr.ourLegendEntry.placing)
						{
							ourGrid.repositionNow = true;
						}
						

						sortedList[j].contr.ourLegendEntry.setvalues(j+1,
                    	                        sortedList[j].contr.teamName,
                        	                    sortedList[j].contr.legendHover,
                            	                displayBox,
												sortedList[j].contr.colour,greyOut, 
                                	            sortedList[j]);
					}
				}
			}
		}
	}


}
