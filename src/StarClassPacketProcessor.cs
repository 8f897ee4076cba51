/// <summary>
/// Star class feed. It has no layout of its own, so it reads and writes the MiroVia V2 packets.
/// </summary>
public class StarClassPacketProcessor : MiroViaPacketProcessorV2
{
}
