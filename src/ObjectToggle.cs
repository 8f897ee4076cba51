/*
 * Mirrors a received toggle state onto toggleObject's active flag, doing nothing when none is
 * assigned.
 */
using UnityEngine;

public class ObjectToggle : MonoBehaviour {
	public GameObject toggleObject;
	public void OnToggle(bool state) {
		if(toggleObject) {
			toggleObject.SetActive(state);
		}
	}
}
