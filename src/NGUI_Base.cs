/*
 * Base for UI handlers: Start waits frame by frame for an object tagged Engine, then caches its
 * StateController and the main camera's MouseOrbitZoom for subclasses.
 */
using UnityEngine;
using System.Collections;

public class NGUI_Base : MonoBehaviour
{
	protected StateController stateLink;
	protected MouseOrbitZoom cameraControl;

	IEnumerator Start()
	{
		while ( !GameObject.FindWithTag( "Engine" ) )
		{
			yield return null;
		}

		stateLink = GameObject.FindWithTag( "Engine" ).GetComponent<StateController>();
		cameraControl = GameObject.FindWithTag( "MainCamera" ).GetComponent<MouseOrbitZoom>();

	} // end Start
	
	void DelayedAwake()
	{

	} // end delayed Awake

} // end class
