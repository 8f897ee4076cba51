using UnityEngine;

/// <summary>
/// One audio or video stream, and the button that controls it.
/// </summary>
public class mediaChannel
{
	public int channel;
	public int boat;
	public bool bCommentary;
	public GameObject attachedButton;
}
