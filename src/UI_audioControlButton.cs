/*
 * One channel button in the audio panel. createButton sets its label or commentary icon and its
 * colours and binds it to a channel. setToggleState records the state and sends it through
 * nativeProxy for that channel and type. A button that is on and switches channel sends off for
 * the old channel, then on for the new one, and destroying the button sends off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_audioControlButton : MonoBehaviour {
	public Text labelText;
	public Image colorTab, toggleTab, commentaryIcon;

	public int channel;
	private bool bToggleState;

	public string typeString = "audio";
	/// <summary>
	/// Makes sure the native side does not keep playing a channel whose button is gone.
	/// </summary>
	void OnDestroy() {
		setToggleState(false);
	}
	public void createButton(int targetChannel, string newText, Color newColor, bool bCommentary, string typeString ) {
		this.typeString = typeString;

		labelText.text = newText;
		labelText.gameObject.SetActive(!bCommentary);
		commentaryIcon.gameObject.SetActive(bCommentary);
		// Commentary buttons are moved to the front of the list.
		if(bCommentary) gameObject.transform.SetAsFirstSibling();
		colorTab.color = newColor ;
		// The toggle tab is the button's colour blended halfway toward grey.
		toggleTab.color = Color.Lerp(newColor , Color.grey , 0.5f);

		// If the button is on and its channel changes, the old channel is sent as off and the new
		// one as on.
		if(bToggleState == true && channel != targetChannel ) {
			setToggleState(false);
			channel = targetChannel;
			setToggleState(true);
		}

		channel = targetChannel;
	}

	public void setToggleState(bool state) {
		// The state is sent on every call, on or off, but only on calls are logged.
		bToggleState = state;
		if(state)  {
			Debug.Log("Got " + typeString + " StateCall: " + channel);
		}

		nativeProxy.Instance.sendAudioChannel(channel , typeString , state);
	}
}
