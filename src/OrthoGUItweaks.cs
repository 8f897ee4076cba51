/*
 * Sets this camera's orthographic size from StateController's device type, only when the type
 * changes: phone and tablet get their own sizes, any other type webSize. Since priorSet starts as
 * WEB, a web device never triggers a write and the camera keeps its scene size.
 */
using UnityEngine;

public class OrthoGUItweaks : MonoBehaviour {
	private Camera ourCam;
	public	float webSize 		= 1000;
	public	float tabletSize 	= 800;
	public	float phoneSize 	= 500;

	public	StateController.enDeviceType priorSet= StateController.enDeviceType.WEB;

	void Start () {
		ourCam = gameObject.GetComponent<Camera>();
	}

	void Update () {
		if(priorSet != StateController.Instance.deviceType) {
			priorSet = StateController.Instance.deviceType;
			if(StateController.Instance.deviceType == StateController.enDeviceType.PHONE) {
				ourCam.orthographicSize = phoneSize;
			} else if (StateController.Instance.deviceType == StateController.enDeviceType.TABLET) {
				ourCam.orthographicSize = tabletSize;
			} else {
				ourCam.orthographicSize = webSize;
			}
		}
	}
}
