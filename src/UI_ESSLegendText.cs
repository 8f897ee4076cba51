/*
 * Shows the active race's title and current leg in a legend panel by polling StateController every
 * frame. The title is written once per race ID, and only after that race has boats; the leg label
 * is rewritten every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ESSLegendText : MonoBehaviour
{
	protected YachtRace race;
	public Text titleBarTitle;
    public Text legDisplayLabel;
    /// <summary>
    /// Starts at -1, so any other race ID triggers the first title push.
    /// </summary>
    protected int currentRaceID = -1;

	public void setYachtRace(YachtRace thisRace)
	{
		race = thisRace;
	}

	public void pushTitles(string mainTitle)
	{
		titleBarTitle.text = mainTitle;
	}

	// Update is called once per frame
	void Update ()
	{
		if(StateController.Instance.getActiveYachtRace() != null ) {
            if(currentRaceID != StateController.Instance.GetRaceID()) {
                // The ID is cached only inside this check, so a race without boats is retried
                // every frame until boats appear.
                if(StateController.Instance.getActiveYachtRace().hasBoats()) {
                    currentRaceID = StateController.Instance.GetRaceID();
                    
                    this.race = StateController.Instance.getActiveYachtRace();
                    pushTitles(race.InfoTitles[2].ToUpper());
                }
            }

            if(legDisplayLabel != null) {            
                if(StateController.Instance.getActiveYachtRace().currentLeg == 0){
                    legDisplayLabel.text = "PRE-START";
                }
                else if(StateController.Instance.getActiveYachtRace().currentLeg > StateController.Instance.getActiveYachtRace().numLegs()){
                    legDisplayLabel.text = "FINISH";
                }
                else{
                    // Example: currentLeg 3 with 5 legs shows "LEG 3/5"; 0 and anything above 5
                    // were handled above.
                    legDisplayLabel.text = "LEG " + Mathf.Clamp(StateController.Instance.getActiveYachtRace().currentLeg, 0, StateController.Instance.getActiveYachtRace().numLegs()) + "/" + StateController.Instance.getActiveYachtRace ().numLegs();
                }
            }
        }
	}
}
