/*
 * Keeps an inspector-filled texture array and hands out entries by name through a static instance
 * set in Awake; because it runs in edit mode, ticking bSortList reorders the array by name on the
 * next Update and clears the flag.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TextureManager:MonoBehaviour
{
	public bool bSortList = false;
    public Texture2D[] textureArray;
    private static TextureManager instance = null;

	public static TextureManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Trims the requested name and scans linearly, so the first exact match wins; with no match it
    /// logs an error and returns null.
    /// </summary>
    public Texture2D getTexture(string name)
    {
		name = name.Trim();
        for (int i = 0; i < textureArray.Length; i++)
        {
            if (textureArray[i].name == name)
            {
                return textureArray[i];
            }   
        }
        Debug.LogError("Could not find texture: " + name + ".");
        return null;
    }

	private void Awake()
	{
        instance = this;
    }
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		if(bSortList)
		{
			bSortList = false;
			sortTextureArray();
		}	
	}
	
	void sortTextureArray()
	{
		List<Texture2D> sortedList = new List<Texture2D>();
		for(int i = 0; i < textureArray.Length; i++)
		{
			sortedList.Add(textureArray[i]);
		}
		sortedList.Sort(SortByName);
		for(int i = 0; i < sortedList.Count; i++)
		{
			textureArray[i] = sortedList[i];
		}
	}
	
	static int SortByName(Texture2D o1, Texture2D o2) {
    return o1.name.CompareTo(o2.name);
	}
}
