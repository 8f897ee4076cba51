using UnityEngine;

/// <summary>
/// Runs in the editor too, so the rope follows the points while editing.
/// </summary>
[ExecuteInEditMode]
public class Rigging_toObjects : MonoBehaviour {
	public LineRenderer thisLineRenderer;
	public GameObject[] targetPoints;



	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(thisLineRenderer) {
			UpdateLineRenderer();
		}
	}

	void UpdateLineRenderer() {
		// Needs at least targetPoints.Length positions on the LineRenderer; points are converted
		// into this object's local space.
		for(int i = 0; i< targetPoints.Length; i++) {
			thisLineRenderer.SetPosition(i, transform.InverseTransformPoint(targetPoints[i].transform.position));
		}
	}
	
}
