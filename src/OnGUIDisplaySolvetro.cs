/*
 * Loads a score table and draws it as a ranked two-column list with Unity's immediate-mode GUI.
 * Start runs a coroutine that downloads scoresFile through a URL from FileLoadManager, keeps lines
 * containing a semicolon, sorts them by score and splits them into boatNames and boatScores;
 * DrawGUIElements reads those arrays on each OnGUI pass. Until boatNames is filled, including
 * after a download error, only a loading panel is drawn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class OnGUIDisplaySolvetro : OnGUIDisplayObject {
	public 	TextAsset		raceStats;
	public	string			raceStatsString;
	public	List<string>	boatRecords;
			string[]		boatNames;
			string[]		boatScores;

	public 	string 			scoresFile = "SolvetroScores.txt";

	public	GUIStyle		titles;
	public	GUIStyle		titlesBG;
	public	GUIStyle		scores;
	public	GUIStyle		scoresBG;

	public	float			lineLength = 120;
	public	float			lineHeight = 30;
	public	float			lineMargin = 16;
	public	float			backingBorder = 30;

	public	Vector2			listOffset;
	public	Texture2D		backingTexture;
	public	Texture2D		rowTexture;

	void Start() {
		if(scoresFile!=null) {
			StartCoroutine(GetRaceStats());
		}
	}

	IEnumerator GetRaceStats()  
	{
		WWW www = new WWW(FileLoadManager.Instance.FormDownLoadFileString(scoresFile,true));
		Debug.Log(www.url);
		yield return www;
		if(www.error != null) {
			Debug.Log(www.error);
			yield break;
		} else {
			Debug.Log("Loaded Race Scores File");
		}
		raceStatsString = www.text;

		// Lines split on '\n'; each kept record is "name;score", with the name in field 0 and the
		// score in field 1.
		string[] lines = raceStatsString.Split (new char[]{'\n'});
		if(boatRecords != null) {
			boatRecords.Clear();
		}
		for(int i=0; i<lines.Length; i++) {
			if(lines[i].Contains(";")) {
				boatRecords.Add (lines[i]);
			}
		}
		boatRecords.Sort(SortByScore);

		// The arrays are filled from the sorted list, so index i is rank i+1 in both.
		boatNames = new string[boatRecords.Count];
		boatScores = new string[boatRecords.Count];
		for(int i=0; i<boatRecords.Count; i++) {
			string[] entry = boatRecords[i].Split (new char[]{';'});
			boatNames[i] = entry[0];
			boatScores[i] = entry[1];
		}
	}

	/// <summary>
	/// Ascending by the parsed second field, so the lowest score ranks first and an unparsable
	/// score counts as 0: "B;9" sorts before "A;12.5".
	/// </summary>
	static int SortByScore(string item1, string item2) {
		string[] fields1 = item1.Split (new char[]{';'});
		string[] fields2 = item2.Split (new char[]{';'});

		float score1 = 0f;
		float score2 = 0f;
		float.TryParse(fields1[1], out score1);
		float.TryParse(fields2[1], out score2);

		return score1.CompareTo(score2);
	}

	/// <summary>
	/// Shows a "Loading..." panel until boatNames exists, then lays rows out in two columns, the
	/// first of (Count+1)/2.
	/// </summary>
	public override void DrawGUIElements() {
		if(boatNames == null) {
			GUI.DrawTexture(new Rect		(listOffset[0]		-backingBorder	-(lineMargin/2f), Screen.height-listOffset[1]	-((lineHeight/2)		)	-backingBorder, 
			                               						backingBorder*2+(lineLength*2),		  (backingBorder*2)+(lineHeight/2)),		backingTexture);
			GUI.DrawTexture(new Rect		(listOffset[0]		,									Screen.height-listOffset[1]	-lineHeight						, 
			                               						lineLength-lineMargin,				  lineHeight)				,		rowTexture);
			GUI.Label(new Rect				(listOffset[0]		,									Screen.height-listOffset[1]	-lineHeight						,
			                               						lineLength-lineMargin,				  lineHeight)				,		"Loading...",titles);
		} else {
			// GUI y grows downward, so Screen.height - listOffset.y is the list's bottom edge; the
			// backing starts half a line per record plus the border above it and reaches the
			// border below it.
			GUI.DrawTexture(new Rect		(listOffset[0]		-backingBorder	-(lineMargin/2f), Screen.height-listOffset[1]	-(((boatNames.Length)*lineHeight)/2)			-backingBorder, 
		                 	              		 				backingBorder*2+(lineLength*2),		  (backingBorder*2)+((boatNames.Length*lineHeight)/2))	,		backingTexture);
			// Rows per column, at least one. With an odd count the first column holds the extra row.
			int half = Mathf.Max(1, (boatRecords.Count+1)/2);
			for(int i=0; i<boatRecords.Count; i++) {
				// adjustedIDX counts up from the bottom, so each column's first row is drawn
				// highest. With 5 records, half is 3: rows 0 to 2 fill column 0 at 3, 2 and 1
				// lines up, rows 3 and 4 fill column 1 at 3 and 2.
				float adjustedIDX = half - (i%half);
				GUI.DrawTexture(new Rect		(listOffset[0] + (Mathf.FloorToInt(i/half)*lineLength),Screen.height-listOffset[1] -(  adjustedIDX*lineHeight), 
				                               						lineLength-lineMargin,			    lineHeight)				,		rowTexture);
				// Name and score share one rect, and the titles and scores styles place them
				// apart.
				GUI.Label(new Rect				(listOffset[0] + (Mathf.FloorToInt(i/half)*lineLength),Screen.height-listOffset[1] -(  adjustedIDX*lineHeight), 
				                               						lineLength-lineMargin,				lineHeight)				,		(""+(i+1))+": "+boatNames[i],titles);
				GUI.Label(new Rect				(listOffset[0] + (Mathf.FloorToInt(i/half)*lineLength),Screen.height-listOffset[1] -(  adjustedIDX*lineHeight), 
				                               						lineLength-lineMargin,				lineHeight)				,		boatScores[i]+"  ",scores);
			}
		}
	}
}
