/*
 * Base drop-down list. populateButtons makes one button per label from a prefab, and each click
 * reports its position as a string to returnSelectButton, which subclasses override. Opening and
 * closing animate the vertical scale in Update.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_DropDownMenu : MonoBehaviour {

	public EventSystem eventSystem;
	protected float foldScale;
	
	public GameObject buttonPrefab;

    public bool bFoldOut = false;
	public string[] labelArray;
	
	protected string liveRaceString = "New Live Race"; 
	protected Color plainCol = new Color(0.9764706f, 0.9647059f, 0.94509804f, 0.6039216f);
	protected Color liveCol = new Color(1, 1, 1, 1);

    /// <summary>
    /// Opening snaps the scale to 0 so the list grows from collapsed; closing only clears the flag
    /// and Update shrinks it.
    /// </summary>
    public virtual void animateList( ){
        if (bFoldOut == false)
        {
            foldScale = 0;
            bFoldOut = true;

            this.transform.localScale = new Vector3(1f, foldScale, 1f);

        }
        else
        {
            bFoldOut = false;
        }
    }

    void Update()
    {
        if (gameObject.activeSelf)
        {
            // Exponential ease toward 1 or 0 at a rate of 12 per second.
            foldScale = Mathf.Lerp(foldScale, bFoldOut ? 1 : 0, Time.deltaTime * 12f);
            this.transform.localScale = new Vector3(1f, foldScale, 1f);
        }       
    }

    public virtual void listPanelCollapse()
    {
        bFoldOut = false;
    }

    public virtual void returnSelectButton(string button)
    {
        // The string comes from the index captured in populateButtons, so it parses to that
        // button's position.
        int selectedButton = int.Parse(button);
		Debug.Log ("got button select: " + button);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old children still exist during the
    /// rest of the frame.
    /// </summary>
    public void clearButtons()
    {              
        foreach (Transform child in gameObject.transform)
        {
            Destroy(child.gameObject);
        }
    }

    public virtual void populateButtons(string[] thisList)
    {
            for (int i = 0; i < thisList.Length; i++)
            {

                GameObject Item = Instantiate(buttonPrefab, gameObject.transform.position, gameObject.transform.rotation) as GameObject;
                Item.transform.SetParent(gameObject.transform);
                Item.transform.localScale = Vector3.one;
                Item.GetComponentInChildren<Text>().text = thisList[i];


                Button tempButton = Item.GetComponent<Button>();
                // A fresh local for each iteration lets every listener capture its own index
                // instead of the final loop value.
                string itemIndex = i.ToString();
                tempButton.onClick.RemoveAllListeners();
                tempButton.onClick.AddListener(() => this.returnSelectButton(itemIndex));

                // The live-race entry gets its child images tinted fully white.
                if (thisList[i] == liveRaceString)
                {
                    foreach (Transform child in Item.transform)
                    {
                        Image image = child.gameObject.GetComponent<Image>();
                        if (image != null)
                        {
                            image.color = liveCol;
                        }
                        
                    }
                }

            }       
    }
}
