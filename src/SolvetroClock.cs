/*
 * Draws a race clock and a next-mark panel at the bottom right with immediate-mode GUI, animated
 * by the inherited fade value. As fade grows, the clock top slides up, the mark panel slides
 * sideways and the clock text fades in, each over the share of the range set by its balance field.
 * Nothing is drawn while hidden, without a stateLink, or without an active yacht race.
 */
using UnityEngine;

public class SolvetroClock : FleetClock {

	public Texture2D markGraphic;
	/// <summary>
	/// x and y are distances in from the right and bottom screen edges, and z and w are width and
	/// height; clockVect4 and fontVect4 are read the same way.
	/// </summary>
	public Vector4 markVect4;
	public float topFadeBalance = 0.3f; 
	public float markFadeBalance = 0.7f;
	public float textFadeBalance = 0.7f;
	private float markScroll;
	public float markScrollDist = -77.0f;
	private string markLabel;

	public Texture2D clockTop;
	public Texture2D clockBacking;
	public Vector4 clockVect4;
	public float clockScrollDist = 30f;
	private float clockScroll;

	public GUIStyle clockFont;
	public GUIStyle textFont;
	public GUIStyle textFontBG;
	public Vector4 fontVect4;
	
	void OnGUI() {
		if(hidden) return;
		if(!stateLink) return;
		if(!stateLink.HasActiveYachtRace()) return;

		// The panel starts moving only once fade passes 1-markFadeBalance: with 0.7, fade 0.3
		// gives no shift and fade 0.65 gives half of markScrollDist.
		markScroll = Mathf.Lerp(0,markScrollDist, Mathf.Clamp01((fade-(1-markFadeBalance))/markFadeBalance));
		GUI.DrawTexture(new Rect(Screen.width-markVect4[0]+markScroll,Screen.height-markVect4[1],markVect4[2],markVect4[3]),markGraphic);
		markLabel = stateLink.getMarkLabel ();
		// The label is drawn twice in the same rectangle, textFontBG first, so textFont lands on
		// top of it.
		GUI.Label(new Rect(Screen.width-markVect4[0]+markScroll,Screen.height-markVect4[1],markVect4[2],markVect4[3]),markLabel,textFontBG);
		GUI.Label(new Rect(Screen.width-markVect4[0]+markScroll,Screen.height-markVect4[1],markVect4[2],markVect4[3]),markLabel,textFont);

		GUI.DrawTexture(new Rect(Screen.width-clockVect4[0],Screen.height-clockVect4[1],clockVect4[2],clockVect4[3]),clockBacking); // draw the backing
		// The top finishes sliding when fade reaches topFadeBalance; with 0.3, fade 0.15 gives
		// half of clockScrollDist.
		clockScroll = Mathf.Lerp(0,clockScrollDist, Mathf.Clamp01(fade/topFadeBalance));
		GUI.DrawTexture(new Rect(Screen.width-clockVect4[0],Screen.height-clockVect4[1]-clockScroll,clockVect4[2],clockVect4[3]),clockTop); // draw the top to match into place


		// draw the numbers
		if(fade > 0) {
			Color thisColor;
			thisColor = Color.white;
			thisColor.a = Mathf.Clamp01((fade-(1-textFadeBalance))/textFadeBalance);
			GUI.color = thisColor;
			GUI.Label(new Rect(Screen.width-fontVect4[0],Screen.height-fontVect4[1],fontVect4[2],fontVect4[3]),clockText,clockFont);
			// GUI.color is reset so later GUI drawing is not tinted by the text alpha.
			GUI.color = Color.white;
		}
	}
}
