/*
 * Label for a course mark, or one merged label for a gate or a start or finish pair. The key's
 * last two digits give the leg it belongs to, and keys of 100 or more are paired with a sister
 * buoy. setupBuoyGate waits for the sister and its label, hides the sister's label and moves this
 * one to the pair's midpoint. LateUpdate redoes the setup whenever the buoy key or the course's
 * leg count changes, and destroys the label once it has no buoy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UI_LabelBuoy : UI_Label
{
	public Text number;
	public GameObject[] targets;
	public GameObject stem, longStem;
	public bool bDataChanged = false;
	protected YachtController ourYacht;
	private BuoyController ourBuoy;
	private bool bDoingSetup = true;
	/// <summary>
	/// legCount starts at -1, so the first LateUpdate with a buoy always reruns setup and rechecks
	/// the sister.
	/// </summary>
	private int legKey = -1, buoyKey = -1, legCount = -1;

	private void LateUpdate()
    {
		if (targets != null && targets.Length > 0)
        {
			trackTargets ();
		}
		else if (target)
        {
            trackTarget(target);
        }

		if (ourBuoy)
        {
			// Catches a renumbered mark or a course whose leg count changed.
			if (buoyKey != ourBuoy.key || StateController.Instance.getActiveYachtRace().numLegs() != legCount)
            {
				legCount = StateController.Instance.getActiveYachtRace().numLegs();
				bDataChanged = true;
				setController(ourBuoy);
			}

			trackStats();

			if (bDataChanged)
			{
				bDataChanged = false;
				recheckBuoyStats();
			}
		}
        else
        {
			Destroy(gameObject);
		}
	}

	private bool bBuoyVisActive
	{
		get
		{
			// Hidden only when the buoy has neither a halo nor laylines.
			if (ourBuoy.haloRadius == 0 && !ourBuoy.bHasLaylines)
				return false;
			else
				return true;
		}
	}

    public override void setBoatLabelFade()
    {
		
		// Example with legKey 3: the label shows on leg 3, or on leg 4 while some boats are still
		// on an earlier leg.
		if (bBuoyVisActive && StateController.Instance.bLabelsOn && (StateController.Instance.getActiveYachtRace().currentLeg == legKey || (StateController.Instance.getActiveYachtRace().currentLeg - 1 == legKey &&	!StateController.Instance.getActiveYachtRace().allBoatsSameLeg())))
        {
			alpha = Mathf.Lerp(alpha, 1, Time.deltaTime * 2);
		}
		else
        {
			alpha = Mathf.Lerp(alpha, 0, Time.deltaTime * 2);
		}

		if (bIsVisible)
        {
			ourGroup.alpha = alpha;
		}
        else
        {
			ourGroup.alpha = 0;
		}
	}

	private void trackTargets()
	{
		// Reads two entries; gateTargets fills the array with exactly two.
		trackPosition(Vector3.Lerp(targets[0].transform.position,targets[1].transform.position,0.5f));
	}

	protected override void trackStats()
    {
		setBoatLabelFade();
	}

	public override void setupLabel(string labelName, string labelDetail, Color labelColor, string labelFlag,Texture2D newFlagImage)
    {
		name.text = labelName;
		number.text = labelDetail;
	}
	
	private void recheckBuoyStats()
	{
		if (ourBuoy.SisterBuoy != null)
		{
			// Re-enables the sister's label and reruns its setup, so it can decide again whether
			// to hide.
			ourBuoy.SisterBuoy.gameObject.GetComponent<BuoyController>().ourLabel.gameObject.SetActive(true);
			ourBuoy.SisterBuoy.gameObject.GetComponent<BuoyController>().ourLabel.setController(ourBuoy.SisterBuoy.gameObject.GetComponent<BuoyController>());
		}
		setController(ourBuoy);
	}

	public void setController(BuoyController thisBuoy)
	{
		ourBuoy = thisBuoy;
		buoyKey = ourBuoy.key;
		// Example: key 203 gives legKey 3 and gate setup, while key 42 gives legKey 42.
		if (ourBuoy.key >= 100)
		{
			legKey = ourBuoy.key % 100;

			setupBuoyLabel(ourBuoy.key);
			StartCoroutine(setupBuoyGate());
		}
		else
		{
			legKey = ourBuoy.key;
			setupBuoyLabel(ourBuoy.key);
		}
	}
	
	private IEnumerator setupBuoyGate()
	{
		bDoingSetup = true;
		
		while (ourBuoy.SisterBuoy == null)
			yield return null;
		
		while (ourBuoy.SisterBuoy.gameObject.GetComponent<BuoyController>().ourLabel == null)
			yield return null;
		
		// Bits 5 to 7 of displayState hold a value from 0 to 7; e.g. 96 gives (96 >> 5) & 7 = 3.
		int haloRad = (ourBuoy.displayState >> 5) & 7;

		// Gate naming overwrites the text setupBuoyLabel wrote for the same key.
		if (ourBuoy.key % 100 == 0)
        {
			name.text = "START";
			number.text = string.Empty;
			gateTargets();
		}
        else
        {
			if (ourBuoy.key % 100 == StateController.Instance.getActiveYachtRace().numLegs())
            {
				name.text = "FINISH";
				number.text = string.Empty;
				gateTargets();
			}
            else
            {
				if (haloRad > 0)
                {
					name.text = "GATE";
					number.text = (ourBuoy.key % 100).ToString();
					gateTargets();
				}
                else
                {
					// A paired buoy with no halo shows nothing, and clearing targets makes
					// LateUpdate follow the single target again.
					name.text = string.Empty;
					number.text = string.Empty;
					if (longStem)
                    {
						longStem.SetActive(false);
					}

					stem.SetActive(false);
					targets = null;
				}
			}
		}
		
		yield return null;
		
		bDoingSetup = false;
	}

	private void gateTargets()
	{
		stem.SetActive(false);
		// Only one label stays visible for the pair, positioned between the two buoys.
		ourBuoy.SisterBuoy.gameObject.GetComponent<BuoyController>().ourLabel.gameObject.SetActive(false);
		targets = new GameObject[2];
		targets[0] = ourBuoy.gameObject;
		targets[1] = ourBuoy.SisterBuoy.gameObject;
	}

	private void setupBuoyLabel(int key)
    {
		// Keys 0 and 200 end up blank with no stem, while 100 keeps "START".
		if (key % 100 == 0)
        {
			name.text = "START";
			number.text = string.Empty;
			
			if (key == 200)
            {
				name.text = string.Empty;
				number.text = string.Empty;
				stem.SetActive(false);
			}

			if (key == 0)
            {
				name.text = string.Empty;
				number.text = string.Empty;
				stem.SetActive(false);
			}
		}
        else
        {
			if (key % 100 == StateController.Instance.getActiveYachtRace().numLegs ())
            {
				name.text = "FINISH";
				number.text = string.Empty;
			}
            else
            {
				name.text = "MARK";
				// The full key is shown, e.g. key 7 gives "MARK 7".
				number.text = key.ToString();
			}
		}
	}
}
