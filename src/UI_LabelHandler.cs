/*
 * Keeps one child label per yacht, buoy, free label and requested buoy label of the active race,
 * surviving scene loads. Update strips every label when the race ID falls below zero after a valid
 * one, and rebuilds all labels whenever the race ID changes or the child count no longer matches
 * the race's item count. PopulateLabels strips first, then builds free labels, buoy labels and
 * yacht labels in that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_LabelHandler : MonoBehaviour
{
    public GameObject labelPrefab;
    public GameObject buoyLabelPrefab;
    public GameObject windLabelPrefab;
    /// <summary>
    /// -1 records that no race's labels are built.
    /// </summary>
    private int raceID = -1;
    /// <summary>
    /// Counts labels made through requestBuoyLabel so the child count check includes them.
    /// </summary>
    private int requestedLabels;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (StateController.Instance)
        {
            // Example: raceID 4 then GetRaceID -1 strips once and stores -1, so the next frame
            // skips this.
            if (StateController.Instance.GetRaceID() < 0 && raceID >= 0)
            {
                raceID = StateController.Instance.GetRaceID();
                StripLabels();
            }

            if (StateController.Instance.HasActiveYachtRace())
            {

                // The child count check relies on exactly one child per yacht, buoy, free label
                // and requested label.
                if ((StateController.Instance.GetRaceID() != raceID || StateController.Instance.getActiveYachtRace().Yachts.Count + StateController.Instance.getActiveYachtRace().Buoys.Count + StateController.Instance.getActiveYachtRace().FreeLabels.Count + requestedLabels != transform.childCount))
                {
                    // Example: 5 yachts, 8 buoys and 2 free labels expect 15 children; a label
                    // that destroyed itself leaves 14 and forces a full rebuild.
                    if (StateController.Instance.GetRaceID() >= 0)
                    {
                        PopulateLabels();
                        raceID = StateController.Instance.GetRaceID();
                    }
                }
            }
        }
    }

    private void StripLabels()
    {
        // The requested labels are destroyed with the rest, so their count restarts at zero.
        requestedLabels = 0;
        foreach (Transform child in transform)
            Destroy(child.gameObject);
    }

    public UI_LabelBuoy requestBuoyLabel(string thisName, GameObject thisTarget)
    {
        // The caller must still call setController, or the buoy label destroys itself on its first
        // LateUpdate.
        GameObject thisLabel = Instantiate<GameObject>(buoyLabelPrefab);
        thisLabel.name = "lablel_" + thisName;

        thisLabel.transform.SetParent(gameObject.transform);
        // SetParent keeps world scale by default, so the local scale is reset to match the canvas.
        thisLabel.transform.localScale = Vector3.one;
        requestedLabels++;

        UI_LabelBuoy ourLabel = thisLabel.GetComponent<UI_LabelBuoy>();

        ourLabel.setTarget(thisTarget.transform);

        return ourLabel;
    }

    private void PopulateLabels()
    {
        StripLabels();

        List<FreeLabelWrapper> nullList = new List<FreeLabelWrapper>();
        foreach (FreeLabelWrapper label in StateController.Instance.getActiveYachtRace().FreeLabels)
        {
            if (label == null)
            {
                nullList.Add(label);
                continue;
            }

            GameObject newFLabelItem = Instantiate(label.labelPrefab);
            newFLabelItem.name = "UIFreeLabel_";
            newFLabelItem.transform.SetParent(gameObject.transform);
            newFLabelItem.transform.localScale = Vector3.one;

            SpeedBillboard newLabel = newFLabelItem.GetComponent<SpeedBillboard>();
            newLabel.sta = label.arrowController;
            if (label.target != null)
                newLabel.setTarget(label.target.transform);
            else
                newLabel.setTarget(label.arrowController.transform);
        }

        // Null entries are removed after the loop because changing a List while enumerating it
        // throws, and removing them keeps FreeLabels.Count equal to the labels built.
        if (nullList.Count > 0)
            foreach (FreeLabelWrapper nullFreeLabel in nullList)
                StateController.Instance.getActiveYachtRace().FreeLabels.Remove(nullFreeLabel);

        foreach (BuoyWrapper b in StateController.Instance.getActiveYachtRace().Buoys)
        {
            GameObject labelObject = Instantiate(buoyLabelPrefab);
            labelObject.name = "label_Mark";
            labelObject.transform.SetParent(gameObject.transform);
            labelObject.transform.localScale = Vector3.one;

            UI_LabelBuoy ourLabel = labelObject.GetComponent<UI_LabelBuoy>();
            ourLabel.setTarget(b.contr.gameObject.transform);
            ourLabel.setController(b.contr);
            // Storing the label on the controller lets a sister buoy's gate setup find it.
            b.contr.ourLabel = ourLabel;
        }

        foreach (YachtWrapper y in StateController.Instance.getActiveYachtRace().Yachts)
        {
            GameObject labelObject = Instantiate(labelPrefab);
            labelObject.name = y.contr.teamName;
            labelObject.transform.SetParent(gameObject.transform);
            labelObject.transform.localScale = Vector3.one;

            UI_Label ourLabel = labelObject.GetComponent<UI_Label>();

            ourLabel.setTarget(y.contr.mastTip);

            ((UI_LabelBoat)ourLabel).setController(y.contr);

            ourLabel.setupLabel(y.contr.teamLabel, string.Empty, y.contr.colour, y.contr.Flag, y.contr.flagIcon);
        }
    }
}
