using UnityEngine;

/// <summary>
/// One standings row; caches each value it last drew so widgets are touched only on change.
/// </summary>
public class NGUI_LegendValues : MonoBehaviour 
{
	public int placing;

	public UILabel name;
	public UILabel place;
	public UILabel time;
	public UILabel status;

	public UISprite banner;
	public UISprite backing;
	public UISprite flag;

	public UICheckbox 	labelButton;
	public NGUIToolTipTrigger ourToolTip;

	public GameObject labelOn;
	public GameObject labelOff;

	public string ourFlag = "NONE";

	public YachtWrapper ourYacht;

	public bool bStatsVisible;
	public GameObject statsBase;

	protected float statsFold;
	protected int boatStatus;

	/// <summary>
	/// Indexed by the yacht's boatStatus code; 0 shows blank.
	/// </summary>
	private string[] 	statusValues = new string[]{ string.Empty, "DNS", "DNF", "RTD", "OCS", "DSQ", "NoData"};

	public UILabel SOG_Label;
	public UILabel VMG_Label;

	/// <summary>
	/// The sentinels -1 and "X" force the first call to write every field.
	/// </summary>
	private int 		_newPlace = -1;
	private int 		_boatStatus = -1;
	private string 		_newName = "X";    
	private string 		_hintName = "X";    
	private string 		_newTime = "X";  
	private Color 		_newColor = Color.black;
	private float 		_setAlpha = -1f; 

	/// <summary>
	/// newYacht must carry a contr, since flag, status and label state are read from it on every
	/// call.
	/// </summary>
	public void setvalues( int newPlace, string newName, string hintName, string newTime, Color newColor, float setAlpha, YachtWrapper newYacht)
	{
		// deal with yacht for NGUI events - if there are any
		ourYacht = newYacht;
		placing = newPlace;

		if ( flag && ourFlag != ourYacht.contr.Flag)
		{
			flag.spriteName = ourYacht.contr.Flag;
			ourFlag = ourYacht.contr.Flag;

		} // end flag

		if ( place && _newPlace != newPlace )
		{
			_newPlace = newPlace;
			place.text = newPlace.ToString();
			place.color = new Color( place.color[ 0 ], place.color[ 1 ], place.color[ 2 ], setAlpha ); 

		} // end place

		if ( name && _newName != newName )
		{
			// The untruncated name is cached so the comparison matches the next call's input.
			_newName = newName;

			if ( newName.Length > 16 )
			{
				// Names over 16 characters become 15 plus "~", so the row stays 16 characters
				// wide.
				newName = newName.Substring(0,15) + "~";
			}

			name.text = newName;
			name.color = new Color( name.color[ 0 ], name.color[ 1 ], name.color[ 2 ], setAlpha ); 

		} // end name

		if ( status && _boatStatus != ourYacht.contr.boatStatus)
		{
			_boatStatus = ourYacht.contr.boatStatus;
			boatStatus = ourYacht.contr.boatStatus;

			// Codes past the table leave the previous text in place.
			if ( boatStatus < statusValues.Length )
			{
				status.text = statusValues[ boatStatus ];

			} // end values

		} // end status

		if ( time && _newTime != newTime )
		{
			_newTime = newTime;
			time.text = newTime;
			time.color = new Color( time.color[ 0 ], time.color[ 1 ], time.color[ 2 ], setAlpha ); 

		} // end time

		// Backing, banner and labels are redrawn only when the colour changes or alpha moves by more
		// than 0.05, which limits rebuilds during fades.
		if ( Mathf.Abs( setAlpha - _setAlpha) > 0.05f || _newColor != newColor )
		{
			_setAlpha = setAlpha;
			_newColor = newColor;

			foreach ( UILabel label in new UILabel[]{ place, name, time } )
			{
				if ( label ) label.color = new Color( label.color[ 0 ], label.color[ 1 ], label.color[ 2 ], setAlpha );

			} // end foreach

			if ( backing )
			{
				backing.color = new Color( backing.color[ 0 ], backing.color[ 1 ], backing.color[ 2 ], setAlpha ); 
				
			} // end if
			
			if ( banner )
			{
				banner.color = new Color( newColor[ 0 ], newColor[ 1 ], newColor[ 2 ], setAlpha ); 
				
			} // end if

		} // end _setAlpha

		if ( ourToolTip && _hintName != hintName )
		{
			_hintName = hintName;
			ourToolTip.toolTipString = hintName;

		} // end toolTip

		// Update gameObject name so we can tell them apart
		gameObject.name = "BoatEntry_" + newPlace.ToString().PadLeft( 4, '0');

		// Exactly one of the on and off indicators is active, matching the yacht's labelSelected
		// flag.
		labelOn.SetActive( ourYacht.contr.labelSelected );
		labelOff.SetActive( !ourYacht.contr.labelSelected );

	} // end setvalues

	void Start() 
	{

	} // end start

	public void toggleOff()
	{
		ourYacht.contr.labelSelected = false;

	} // end toggleOff

	public void toggleOn()
	{
		ourYacht.contr.labelSelected = true;
		
	} // end toggleOn

	void OnDoubleClick()
	{
		if ( ourYacht != null )
		{
			if ( ourYacht.contr.viewTarget )
			{
				// Prefers the dedicated view target and still uses the root's collider for
				// framing.
				CameraManager.Instance.followTarget( ourYacht.contr.viewTarget.transform, ourYacht.contr.gameObject.GetComponent<Collider>() );
				
			}
			else
			{
				CameraManager.Instance.followTarget( ourYacht.contr.gameObject.transform, ourYacht.contr.gameObject.GetComponent<Collider>() );
				
			} // end if


		} // end if

	} // end OnDoubleClick

	public void ToggleLabel()
	{
		if ( ourYacht != null )
		{
			ourYacht.contr.labelSelected = !ourYacht.contr.labelSelected;
			
		} // end if

	} // end ToggleLabel

} // end class
