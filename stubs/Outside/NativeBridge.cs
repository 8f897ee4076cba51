// Stand-in for the native-app bridge plugins (OBJCPlugin, nativeProxy) of the host app. Not the original code.
// Each call writes one line on standard output for whoever plays the host.
using System;

public static class OBJCPlugin
{
	public static void SendNotificationFromViewer(string message)
	{
		Console.WriteLine("OBJCPlugin.SendNotificationFromViewer: " + message);
	}
}

public class nativeProxy
{
	public static readonly nativeProxy Instance = new nativeProxy();

	public void callCloseUnity(string message)
	{
		Console.WriteLine("nativeProxy.callCloseUnity: " + message);
	}

	public void sendAudioChannel(int channel, string type, bool state)
	{
		Console.WriteLine("nativeProxy.sendAudioChannel: " + channel + ";" + type + ";" + state);
	}
}
