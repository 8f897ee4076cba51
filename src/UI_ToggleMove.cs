/*
 * Eases the object's local position between offset and zero. factor moves toward 0 when bIsOffset
 * is true and toward 1 when it is false, and the position is offset × factor.
 */
using UnityEngine;

public class UI_ToggleMove : MonoBehaviour {
	public Vector3 offset;
	public float factor;
	public enum enDisableState {ACTIVE, INACTIVE, NONE};
	public enDisableState disableState = enDisableState.NONE;
	public bool bIsOffset;
	public CanvasGroup ourCanvasGroup;
	public float speed = 5.0f;

	public void setState( bool state ) {
		bIsOffset = state;
	}

	void Update() {

		// The Lerp step is scaled by frame time, so the ease slows as the object nears its target
		// and does not land on it exactly.
		factor = Mathf.Lerp( factor , bIsOffset ? 0 : 1 , Time.deltaTime * speed  );

		gameObject.transform.localPosition = offset * factor;

	}
}
