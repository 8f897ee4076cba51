using UnityEngine;

/// <summary>
/// One audio or video stream, and the button that controls it.
/// </summary>
public class mediaChannel
{
	public GameObject attachedButton;
}
