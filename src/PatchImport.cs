using UnityEngine;

/// <summary>
/// Applies per-team texture patches to a yacht once it is textured.
/// </summary>
public class PatchImport : MonoBehaviour
{
	public static PatchImport Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void addYachtCall(YachtController yc, int team)
	{
	}
}
