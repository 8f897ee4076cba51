/*
 * Single shared spawner for floating labels, reached through Instance. OnEnable registers the
 * first instance; a later duplicate logs an error and removes its own component. requestLabel
 * instantiates the prefab under this object, resets its scale and points it at the given object,
 * with no count kept.
 */
using UnityEngine;

public class UI_LabelHandlerFloating : MonoBehaviour
{
    private static UI_LabelHandlerFloating instance = null;
    public GameObject floatingLabelPrefab;

    public static UI_LabelHandlerFloating Instance
    {
        get
        {
            return instance;
        }
    }

    void OnEnable()
    {
        if (instance && instance != this)
        {
            Debug.LogError("Duplicate attempt to create UI_LabelHandlerFloating");
            // Destroy(this) removes only this component, leaving its GameObject in place.
            Destroy(this);
            return;
        }

        // A re-enabled instance re-registers itself, since it matches the stored one.
        instance = this;
    }

    public UI_Label requestLabel(string thisName, GameObject thisTarget)
    {
        GameObject thisLabel = Instantiate ( floatingLabelPrefab );
        thisLabel.name = "lablel_" + thisName;

        thisLabel.transform.SetParent ( gameObject.transform );
        thisLabel.transform.localScale = Vector3.one;

        UI_Label ourLabel = thisLabel.GetComponent<UI_Label>();

        ourLabel.setTarget ( thisTarget.transform );

        return ourLabel;
    }
    
    // Update is called once per frame
    void Update()
    {
    }
}
