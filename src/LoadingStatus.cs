/// <summary>
/// Marks whether something is not loaded, is loading, or is loaded.
/// </summary>
public enum LoadingStatus
{
	NOTLOADED,
	LOADING,
	LOADED
}
