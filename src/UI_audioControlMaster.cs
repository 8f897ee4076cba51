/*
 * Manages the panel of audio channel buttons. addButton creates a button from the prefab, puts it
 * in the toggle group, configures it and tracks it in attachedButtons; updateButton reconfigures a
 * channel's existing button. removeButton destroys the button, sends its channel off, and turns
 * the panel toggle off once none are left. Each frame the canvas alpha eases toward 1 when the
 * toggle is on and buttons exist, and the slide-in state is cleared whenever the race is not live.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UI_audioControlMaster : MonoBehaviour {
	public GameObject buttonsBase, audioButtonPrefab;
	public ToggleGroup ourToggleGroup;
	public UI_ToggleMove ourToggleMove;
	public CanvasGroup audioButtonCanvas;
	public Toggle ourToggleButton;

	private float alphaValue;
	private List<GameObject> attachedButtons = new List<GameObject>();
	/// <summary>
	/// Maps 0..1 linearly, so the canvas alpha currently equals alphaValue.
	/// </summary>
	AnimationCurve alphaCurve = new AnimationCurve( new Keyframe(0 , 0) , new Keyframe(1 , 1) );

	public string typeString = "audio";
	void OnEnable() {
	}

	public GameObject addButton(int channel , string buttonName , Color buttonColor, bool bCommentary ) {
		GameObject newButton = (GameObject)Instantiate(audioButtonPrefab , gameObject.transform.position , Quaternion.identity);
		newButton.transform.SetParent(buttonsBase.transform);
		newButton.transform.localScale = Vector3.one;
		UI_audioControlButton ourControl = newButton.GetComponent<UI_audioControlButton>();
		// Sharing one ToggleGroup lets only one channel button be on at a time.
		ourControl.GetComponent<Toggle>().group = ourToggleGroup;
		ourControl.createButton(channel , buttonName , buttonColor , bCommentary , typeString);
		if(!attachedButtons.Contains(newButton)) attachedButtons.Add(newButton);
		// The panel slides in only for live races.
		ourToggleMove.setState( attachedButtons.Count > 0 && StateController.Instance.isLive()); 
		return newButton;
	}

	public bool removeButton( mediaChannel thisMedia ) {
		attachedButtons.Remove(thisMedia.attachedButton);
		Destroy(thisMedia.attachedButton);
		// Unity's Destroy takes effect at the end of the frame, so the component can still be
		// reached here to send the channel off.
		thisMedia.attachedButton.GetComponent<UI_audioControlButton>().setToggleState(false);
		ourToggleMove.setState( (attachedButtons.Count>0) );
		if(attachedButtons.Count==0) ourToggleButton.isOn = false;
		return true;
	}

	public bool updateButton( mediaChannel thisMedia , int thisChannel , string name , Color boatCol , bool bCommentary  ) {
		thisMedia.attachedButton.GetComponent<UI_audioControlButton>().createButton(thisChannel , name , boatCol , bCommentary, typeString );
		return true;
	}

	void Update() {
		// At 2 units per second a full fade takes 0.5 s.
		alphaValue = Mathf.MoveTowards( alphaValue , (ourToggleButton.isOn && attachedButtons.Count > 0) ? 1 : 0 , Time.deltaTime * 2);
		if(audioButtonCanvas!=null) audioButtonCanvas.alpha = alphaCurve.Evaluate(alphaValue);
		// Clears the slide-in state for races that are not live even if addButton set it earlier.
		if(StateController.Instance.isLive()==false && ourToggleMove.bIsOffset) ourToggleMove.setState(false);
	}

}
