/*
 * Slides this object between offTarget's and onTarget's world positions, moving factor toward 1
 * while bIsOffset is set and toward 0 otherwise.
 */
using UnityEngine;

public class UI_TargetToggleMove : UI_ToggleMove
{
	public GameObject onTarget;
	public GameObject offTarget;
	
	// Update is called once per frame
	void Update () 
	{
		factor = Mathf.MoveTowards(factor, bIsOffset ? 1 : 0, Time.deltaTime * speed);
		this.gameObject.transform.position = Vector3.Lerp(offTarget.transform.position,
			onTarget.transform.position, factor);
	}
}
