/// <summary>
/// One historical event in the menu: its label, and the folder and files holding its event XML
/// and race data.
/// </summary>
[System.Serializable]
public class PostRacesMenuItem
{
	public string eventVenue;
	public string eventFolder;
	public string eventFilename;
	public string raceFilename;
}
