/*
 * Each LateUpdate shows the stop image only in PLAY mode and the play image otherwise. The play
 * image is white only in STOP and grey otherwise, and the stop image is white whenever it shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StateButton_PlayStop : MonoBehaviour
{
	public UI_TimeControl ourTimeControl;
	
	public Image playButton;
	public Image stopButton;
		
	Color onColor = Color.white;
	Color offColor = new Color(0.5625f, 0.5625f, 0.5625f, 1f);
		
	void LateUpdate()
	{
		playButton.gameObject.SetActive(ourTimeControl.currentPlayBackMode != UI_TimeControl.ePlayBackMode.PLAY);
		stopButton.gameObject.SetActive(ourTimeControl.currentPlayBackMode == UI_TimeControl.ePlayBackMode.PLAY);
		
		
		playButton.color = ourTimeControl.currentPlayBackMode == UI_TimeControl.ePlayBackMode.STOP ? onColor : offColor;
		stopButton.color = ourTimeControl.currentPlayBackMode == UI_TimeControl.ePlayBackMode.PLAY ? onColor : offColor;
		
	}
}
