using UnityEngine;

/// <summary>
/// Base of the fleet clocks: while the fleet is split across legs, the time since the leader rounded
/// the last mark (the mark StateController.getMarkLabel names), fading in and out with the split. The
/// views hide Start and LateUpdate, so the work is done in Update.
/// </summary>
public class FleetClock : MonoBehaviour
{
	public StateController stateLink;
	public bool hidden, vis;
	public float fade, fadeMax = 1f;
	public string clockText = "";

	void Update()
	{
		if (!stateLink)
			stateLink = StateController.Instance;
		YachtRace race = stateLink ? stateLink.getActiveYachtRace() : null;
		// Hidden with no boats to time; visible once the leader is past the first mark and the fleet is split
		// (not in the frame after a jump back, before the boats have their new legs).
		hidden = !race || !race.hasBoats();
		vis = !hidden && race.currentLeg > 1 && !race.allBoatsSameLeg() && race.RaceTimeLink.getTimeSinceMark(race.currentLeg - 1) >= 0f;
		if (vis)
			clockText = UtilitiesCS.minSecsToStr(race.RaceTimeLink.getTimeSinceMark(race.currentLeg - 1));
		Fade();
	}

	public virtual void Fade()
	{
		fade = Mathf.Clamp(fade + (vis ? Time.deltaTime : -Time.deltaTime), 0f, fadeMax);
	}
}
