using UnityEngine;

public class DontDestroy : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Keeps this component's GameObject alive across scene loads.
		DontDestroyOnLoad(this);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
