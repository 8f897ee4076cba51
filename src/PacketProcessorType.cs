/// <summary>
/// Decoder families, picked from the event's processor code.
/// </summary>
public enum PacketProcessorType
{
	NONE,
	NORMAL,
	MIROVIA,
	ACUPV2,
	STAR,
	STAR1,
	TORRONIX,
	PROCESSORU4,
	PROCESSORU5
}
