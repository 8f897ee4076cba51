/*
 * Race drop-down that rebuilds its buttons each time it opens. In live mode it offers only the New
 * Live Race entry, and only when one is available. Otherwise it lists post races, with the live
 * entry appended last when available, and a selection picks either the live race or a post race by
 * index.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

public class UI_DropDown_Races : UI_DropDownMenu {

	// Use this for initialization
	void Start () {

		transform.localScale = new Vector3 (1f, 0f, 1f);
		gameObject.SetActive (false);
	}
		

	public override void animateList( ){
		if (bFoldOut == false)
		{
			foldScale = 0;
			bFoldOut = true;
			
			this.transform.localScale = new Vector3(1f, foldScale, 1f);

			// Rebuilt on every opening, so the list reflects the current state.
			populateRaces();
		}
		else
		{
			bFoldOut = false;
		}
	}
	
	public void populateRaces(){
		clearButtons ();

		if (StateController.Instance.isLive()) {
			if( StateController.Instance.newRaceAvaliable ) {
                string[] listOfRaces = new string[1];
                    listOfRaces[0] = liveRaceString;
                populateButtons(listOfRaces);
                }
				
		}
		else
        {
            string[] postRaces = StateController.Instance.postRaces.getList();
            if (StateController.Instance.newRaceAvaliable)
            {
                // Example: three post races plus a live one give four labels, with the live entry
                // at index 3.
                string[] fullString = new string[postRaces.Length + 1];
                for (int i = 0; i < postRaces.Length; i++)
                {
                    fullString[i] = postRaces[i];
                }
                fullString[postRaces.Length] = liveRaceString;
                postRaces = fullString;

                populateButtons(postRaces);
            }
            else
            {
                populateButtons(postRaces);
            }

        }
	}

	public override void returnSelectButton(string button)
	{			
		int selectedButton = int.Parse(button);
	

			if ( StateController.Instance.newRaceAvaliable ) {
				// An index equal to the post-race count is the appended live entry; in live mode
				// the only entry is the live one.
				if( selectedButton == StateController.Instance.postRaces.getList().Length || StateController.Instance.isLive()){
					this.listPanelCollapse();
					UI_MainMenuHandler.Instance.acceptLiveRace();
				}
				else {
					this.listPanelCollapse();
					StateController.Instance.setPostRace (selectedButton);
				}
				
			}
			else {
				this.listPanelCollapse();
				StateController.Instance.setPostRace (selectedButton);
			}
	}
}
