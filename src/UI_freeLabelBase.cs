/*
 * Base for objects that carry a free-floating label. setupLabel registers the object with the
 * active race, using the phone prefab on phones and the standard prefab on other devices. getLabel
 * is virtual and returns 0 here.
 */
using UnityEngine;

public class UI_freeLabelBase : MonoBehaviour {
	public GameObject labelPrefab, phoneLabelPrefab;

	/// <summary>
	/// Read-only views of the two public flags below.
	/// </summary>
	public bool inhibit { get { return bInhibit; }}
	public bool display { get { return bDisplay; }}
	public bool bInhibit, bDisplay;

	public virtual void setupLabel() {
		if(StateController.Instance.deviceType != StateController.enDeviceType.PHONE )  {
			StateController.Instance.getActiveYachtRace().registerFreeLabel(gameObject , labelPrefab , this);	
		} else {
			StateController.Instance.getActiveYachtRace().registerFreeLabel(gameObject , phoneLabelPrefab , this);	
		}
	}

	public virtual float getLabel(SpeedUnit units) {
		return 0.0f;
	}
}
