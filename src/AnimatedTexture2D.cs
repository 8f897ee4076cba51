using UnityEngine;

/// <summary>
/// Flip-book texture animation; Value is its progress from 0 to 1, playDirection 1 forwards and -1 backwards.
/// </summary>
public class AnimatedTexture2D : MonoBehaviour
{
	public float duration = 1f;
	public int playDirection = 1;
	public float Value;

	void Update()
	{
		Value = Mathf.Clamp01(Value + playDirection * Time.deltaTime / duration);
	}
}
