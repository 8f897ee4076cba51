using UnityEngine;

/// <summary>
/// Fleet clock whose fade only advances once the background animation, played backwards, has reached its start. When the clock is not visible the fade goes back down.
/// </summary>
public class TorronixFleetClock : FleetClock 
{
	public GUISkin gSkin;
	public AnimatedTexture2D background;
	public Texture2D clockBg;
	public int yBottom; //This is the last value we wish the display to draw to. 
	public Color  textColour;
	public Vector2  clockOffset = new Vector2(400, 400);
	public Vector2  textOffset =  new Vector2(10, 10);
	
	
    public override void Fade()
		
    {
		if (vis)
        {
			background.playDirection = -1;
			
			//The fade only advances once the background animation has played back to its first frame. 
			if(Mathf.Approximately(background.Value, 0))fade = Mathf.Clamp(fade + Time.deltaTime, 0, 0.8f); 
			
            return;
        }
		// When hidden, the fade falls at the same rate it rises and stops at zero; 0.8 caps it in
		// both directions.
		fade = Mathf.Clamp(fade - Time.deltaTime, 0, 0.8f); 
		
		
    }
}
