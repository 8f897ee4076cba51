using UnityEngine;

/// <summary>
/// Base of the fleet clocks: the text to show, whether it is visible, and the fade the views draw with.
/// </summary>
public class FleetClock : MonoBehaviour
{
	public StateController stateLink;
	public bool hidden, vis;
	public float fade, fadeMax = 1f;
	public string clockText = "";

	public virtual void Fade()
	{
	}
}
