/*
 * Each frame, disables the sibling Button while postRaceState reads "LOADING" or "BINARYLOADING",
 * or while no StateController exists; otherwise enables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MenuLoadDisable : MonoBehaviour
{
	Button ourButton;
	// Use this for initialization
	void Start () {
		ourButton = this.gameObject.GetComponent<Button>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(StateController.Instance != null)
		{
			if(StateController.Instance.postRaceState == "LOADING" ||
				StateController.Instance.postRaceState == "BINARYLOADING")
				ourButton.interactable = false;
			else
				ourButton.interactable = true;
		}
		else
		{
			ourButton.interactable = false;
		}
	}
}
