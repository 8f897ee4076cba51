using UnityEngine;

/// <summary>
/// Downloads race data files.
/// </summary>
public class DatafileDownloader : MonoBehaviour
{
}
