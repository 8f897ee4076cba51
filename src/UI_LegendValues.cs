/*
 * Drives one leaderboard row bound to a YachtWrapper. setvalues takes the place, name, gap text,
 * colour and alpha chosen by the leaderboard, and writes only what differs from its cached copies.
 * The controller's boat status replaces the gap text with a status code, the flag sprite is built
 * once, and the backing alpha is scaled by standardAlpha. LateUpdate destroys the row if it has no
 * yacht or its yacht points at another row, and doSelect makes the camera follow the yacht.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.EventSystems;

public class UI_LegendValues : MonoBehaviour {
	
	public YachtWrapper		ourYacht;		
	
	
	public  float standardAlpha = 0.75f;
	
	public int _newPlace = -1;
	
	public int _boatStatus = -1;
	/// <summary>
	/// Indexed by boatStatus: 0 gives an empty status so the gap text shows, and values of 7 or
	/// more show "Problem".
	/// </summary>
	private string[] statusValues = { string.Empty, "DNS", "DNF", "RTD", "OCS", "DSQ", "NoData"};
	
	public string _newName = "X";
	public string _hintName = "X";
	public string _newTime = "X";
	
	private Color _newColor = Color.black;
	private float _setAlpha = -1.0f;
	
	private int _flagIconSet = -1;

	public int					mPlacing;

	public Text					name;
	public Text 				placing;
	public Text 				time;
	public Image 				colorTab;

	public Image 				backing;
	public Image[] 				backings;

	public GameObject			penaltyTab;
	
	public Image				flag;
	
	//		Stats Details
	public bool 				bStatsVisible = false;
	protected float 			statsFold = 0;
	
	protected int 				boatStatus = 0;



	
	public bool placingIs(int thisPlacing){
		
		if (_newPlace != thisPlacing) return false;
		
		return true;
		
	}
	
	/// <summary>
	/// siblingPlace is zero-based and the stored place is one-based: sibling 2 gives place 3.
	/// </summary>
	public virtual void setPlacing(int siblingPlace){
		
		
		gameObject.transform.SetSiblingIndex(siblingPlace);
		
		_newPlace = siblingPlace+1;

	
	}
	
	public virtual void setvalues(int newPlace, string newName, string hintName, string newTime, Color newColor, float setAlpha, YachtWrapper newYacht){
		
		if (ourYacht != newYacht){
			
			ourYacht = newYacht;
			
		}
		
		if (newName != _newName){
			_newName = newName;
			
			// Names over 18 characters after trimming become their first 15 plus "...", which is
			// 18 characters. _newName keeps the full name for the change test.
			if (newName.Trim().Length > 18){
				
				newName = newName.Trim().Substring(0,15) + "...";
				
			}
			
			name.text = newName;
		}
		
		if ((newPlace != _newPlace)  && (placing.IsActive())){
			
			placing.text = newPlace.ToString().Trim();
			
			// Renamed to the two-digit place plus the name, such as 03_Name, and only while the
			// placing text is active.
			this.gameObject.name = newPlace.ToString("00") + "_" + newName;
			
			_newPlace = newPlace;
			
		}

		
		
		if (_boatStatus != ourYacht.contr.boatStatus){
			
			_boatStatus = ourYacht.contr.boatStatus;
			boatStatus = ourYacht.contr.boatStatus;
			
			if (boatStatus < statusValues.Length){
				
				time.text = statusValues[boatStatus];
				
			}else {
				
				time.text = "Problem";
				
			}
			_newTime = time.text;
			
			
			
		}
		
		// Gap text is written only while the status is 0; otherwise the status code set above
		// stays.
		if ((ourYacht.contr.boatStatus == 0) && (newTime != _newTime)){
			
			time.text = newTime;
			
			_newTime = newTime;
			
		}
		
		if (_newColor != newColor){
			
			colorTab.color = newColor;
			
			_newColor = newColor;
			
		}
		
		
		if ((flag != null) && (ourYacht.contr.flagIcon != null) && (_flagIconSet < 0)){
			_flagIconSet = 1;

			flag.overrideSprite = Sprite.Create(ourYacht.contr.flagIcon, new Rect(0.0f, 0.0f, ourYacht.contr.flagIcon.width, ourYacht.contr.flagIcon.height), new Vector2(0.5f, 0.5f), 100.0f);
		}
		
			// Example: 0.66 from the leaderboard times 0.75 gives 0.495 on the backing images.
			setAlpha = setAlpha * standardAlpha;
	
		if (Mathf.Abs(setAlpha - _setAlpha) > 0.05f){

			if (backing) {
				backing.color = new Color (backing.color[0], backing.color[1], backing.color[2], setAlpha);
			}

			for (int j = 0; j < backings.Length; j++) {

				backings[j].color = new Color (backings[j].color[0], backings[j].color[1], backings[j].color[2], setAlpha);
			}
		}


		penaltyTab.SetActive((ourYacht.contr.PenaltyCount > 0));

	}

	public void doSelect(){


		if (ourYacht.contr.viewTarget){
			
			CameraManager.Instance.followTarget(ourYacht.contr.viewTarget.transform, ourYacht.contr.gameObject.GetComponent<Collider>());
			
		}else{
			
			CameraManager.Instance.followTarget(ourYacht.contr.gameObject.transform, ourYacht.contr.gameObject.GetComponent<Collider>());
			
		}


	}
	
	void LateUpdate () {
		
		if (ourYacht == null){
			
			Debug.LogError("Yacht Legend has no Yacht");
			
			Destroy(this.gameObject);
			
		} else if ((ourYacht.contr != null) && (ourYacht.contr.ourUILegendEntry != this)){
			
			Debug.LogError("Yacht Legend incorrectly assigned");
			
			Destroy (this.gameObject);
			
		}

	}
	
}
