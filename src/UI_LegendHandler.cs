using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;

using System.Collections.Generic;
using UnityEngine.UI; 

public class UI_LegendHandler : MonoBehaviour {

	public GameObject 					prefabEntry;

	public List<GameObject>				itemList = new List<GameObject>();


	// Use this for initialization
	void Start () {
	
		populateList();	
	
	}

	/// <summary>
	/// Fills the panel with ten placeholder entries regardless of how many boats the race has.
	/// </summary>
	private void populateList(){

		// Need enough for the max number of boats - 10 for testing only
		for (int i = 0; i < 10 ; i++){

			GameObject go = (GameObject)Instantiate(prefabEntry, gameObject.transform.position, gameObject.transform.rotation);
			
			// Setting parent directly keeps the world position, rotation and scale. The scale is
			// then reset to match the parent.
			go.transform.parent= gameObject.transform;
			
			go.transform.localScale = Vector3.one;
			
			
		}

	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
