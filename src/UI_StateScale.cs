/*
 * Eases the rect's size between falseSize and trueSize after state changes. The blend moves 3
 * units per second, so a full switch takes a third of a second.
 */
using UnityEngine;

public class UI_StateScale : MonoBehaviour
{
	public bool state;
	
	RectTransform ourRect;
	float lerp = 1f;
	
	public Vector2 trueSize = new Vector2(27f, 27f);
	public Vector2 falseSize = new Vector2(35f, 35f);
	// Use this for initialization
	void Start () {
		ourRect = this.gameObject.GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		lerp = Mathf.MoveTowards(lerp, state ? 1 : 0, Time.deltaTime * 3f);
		ourRect.sizeDelta = Vector2.Lerp(falseSize, trueSize, UI_Math.evaluateLerp(lerp));
		
	}
	
	public void setState(bool bstate)
	{
		state = bstate;
	}
}
