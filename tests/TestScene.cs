using System.IO;
using UnityEngine;

// The start's scene as the tests build it, from example/data.
static class TestScene
{
	public static string Data
	{
		get
		{
			string dir = System.AppContext.BaseDirectory;
			while (!Directory.Exists(Path.Combine(dir, "example", "data"))) dir = Path.GetDirectoryName(dir);
			return Path.Combine(dir, "example", "data");
		}
	}

	public static StateController Start(bool ngui, string data = null, params string[] flags)
	{
		Host.Reset();
		Program.Build(data ?? Data, ngui, flags);
		Host.Step(2);
		return StateController.Instance;
	}

	// The start with the replay picked from the menu: the viewer is up.
	public static StateController Loaded(bool ngui, params string[] flags)
	{
		StateController engine = Start(ngui, null, flags);
		Pick(ngui);
		return engine;
	}

	public static void Pick(bool ngui)
	{
		if (ngui)
			Program.Command("select NGUI/Menu/MenuBase/Buttons/Races Plain Regatta");
		else
		{
			Program.Command("click HUD/Menu/MenuBase/Historical");
			Program.Command("click HUD/Menu/MenuBase/Races/Plain Regatta");
		}
		Program.Command("wait 2");
	}
}
