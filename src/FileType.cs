/// <summary>
/// Kinds of file FileLoadManager fetches.
/// </summary>
public enum FileType
{
	Data
}
