using UnityEngine;

/// <summary>
/// Start and Update are empty; the component does nothing by itself.
/// </summary>
public class UI_freeLabelParent : MonoBehaviour {

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
