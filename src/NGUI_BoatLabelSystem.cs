/*
 * Keeps one screen label per yacht of the active race. Update rebuilds the labels from the prefab
 * when the race ID or the yacht count changes. Each frame it eases a shared fade toward the global
 * labels toggle and combines that fade with each yacht's own fade values.
 */
using UnityEngine;

[System.Serializable]
public class boatLabelList
{
	public GameObject thisObject;
	public NGUI_BoatLabel thisLabel;

	public YachtController thisYacht;

} // end select BoatList

public class NGUI_BoatLabelSystem : NGUI_Base
{
	public Vector2 labelBounds;
	public GameObject boatLabelPrefab;
	public boatLabelList[] boatLabels;
	protected float labelFade;
	public float labelBuffer = 20;

	/// <summary>
	/// Starts at -1; populateBoatLabels stores the built race's ID here so Update can spot a change
	/// of race.
	/// </summary>
	private int currentRaceID = -1;

	void Update()
	{
		if ( stateLink && stateLink.getActiveYachtRace() )
		{
			// A new race, or a yacht count other than the labels', rebuilds the labels.
			if ( currentRaceID != stateLink.getActiveYachtRace().ID || boatLabels.Length != stateLink.getActiveYachtRace().Yachts.Count )
			{
				populateBoatLabels();

			} // enf if new race

		} // end populate

		if ( boatLabels.Length > 0 )
		{
			setBoatLabelFade();
		}

	} // end update

	private void setBoatLabelFade()
	{
		if ( StateController.Instance.bLabelsOn )
		{
			// Lerp by deltaTime closes about deltaTime of the remaining gap each frame, so the
			// fade approaches its target gradually; at 60 fps from 0 it reaches about 0.017 after
			// one frame.
			labelFade = Mathf.Lerp( labelFade, 1, Time.deltaTime );
		}
		else
		{
			labelFade = Mathf.Lerp( labelFade, 0, Time.deltaTime ); 
		}
		
		float newLabelFade = 0f;


		foreach ( boatLabelList boatEntry in boatLabels )
		{
			// HoverLabelFade acts as a floor that the toggle cannot hide: labelFade 0 with hover
			// 0.8 still gives alpha 0.8.
			newLabelFade = Mathf.Max( labelFade * boatEntry.thisYacht.LabelFade, boatEntry.thisYacht.HoverLabelFade );

			boatEntry.thisLabel.alpha = newLabelFade;
		}


	} // end setBoatLabelFade

	private void setBoatLabelAlpha()
	{
		foreach ( boatLabelList thisLabel in boatLabels )
		{
			float newAlpha = 1f;

			foreach ( boatLabelList checkLabel in boatLabels )
			{
				float distance = Mathf.Abs( thisLabel.thisObject.transform.localPosition.y - checkLabel.thisObject.transform.localPosition.y );
				distance = Mathf.Floor( distance - labelBounds[ 1 ] );
				
				newAlpha = Mathf.Clamp01( Mathf.Lerp(0f, 1f, (distance / labelBuffer) ) ); 

				if (Mathf.Approximately(newAlpha, 0.0f) )
				{
					break;

				} // end check

			} // end each check

			thisLabel.thisLabel.alpha = newAlpha;
			
		} // end each list entry

	} // end setBoatLabelAlpha

	void populateBoatLabels()
	{
		YachtRace yachtRace = stateLink.getActiveYachtRace();

		// Repeats Update's test and also rebuilds when the array is null.
		if ( boatLabels == null || boatLabels.Length != stateLink.getActiveYachtRace().Yachts.Count || currentRaceID != yachtRace.ID )
		{
			// must be a new race
			currentRaceID = yachtRace.ID;
			
			// Destroy is deferred to the end of the frame, so the old labels vanish after the new
			// ones below are parented here.
			foreach ( Transform child in this.gameObject.transform)
			{
				Object.Destroy(child.gameObject );  
			}

			boatLabels = new boatLabelList[ yachtRace.Yachts.Count ];
			
			for ( int i = 0; i < yachtRace.Yachts.Count; i++ )
			{
				boatLabels[ i ] = new boatLabelList();

				boatLabels[ i ].thisObject = ( GameObject ) Instantiate(boatLabelPrefab, gameObject.transform.position, Quaternion.identity);
				boatLabels[ i ].thisObject.transform.parent = gameObject.transform;
				// Resets the scale after reparenting so the label keeps its prefab size under this
				// parent.
				boatLabels[ i ].thisObject.transform.localScale = Vector3.one;
				boatLabels[ i ].thisObject.layer = LayerMask.NameToLayer( "NGUI_Leaderboard" );
				boatLabels[ i ].thisLabel = boatLabels[ i ].thisObject.GetComponent( "NGUI_BoatLabel" ) as NGUI_BoatLabel;
				// Label i is paired with Yachts[i], so labels follow the race's yacht order.
				boatLabels[ i ].thisLabel.setupBoat( yachtRace.Yachts[ i ].contr );
				boatLabels[ i ].thisYacht = yachtRace.Yachts[ i ].contr;

			} // end create

		} // end new

	} // end populateBoatLabels

} // end class
