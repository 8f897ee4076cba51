/*
 * Switches between the main menu and the viewer GUI, and reports loading and live-connection
 * status. Setting mainMenuState queues MainCall or GUICall, and the next Update activates the
 * matching root object and settles into MainOn, MainHold or GUIOn. In live mode Update also maps
 * the server flags to a status line and button colour, and leaves the menu once boats exist. A
 * post-race item loads through a coroutine that shows StateController's progress until data and
 * boats are ready.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Handler for Main control loop.  Talks to state controller and has control booleans.
/// </summary>
public class NGUI_MainMenuHandler : MonoBehaviour 
{
	/// <summary>
	/// Call states are one-frame requests that Update consumes. MainHold means a live race was
	/// already active, so liveRaceSelection can go straight to the GUI.
	/// </summary>
	public enum enMenuState
	{
		MainOn,
		MainCall,
		MainHold,
		GUIOn,
		GUICall
	}

	public enMenuState menuState = enMenuState.MainCall;

	/// <summary>
	/// Set by the first Awake; later copies log an error and remove their component, so Instance
	/// keeps the first.
	/// </summary>
	private static NGUI_MainMenuHandler instance;

	private PostRacesMenuItem lastLoadedEvent;
	private bool bMenuButtonsActive, bMenuForceActive;

	public GameObject menuButtons;
	public UIPopupList postRaceList;

	public NGUI_Loadingbar dataBar;
	public UILabel loadingComments;
	public UISprite loadingButton;

	public GameObject MainMenu_Base;
	public GameObject ViewerNGUI_Base;

	public UIButton[] UIMenuButtons;

	public static NGUI_MainMenuHandler Instance
	{
		get { return instance; }
	}

	public bool mainMenuState 
	{ 
		// Returns the last requested value, not the current menuState.
		get{ return bMenuForceActive;}
		set
		{ 
			if ( value )
			{
				menuState = enMenuState.MainCall;
				
			}
			else
			{
				menuState = enMenuState.GUICall;
				
			} // end state call
			
			bMenuForceActive = value;
		}

	} // end menuButtonsActive

	public bool setMenuButtons 
	{ 
		get{ return bMenuButtonsActive; }
		// Start replaces UIMenuButtons with the buttons under menuButtons and disables them
		// without touching this flag, so the flag can disagree with the buttons until it is set.
		set
		{ 
			bMenuButtonsActive = value;
			
			if (UIMenuButtons != null)
			{
				foreach( UIButton thisButton in UIMenuButtons )
				{
					thisButton.isEnabled = value;

				} // end foreach
			
			} // end UIMenues

		} // end set

	} // end menuButtonsActive

	public void callRaceListPopulate() 
	{ 

		if ( postRaceList )
		{
			postRaceList.items.Clear();
			
			// List order follows menuItems. loadPostRace matches by eventVenue, so duplicate venue
			// names start every matching item.
			for ( int index = 0; index < StartupConfig.Instance.menuItems.Length; index ++)
			{
				postRaceList.items.Add( StartupConfig.Instance.menuItems[ index ].eventVenue );
				
			} // end populate
			
		} // end if
		
	} // end callRaceListPopulate
	
	public void setLoadingDetails( string name, float progress)
	{
		if ( dataBar )
		{
			// Sets only the target; the bar eases toward it, unlike hardSet below, which jumps at
			// once.
			dataBar.fill = progress;

			// An empty name keeps the previous text; null is not equal to Empty and is passed
			// through.
			if ( name != string.Empty )
			{
				dataBar.loadingText.text = name;

			} // end name
			
		} // end dataBar

	} // end setLoadingDetails
	
	public void setHardLoadingDetails( string name, float progress, bool bFading)
	{
		if ( dataBar )
		{
			dataBar.hardSet( progress, bFading);

			if ( name != string.Empty )
			{
				dataBar.loadingText.text = name;
				
			} // end name
			
		} // end dataBar
		
	} // end setHardLoadingDetails

	public void setLoadingComments( string newComment )
	{
		loadingComments.text = newComment;

	} // end setLoadingComments

	void Awake()
	{
		if (instance)
		{
			Debug.LogError("Duplicate attempt to create NGUI_MainMenuHandler");
			// Destroy(this) removes only this component; the GameObject stays.
			Object.Destroy(this);
			return;
			
		} // end simple singleton
		
		instance = this;
		
	} // end Awake

	void Start()
	{
		MainMenu_Base.SetActive( true );
		UIMenuButtons = menuButtons.GetComponentsInChildren<UIButton>();
		
		foreach ( UIButton thisButton in UIMenuButtons )
		{
			thisButton.isEnabled = false;

		} // end foreach

	} // end start
	
	void Update()
	{
		if ( menuState == enMenuState.MainCall )
		{
			MainMenu_Base.SetActive( true );
			ViewerNGUI_Base.SetActive( false );

			if ( StateController.Instance.getRunMode() == StateController.LIVE && StateController.Instance.getActiveYachtRace() )
			{
				// A live race that is already active parks the menu in MainHold instead of leaving
				// it automatically.
				menuState = enMenuState.MainHold;

			}
			else			
			{
				menuState = enMenuState.MainOn;

			} // end live check

		} // end main
		
		if ( menuState == enMenuState.GUICall )
		{
			MainMenu_Base.SetActive( false );
			ViewerNGUI_Base.SetActive( true );

			menuState = enMenuState.GUIOn;
			
		} // end GUI

		if ( StateController.Instance.getRunMode() != StateController.LIVE )
		{
			setLoadingComments( string.Empty );
			loadingButton.color = Color.white;
		} 
		else if ( ServerData.Instance != null )
		{
			if ( !ServerData.Instance.connected )
			{
				setLoadingComments("NO CONNECTION");
				loadingButton.color = Color.red;
			}
			else if ( ServerData.Instance.connected && ServerData.Instance.heartBeat && !ServerData.Instance.firstBoat )
			{
				setLoadingComments("CONNECTED - WAITING FOR RACE DATA");
				loadingButton.color = Color.yellow;
				
			} 
			else if ( ServerData.Instance.connected && ServerData.Instance.firstBoat )
			{
				setLoadingComments("CONNECTED - RECEIVING RACE DATA");
				loadingButton.color = Color.green;
				
			} 
			else if ( ServerData.Instance.connected && ServerData.Instance.heartBeat )
			{
				setLoadingComments("CONNECTED - OPEN CHANNEL");
				loadingButton.color = Color.magenta;
				
			} 
			else if ( ServerData.Instance.connected && !ServerData.Instance.heartBeat )
			{
				setLoadingComments("CONNECTED - WAITING FOR DATA");
				loadingButton.color = Color.yellow;
				
			} // end server checking

			// Leaves the menu automatically only from MainOn, and only in live mode while
			// ServerData exists.
			if ( StateController.Instance.hasBoats() && menuState == enMenuState.MainOn )
			{
				mainMenuState = false;
				
			} // end hasBOats

		} // end else?

	} // end update

	public void liveRaceSelection()
	{
		if ( menuState == enMenuState.MainHold && StateController.Instance.hasBoats() )
		{
			menuState = enMenuState.GUICall;
		}
		else
		{
			// Otherwise starts StateController's shared run mode with no menu item and true.
			StartCoroutine( StateController.Instance.runModeShared(null, true) );
		}

	} // end liveRaceSelection

	public void postRaceSelection( string listItem )
	{
		// Menu buttons stay disabled while the post-race data loads.
		setMenuButtons = false;
		StartCoroutine( loadPostRace( listItem ) );
		
	} // end post race

	IEnumerator loadPostRace( string listItem )
	{
		foreach ( PostRacesMenuItem thisItem in StartupConfig.Instance.menuItems )
		{
			if ( thisItem.eventVenue == listItem )
			{
				StartCoroutine( StateController.Instance.runModeShared( thisItem, false ) );

			} // end match

		} // end loop

		// "NULL" marks the end of the load. Progress is shown only while methodLoading is false,
		// and "BREAK" ends the coroutine with no switch to the GUI.
		while ( StateController.Instance.postRaceState != "NULL" )
		{
			if ( !StateController.Instance.methodLoading )
			{
				setHardLoadingDetails("Loading Data...", StateController.Instance.coroutineProgress, false );

			} // end coroutine

			if ( StateController.Instance.postRaceState == "BREAK" )
			{
				yield break;
				
			} // end pause
			
			yield return null;

		} // end timeline

		// Waits until boats exist, then requests the GUI and camera mode 3.
		while ( !StateController.Instance.hasBoats() )
		{
			yield return null;
			
		} // end wait

		mainMenuState = false;
		CameraManager.Instance.setCameraMode( 3 );

		yield return null;
		
	} // end loadPostRace

} // end class
