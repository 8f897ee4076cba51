using UnityEngine;

/// <summary>
/// Hides its own GameObject as soon as play starts.
/// </summary>
public class UI_EditorActive : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		this.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update()
	{

		
	}
}
