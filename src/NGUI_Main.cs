/*
 * Forwards UI toggle values to StateController's display flags, one setter per flag. Each setter
 * does nothing while StateController.Instance is null.
 */
using UnityEngine;

public class NGUI_Main : NGUI_Base
{
	/// <summary>
	/// These setters use the static Instance rather than the inherited stateLink, so they work
	/// before the base Start coroutine has found the Engine object.
	/// </summary>
	public void setTrailValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bTrailsOn = thisValue;

		} // end change

	} // end setTrailValue

	public void setWindValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bWindOn = thisValue;

		} // end change
		
	} // end setWindValue

	public void setAdvantageLineValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bAdvantageOn = thisValue;
		
		} // end
		
	} // end setAdvantageLineValue

	/// <summary>
	/// bLabelsOn is the target that NGUI_BoatLabelSystem eases its shared label fade toward.
	/// </summary>
	public void setLabelsValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bLabelsOn = thisValue;
			
		} // end
		
	} // end setLabelsValue

	public void setAdvantageLineDistanceValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bAdvantageDistOn = thisValue;
			
		} // end
		
	} // end setAdvantageLineDistanceValue

	public void setSpeedArrowValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bBoatSpeedOn = thisValue;
			
		} // end
		
	} // end setSpeedArrowValue

	public void setDistanceArrowValue( bool thisValue )
	{
		if ( StateController.Instance != null )
		{
			StateController.Instance.bDistanceArrowOn = thisValue;

		} // end

	} // end setDistanceArrowValue

	private void doStateFunction()
	{
	}
} // end class
