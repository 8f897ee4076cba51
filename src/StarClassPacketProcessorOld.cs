/// <summary>
/// Older Star class feed. It has no layout of its own, so it reads and writes the MiroVia V1 packets.
/// </summary>
internal class StarClassPacketProcessorOld : MiroViaPacketProcessor
{
}
