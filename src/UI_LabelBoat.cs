/*
 * On-screen label for one yacht that tracks the yacht's mast target and keeps its name, flag,
 * colour tabs, speed and penalty marker in step with the linked YachtController. Its fade combines
 * the global labels switch, whether the camera is focused on this yacht, and the yacht's own label
 * and hover fade values. LateUpdate destroys the label once the controller is missing, so
 * setController has to be called before the first LateUpdate.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UI_LabelBoat : UI_Label
{
	public Text speed;
	public Image flagImage;
	public Renderer flagRend;
	public Image[] colorTabs;
	public GameObject penaltyDot;
	public SpeedUnit unit;
	public YachtController ourYacht;
	public Material flagMat;
    private float labelFade;
    private bool bViewing;
    private Color whiteFade = new Color(1, 1, 1, 0);

	// Use this for initialization
	void Start()
	{
		ourGroup = gameObject.GetComponent<CanvasGroup>();
		if (flagRend)
		{
            // Reading .material gives this renderer its own material instance, so the offset and
            // fade colour change only this label's flag.
            flagMat = flagRend.material;
			flagMat.SetFloat("_offset", Random.Range(0, Mathf.PI * 2));
		}
	}

	private void LateUpdate()
    {
        if (target)
        {
            trackTarget(target);
        }

		if (ourYacht)
        {
			trackStats();
		}
        else
        {
			Destroy(gameObject);
		}
	}

	public override void setBoatLabelFade()
	{
		// The focus counts as this yacht when its parent is the yacht's object.
		Transform ourCurrentFocus = CameraManager.Instance.currentTarget();
		
		if (ourCurrentFocus != null && ourCurrentFocus.parent.gameObject == ourYacht.gameObject)
			bViewing = true;
		else
			bViewing = false;
		
		// With labels switched off globally, only the focused yacht's label fades in.
		if (StateController.Instance.bLabelsOn)
			labelFade = Mathf.Lerp(labelFade, 1, Time.deltaTime * 2);
		else
			labelFade = Mathf.Lerp(labelFade, bViewing ? 1 : 0, Time.deltaTime * 2);

		// Example: labelFade 0.5, LabelFade 0.8 and HoverLabelFade 0.6 give max(0.4, 0.6) = 0.6; a
		// focused yacht ignores both yacht values.
		alpha = Mathf.Max(labelFade * ourYacht.LabelFade, ourYacht.HoverLabelFade);
			
		if (bViewing)
			alpha = labelFade;

		if (bIsVisible)
        {
			ourGroup.alpha = alpha;
			if (flagMat)
			{
				flagMat.SetColor("_fadeCol", Color.Lerp(whiteFade, Color.white, alpha));
				// The flag renderer is switched off once the alpha falls to 0.01 or below.
				flagRend.gameObject.SetActive(alpha > 0.01f);
			}
        }
        else
        {
			ourGroup.alpha = 0;
			if (flagMat)
			{
				flagRend.gameObject.SetActive(false);
				flagMat.SetColor("_fadeCol", whiteFade);
			}
        }
	}

	protected override void trackStats()
    {
		// The label is rebuilt only when the team label differs from the text shown.
		if (name.text != ourYacht.teamLabel)
        {
			setupLabel(ourYacht.teamLabel, string.Empty, ourYacht.colour, ourYacht.Flag, ourYacht.flagIcon);
		}
		setBoatLabelFade();
		if (speed != null)
        {
			// Comparing the formatted one-decimal string skips writes that would not change the
			// text.
			if (ourYacht.GetBoatSpeed(unit).ToString("f1") != speed.text)
            {
				speed.text = ourYacht.GetBoatSpeed(unit).ToString("f1");
			}
		}
		if (penaltyDot != null)
        {
			penaltyDot.SetActive (ourYacht.PenaltyCount > 0);
		}
	}

	public override void setupLabel(string labelName, string labelDetail, Color labelColor, string labelFlag,Texture2D newFlagImage)
    {
		gameObject.name = labelName;
		name.text = labelName;
		
		// A supplied texture is used directly; otherwise a non-empty flag name is loaded
		// asynchronously.
		if (flagImage != null && newFlagImage != null)
        {
			flagImage.overrideSprite = Sprite.Create(newFlagImage, new Rect(0, 0, newFlagImage.width, newFlagImage.height), Vector2.one * 0.5f);
		}
		else
        {
			if (labelFlag != string.Empty)
            {
				StartCoroutine(getFlagGraphic(labelFlag));
			}
		}
		for (int i = 0; i < colorTabs.Length; ++i)
        {
			colorTabs[i].color = labelColor;
		}
	}

	protected IEnumerator getFlagGraphic(string thisFlag)
	{
		// The yacht's own flag icon takes priority and ends the coroutine without any lookup.
		if (ourYacht.flagIcon != null)
		{
			if (flagRend)
				flagRend.material.SetTexture("_MainTex", ourYacht.flagIcon);
			yield break;
		}
		
		ResourceLoader ourLoader = new ResourceLoader();
		
		// Waits for the loader coroutine to finish before its thisTex is read.
		yield return StartCoroutine(ourLoader.findTexture(thisFlag));
		yield return null;


		if (flagMat)
		{
            flagMat.SetTexture("_MainTex", ourLoader.thisTex);
		}
		
		if (flagImage && ourLoader.thisTex)
		{
            flagImage.overrideSprite = Sprite.Create(ourLoader.thisTex, new Rect(0, 0, ourLoader.thisTex.width, ourLoader.thisTex.height), Vector2.one * 0.5f);
		}
		
		yield return null;
	}

	public void setController(YachtController thisYacht)
	{
		ourYacht = thisYacht;
	}
}
