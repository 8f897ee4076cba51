using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/* Custom metadata trackable by SailSim  */
[Serializable]
public class customBoatData
{
    public string key = "key";
	public string value = "value";

    public customBoatData(string newKey,string newValue)
    {
        key = newKey;
        value = newValue;
    }
}

/*An AC Yacht or Race Boat entry. Trackable by SailSim */
[Serializable]
public class yachtEntry {

	// General info

	public int bowNumber;
	public string teamName;
	public string legendHover;
	public string flag = "NONE";
	public string teamLabel;
	public Color colour = new Color(1.0f,0.0f,0.0f,1.0f);

	// The texture to use as the boat skin
	public Texture2D boatTexture;

	// Flags texture details
	public Texture2D flagTexture;

	// Model Details
	public string overrideModel = String.Empty;

    // Any custom data defined for this boat from the XML, pena, startorder etc
    public List<customBoatData> customData = new List<customBoatData>();
}


/* This is a Terrain File.  Required by SailSim */
[Serializable]
public class terrainFile {

    /* True if this mission can be rendered. */
	public bool bTerrainSubsists = true;

    /* Current value is 1 */
	public int version = 1;

	public string oceanDetailsFilename = "defaultocean.xml";
	public string coordsFilename = String.Empty;

	public string iPadTerrain = String.Empty;
	public string iPhoneTerrain = String.Empty;
	public string androidTerrain = String.Empty;
	public string webTerrain = String.Empty;
	public string wglTerrain = String.Empty;
	public string standaloneTerrain = String.Empty;
	public string universalTerrain = String.Empty;
}
