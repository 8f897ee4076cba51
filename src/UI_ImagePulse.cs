using UnityEngine;
using UnityEngine.UI;

public class UI_ImagePulse : MonoBehaviour
{
    public Image ourImage;
    public Color imageColor, imageClear;
    public float pulseRate = 3;

	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
        // Sine is remapped from -1..1 to 0..1, so the colour swings fully between imageClear and
        // imageColor.
        ourImage.color = Color.Lerp(imageClear, imageColor, (Mathf.Sin(Time.time * pulseRate) * 0.5f) + 0.5f);
	}
}
