using UnityEngine;

[System.Serializable]
public class cameraReturnValues
{
	public string name;
	public int command;
}

/// <summary>
/// Maps popup entries and number keys to CameraManager view modes.
/// </summary>
public class NGUI_CameraHandler : NGUI_Base 
{
	private int camViewMode = 9;

	public cameraReturnValues[] cameraCommands;
	public UIPopupList ourPopupList;

	void Awake()
	{
		if (ourPopupList)
		{
			// Rebuilds the popup from cameraCommands so the list and the command table stay in
			// step.
			ourPopupList.items.Clear();

			for ( int index = 0; index < cameraCommands.Length; index ++)
			{
				ourPopupList.items.Add( cameraCommands[ index ].name );

			} // end populate

		} // end if

	} // end awake

	public void onZoomIn()
	{
		// A factor below 1 moves the camera in; 1.08 out and 0.93 in are close to reciprocal, so
		// they roughly undo each other.
		CameraManager.Instance.commandGUIZoom(0.93f);

	} // end onZoomIn

	public void onZoomOut()
	{
		CameraManager.Instance.commandGUIZoom(1.08f);

	} // end onZoomOut

	public void CameraSelectionChange( string selectedItemName )
	{
		foreach( cameraReturnValues returnValue in cameraCommands )
		{
			// Every entry with the matching name is applied, so duplicate names run each command
			// in order.
			if ( returnValue.name == selectedItemName )
			{
				setCamViewMode( returnValue.command, true );
			}

		} // end each command

	} // end CameraSelectionChange

	void Update()
	{
		// Keys 1 to 6 and 0 map directly to mode numbers; mode 0 has no popup entry unless one is
		// configured.
		if ( Input.GetKeyDown("1") )
		{
			setCamViewMode( 1, true );

		} // end Alpha1
		
		if ( Input.GetKeyDown("2") )
		{
			setCamViewMode( 2, true );
			
		} // end Alpha
		
		if ( Input.GetKeyDown("3") )
		{
			setCamViewMode( 3, true );
			
		} // end Alpha
		
		if ( Input.GetKeyDown("4") )
		{
			setCamViewMode( 4, true );
			
		} // end Alpha
		
		if ( Input.GetKeyDown("5") )
		{
			setCamViewMode( 5, true );
			
		} // end Alpha
		
		if ( Input.GetKeyDown("6") )
		{
			setCamViewMode( 6, true );
			
		} // end Alpha
		
		if ( Input.GetKeyDown("0") )
		{
			setCamViewMode( 0, true );
			
		} // end Alpha 0

	} // end Update

	/// <summary>
	/// overideChanged is not read here.
	/// </summary>
	public void setCamViewMode( int mode, bool overideChanged )
	{
		if ( CameraManager.Instance != null )
		{
			CameraManager.Instance.setCameraMode( mode );

		} // end changes

	} // end cam mode

} // end class
