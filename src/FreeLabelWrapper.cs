using UnityEngine;

/// <summary>
/// A label that follows target, built from labelPrefab, with its value from arrowController.
/// </summary>
public class FreeLabelWrapper
{
	public GameObject target;
	public GameObject labelPrefab;
	public UI_freeLabelBase arrowController;
}
