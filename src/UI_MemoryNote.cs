/*
 * Hides memoryNote on Start when it is assigned.
 */
using UnityEngine;

public class UI_MemoryNote : MonoBehaviour
{
	public GameObject memoryNote;
	
	void Start()
	{
		if(memoryNote != null)
		{
			memoryNote.SetActive(false);
		}
	}

}
