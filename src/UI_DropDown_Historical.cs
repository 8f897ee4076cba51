/*
 * Drop-down of historical events. The Start coroutine waits until StartupConfig exists and has
 * menu items, builds one button per event venue, and then hides the list. A selection switches
 * StateController to post-race mode for the chosen item, and hist_button turns green while open
 * and white when closed.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

public class UI_DropDown_Historical : UI_DropDownMenu {

	public UI_MainMenuButton hist_button;

	IEnumerator Start ()
	{

		while (StartupConfig.Instance == null) {  //check event startup config is ready
			yield return null;
		}

		// Polls every frame, so the list is filled only once entries exist.
		while (StartupConfig.Instance.menuItems.Length == 0) {  //populates, so it can be empty if StartupConfig not ready
			yield return null;
		}

		populateMenuItems (StartupConfig.Instance.menuItems);

		transform.localScale = new Vector3 (1f, 0f, 1f);
		// Starts collapsed and inactive until animateList opens it.
		gameObject.SetActive (false);
	}


	public void populateMenuItems(PostRacesMenuItem[] theseEvents)
	{
		string[] listOfEvents = new string[theseEvents.Length];
		for (int i = 0; i < theseEvents.Length; i++) {
			listOfEvents [i] = theseEvents [i].eventVenue;
		}

		// Labels are built in the same order as menuItems, so button i corresponds to
		// menuItems[i].
		labelArray = listOfEvents;

		populateButtons (listOfEvents);
	}

	public override void returnSelectButton (string button)
	{
			int selectedButton = int.Parse(button);

		this.listPanelCollapse();

			StateController.Instance.runMode = StateController.POSTRACE;
			// Runs through StateController's coroutine, started on this component.
			StartCoroutine( StateController.Instance.runModeShared(StartupConfig.Instance.menuItems[selectedButton], false ) );
		
	}

	public override void animateList( ){
		if (bFoldOut == false)
		{
			foldScale = 0;
			bFoldOut = true;

			if( hist_button != null )
				hist_button.set_Green();

			this.transform.localScale = new Vector3(1f, foldScale, 1f);

		}
		else
		{
			if( hist_button != null )
				hist_button.set_White();

			bFoldOut = false;
		}
	}

	public override void listPanelCollapse ()
	{
		bFoldOut = false;

		if( hist_button != null )
			hist_button.set_White();
	}
}
