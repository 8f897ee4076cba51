/*
 * Switches between the main menu and the race viewers and shows live connection status. Callers
 * request a switch by setting menuState to MainCall or GUICall, directly or through mainMenuState.
 * The next Update then toggles MainMenu_Base against viewerBases and settles into MainOn, MainHold
 * or GUIOn. In LIVE run mode, Update also turns ServerData's flags into a status comment and a
 * loading-button colour, and leaves the menu once boats exist. postRaceSelection starts a
 * coroutine that begins loading the matching menu item, reports progress until postRaceState reads
 * "NULL", then waits for boats before showing the viewers.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UI_MainMenuHandler : MonoBehaviour
{
	/// <summary>
	/// MainCall and GUICall are requests that the next Update acts on; MainOn, MainHold and GUIOn
	/// are the settled states. MainHold marks a menu shown over an active live race.
	/// </summary>
	public enum enMenuState { MainOn, MainCall, MainHold, GUIOn, GUICall }
	
	/// <summary>
	/// Set only by SetMenu, so Instance stays null until SetMenu has run.
	/// </summary>
	static UI_MainMenuHandler instance;
	public enMenuState menuState = enMenuState.MainCall;
	
	public GameObject menuButtons;
	public UIPopupList postRaceList;
	public UI_LoadingBar dataBar;
	public Text loadingComments;
	PostRacesMenuItem lastLoadedEvent;
	bool bMenuButtonsActive;
	bool bMenuForceActive;
	public UI_MainMenuButton loadingButton;
	public UI_MainMenuButton historicButton;
	public GameObject MainMenu_Base;
	public GameObject[] viewerBases;
	public UIButton[] UIMenuButtons;
	public UI_ToggleMove settingsToggle;
	public UI_ToggleMove legendToggle;
	public UI_audioControlMaster ourAudioControl;
	public UI_audioControlMaster ourVideoControl;
	public GameObject newRacePrompt;
	public GameObject[] IXVIVANFlyTimePanel;
	
	public static UI_MainMenuHandler Instance
	{
		get{
			return instance;
		}
	}
	/// <summary>
	/// The setter only queues MainCall (true) or GUICall (false) for Update. The getter returns the
	/// last value set, not the current menuState.
	/// </summary>
	public bool mainMenuState
	{
		get{
			return bMenuForceActive;
		}
		set{
			if(value){
				menuState = enMenuState.MainCall;
			} else {
				menuState = enMenuState.GUICall;
			}
			bMenuForceActive = value;
		}
	
	}

	/// <summary>
	/// Every element must be assigned, because a null entry throws here.
	/// </summary>
	public void setFlyTimePanel(bool state){
		for(int i = 0; i < IXVIVANFlyTimePanel.Length; i++){
			IXVIVANFlyTimePanel[i].SetActive(state);
		}
	}
	
	public void callMainMenu(){
		StateController.Instance.hardPurge();
		mainMenuState = true;
	}

	public void callAppMenu(){
		mainMenuState = true;
		nativeProxy.Instance.callCloseUnity(string.Empty);
	}
	
	/// <summary>
	/// The setter pushes the flag to each button in UIMenuButtons; with a null array it only
	/// records the flag.
	/// </summary>
	public bool setMenuButtons
	{
		get{
			return bMenuButtonsActive;
		}
		set{
			Debug.Log ("Setting Menu Buttons: " + value);
			bMenuButtonsActive = value;
			if(UIMenuButtons != null){
				foreach(UIButton tButton in UIMenuButtons){
					tButton.isEnabled = value;
				}
			}
		}
		
	}
	
	/// <summary>
	/// Fills the list in reverse, so menu items A, B, C appear as C, B, A. The venue strings are
	/// later matched back in loadPostRace.
	/// </summary>
	public void callRaceListPopulate()
	{
		if(postRaceList)
		{
			postRaceList.items.Clear();
			
			for(int i = 0; i < StartupConfig.Instance.menuItems.Length; i++)
			{
				//Backwards Populate ...
				postRaceList.items.Add(StartupConfig.Instance.menuItems[StartupConfig.Instance.menuItems.Length - i - 1].eventVenue);
			}	
		}
	}
	
	/// <summary>
	/// An empty name leaves the bar's current label in place.
	/// </summary>
	public void setLoadingDetails(string name, float progress)
	{
		if(dataBar)
		{
			dataBar.fill = progress;
			
			if(name != string.Empty) dataBar.loadingText.text = name;
		}
	}

	public void setHardLoadingDetails(string name, float progress, bool bFading)
	{
		if(dataBar)
		{
			dataBar.hardSet(progress, bFading);
			
			if(name != string.Empty) dataBar.loadingText.text = name;
		}
	}

	public void setHardSet (string name, float progress) {
		if (dataBar) {
			dataBar.hardFill (progress);
			
			if(name != string.Empty) dataBar.loadingText.text = name;
		}
	}
	
	/// <summary>
	/// loadingComments must be assigned, since Update calls this every frame.
	/// </summary>
	public void setLoadingComments(string newComment)
	{
		loadingComments.text = newComment;
	}
	
	/// <summary>
	/// If another instance exists this component is destroyed and the first stays the instance.
	/// </summary>
	public void SetMenu()
	{
        // Only this component is destroyed, not its GameObject, and only the registered instance
        // activates MainMenu_Base.
        if (instance)
        {
            Debug.LogError("Duplicate attempt to create NGUI_MainMenuHandler");
            Destroy(this);
            return;
        }

        instance = this;
		
		MainMenu_Base.SetActive(true);
	}
	void Start()
	{
		if(ourAudioControl == null){
			ourAudioControl = this.gameObject.GetComponentInChildren<UI_audioControlMaster>();
		}

		setFlyTimePanel(false);
	}
	
	void Update()
	{
		
		if(menuState == enMenuState.MainCall)
		{
			MainMenu_Base.SetActive(true);
			for(int i = 0; i < viewerBases.Length; i++){
				viewerBases[i].SetActive(false);
			}
			
			// A live race that is already running gives MainHold rather than MainOn, so the
			// automatic switch to the viewers further down, which requires MainOn, does not fire.
			if(StateController.Instance.getRunMode() == StateController.LIVE &&
				StateController.Instance.getActiveYachtRace() != null){
				
				menuState = enMenuState.MainHold;
			}
			else {
				menuState = enMenuState.MainOn;
			}
		}		

		if(menuState == enMenuState.GUICall)
		{
			MainMenu_Base.SetActive(false);
			for(int i = 0; i < viewerBases.Length; i++){
				viewerBases[i].SetActive(true);
			}

			menuState = enMenuState.GUIOn;
		}		
		
		// Outside LIVE, the comment is cleared and the button is whitened on every frame.
		if(StateController.Instance.getRunMode() != StateController.LIVE){
			setLoadingComments(string.Empty);
			if(loadingButton){	
				loadingButton.set_White();
			}
		}
		
		
		else if(ServerData.Instance != null)
		{
			// The first matching branch wins. For example, connected with heartBeat and no
			// firstBoat gives yellow "WAITING FOR RACE DATA", while connected with firstBoat gives
			// green whatever the heartbeat. A null ServerData leaves the status unchanged.
			if(!ServerData.Instance.connected)
			{
				setLoadingComments("NO CONNECTION");
				if(loadingButton){					
					loadingButton.set_Red();
				}
			}		
			
			else if(ServerData.Instance.connected && ServerData.Instance.heartBeat 
				&& !ServerData.Instance.firstBoat)
			{
				setLoadingComments("CONNECTED - WAITING FOR RACE DATA");
				if(loadingButton){					
					loadingButton.set_Yellow();
				}
			}
			else if(ServerData.Instance.connected && ServerData.Instance.firstBoat)
			{			
				setLoadingComments("CONNECTED - RECEIVING RACE DATA");
				if(loadingButton){					
					loadingButton.set_Green();
				}
			}
			else if(ServerData.Instance.connected && ServerData.Instance.heartBeat)
			{
				
				setLoadingComments("CONNECTED - OPEN CHANNEL");
				if(loadingButton){					
					loadingButton.set_Magenta();
				}
				
			}	
			else if(ServerData.Instance.connected && !ServerData.Instance.heartBeat)
			{				
				setLoadingComments("CONNECTED - WAITING FOR DATA");
				if(loadingButton){
					loadingButton.set_Yellow();
				}
			}
			
			// In LIVE mode, once boats exist and the menu is settled at MainOn, this queues
			// GUICall to show the viewers.
			if(
				StateController.Instance.hasBoats() && 
					menuState == enMenuState.MainOn
			)
			{
				mainMenuState = false;
			}
		}
	}
	
	public void promptLiveRace(){
		newRacePrompt.SetActive(true);
	}
	
	/// <summary>
	/// Setting MainCall first makes the MainHold check in liveRaceSelection fail, so accepting
	/// always restarts live mode.
	/// </summary>
	public void acceptLiveRace(){
		setMenuButtons = false;
		menuState = enMenuState.MainCall;
		liveRaceSelection();
	}
	
	/// <summary>
	/// When the menu is held over a live race that has boats, this just returns to the viewers;
	/// otherwise it switches to LIVE and starts runModeShared with no menu item.
	/// </summary>
	public void liveRaceSelection(){
		
		if (menuState == enMenuState.MainHold 
			&& StateController.Instance.hasBoats()) {
			menuState = enMenuState.GUICall;
		} else {			
			StateController.Instance.runMode = StateController.LIVE;
			StartCoroutine(StateController.Instance.runModeShared(null, true));
		}
	}
	
	public void postRaceSelection(string listItem){
		setMenuButtons = false;
		StartCoroutine(loadPostRace(listItem));
	}
	
	/// <summary>
	/// Starts runModeShared for every item whose eventVenue equals listItem. With no match, nothing
	/// starts, but the loop below still waits.
	/// </summary>
	IEnumerator loadPostRace(string listItem){
		foreach(PostRacesMenuItem tItem in StartupConfig.Instance.menuItems)
		{
			if(tItem.eventVenue == listItem)
			{
				StartCoroutine(StateController.Instance.runModeShared(tItem, false));			
			}
		}
		
		// Checked once per frame; the loading bar is updated only while methodLoading is false.
		while(StateController.Instance.postRaceState != "NULL"){
			
			
			if(!StateController.Instance.methodLoading)
			{
				setHardLoadingDetails("Loading Data...", 
					StateController.Instance.coroutineProgress,
					false);
					
				
			}
			
			// "BREAK" is reset to "NULL" and the coroutine ends while still on the menu.
			if(StateController.Instance.postRaceState == "BREAK")
			{
				StateController.Instance.postRaceState = "NULL";
				yield break;
			}
			
			yield return null;
		}
		
		while(!StateController.Instance.hasBoats()){
			yield return null;
		}
		// Queues GUICall for the next Update and then switches the camera to overhead.
		mainMenuState = false;
		CameraManager.Instance.setCameraMode(MouseOrbitZoom.OVERHEAD);
		
		
		yield return null;
	}	
}
