/*
 * Base for OnGUI drawing: each OnGUI pass calls the overridable DrawGUIElements, and the object
 * survives scene loads.
 */
using UnityEngine;

public class OnGUIDisplayObject : MonoBehaviour {
	public virtual void DrawGUIElements() {}

	private void Awake() {
		DontDestroyOnLoad(this);
	}

	void OnGUI() {
		DrawGUIElements();
	}
}
