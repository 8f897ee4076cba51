/// <summary>
/// Packet ID bytes of the MiroVia protocol.
/// </summary>
public enum PacketType : byte
{
	miroviaHEARTBEAT = 0,
	miroviaCOURSEINFO = 1,
	miroviaWIND = 2,
	miroviaBOAT = 3,
	miroviaROUNDINGTIME = 4,
	miroviaMARK = 5,
	miroviaADVANTAGELINE = 6,
	miroviaPENALTY = 7,
	miroviaSTATENOTIFICATION = 8,
	miroviaMESSAGE = 9,
	miroviaCOURSEBOUNDARY = 16,
	miroviaMARKV2 = 181,
	UNDEFINED = 255
}
