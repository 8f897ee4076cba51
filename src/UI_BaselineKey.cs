/*
 * Singleton panel that shows a header and a message, opened and closed through a UI_ToggleMove on
 * the same object. SetMenu must be called before Show or Hide, because it registers the instance
 * and caches the toggle; setStrings changes only the texts it is given.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_BaselineKey : MonoBehaviour { 

	private static UI_BaselineKey instance = null;
	public static UI_BaselineKey Instance{ get {return instance; } }

	public bool show;

	private UI_ToggleMove thisToggle;

	public Text header;
	public Text message;
	
	public void SetMenu(){
		DontDestroyOnLoad (this);
		if (instance) 
		{
			// A second copy removes its own component and keeps the first instance registered.
			Destroy(GetComponent<UI_BaselineKey>());
			Debug.LogError("Duplicate attempt to create a Base line key on " + gameObject.name); //<- destroy this, not that
			return;
		}
		else
		{
			instance = this;
		}

		thisToggle = gameObject.GetComponent< UI_ToggleMove>();

	}
	
	public void Show(){
		show = true;
		thisToggle.setState(false);
	}
	
	public void Hide(){
		show = false;
		thisToggle.setState(true);
	} 

	public void setStrings( string newHeader, string newMessage )
	{
		// Null leaves the current text unchanged, so either field can be updated alone.
		if (newHeader != null)
			header.text = newHeader;

		if (newMessage != null)
			message.text = newMessage;
	}

	// Use this for initialization
	public void Start () {

	}
}
