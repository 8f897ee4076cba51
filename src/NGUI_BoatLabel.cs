using UnityEngine;

/// <summary>
/// Screen-space name tag that follows a boat's mast tip and fades with the alpha it is given.
/// </summary>
public class NGUI_BoatLabel : MonoBehaviour
{
	public UILabel boatName;
	public UISprite boatTab;
	public UILabel[] additionalLabels;
	public UISprite[] additionalSprites;

	public Transform target;

	private Vector3 screenPoint;

	public float alpha;

	// Use this for initialization
	void Start ( )
	{

	} // end start
	
	// Update is called once per frame
	void LateUpdate ( )
	{
		if ( target )
		{
			updateLabelPosition();

		} // end if

		// Runs every frame, even without a target, so alpha changes still reach the widgets.
		sortAlphas();

	} // end update

	public void setupBoat(YachtController thisYacht)
	{
		// Falls back to the boat's root transform so the label still tracks something.
		if (thisYacht.mastTip)
		{
			target = thisYacht.mastTip;
		}
		else
		{
			Debug.LogError("Mast Tip Not Assigned in Boat Prefab");
			target = thisYacht.gameObject.transform;

		} // end if

		boatName.text = thisYacht.teamName;
		boatTab.color = thisYacht.colour;

	} // end setupBoat

	private void sortAlphas()
	{
		// A negative screen z means the point is behind the camera, so the label is hidden instead
		// of mirrored onto the screen.
		if (screenPoint.z < 0.0f)
		{
			alpha = 0.0f;

		} // end alpha sorting

		// Only alpha is replaced; the RGB from setup, such as the team colour on the tab, is kept.
		boatName.color = new Color( boatName.color[ 0 ], boatName.color[ 1 ], boatName.color[ 2 ], alpha );
		boatTab.color = new Color( boatTab.color[ 0 ], boatTab.color[ 1 ], boatTab.color[ 2 ], alpha );

		foreach ( UISprite thisSprite in additionalSprites )
		{
			thisSprite.color = new Color( thisSprite.color[ 0 ], thisSprite.color[ 1 ], thisSprite.color[ 2 ], alpha );

		} // end foreach

		foreach ( UILabel thisLabel in additionalLabels )
		{
			thisLabel.color = new Color( thisLabel.color[ 0 ], thisLabel.color[ 1 ], thisLabel.color[ 2 ], alpha );

		} // end foreach

	} // end sortAlphas

	private void updateLabelPosition()
	{
		screenPoint = Camera.main.WorldToScreenPoint(target.position);

		// Screen pixels are used directly as local position, so the parent must map one unit to
		// one pixel with its origin at the screen corner.
		transform.localPosition = new Vector3(screenPoint[0], screenPoint[1], 0f);

	} // end updateLabelPosition

} // end class
