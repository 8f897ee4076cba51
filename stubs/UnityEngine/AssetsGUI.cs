// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI, GL and other drawing-only types. Not Unity's
// code; only the members the viewer's scripts call. Nothing is drawn; GUI.Button reports the host's click
// (Host.ClickGUI) to the next button drawn with that text, and the labels and textures of a frame's OnGUI are
// kept (Host.Drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle { }
	public class GUISkin : Object { }
	public class GUIText : Behaviour { }
	public class Terrain : Behaviour { }

	public static class GUI
	{
		public static Color color = Color.white;

		internal static string clicked;
		internal static List<(Rect position, string text, Texture image)> drawn = new List<(Rect, string, Texture)>();

		public static bool Button(Rect position, string text)
		{
			if (text != clicked) return false;
			clicked = null;
			return true;
		}
		public static void Label(Rect position, string text, GUIStyle style) { drawn.Add((position, text, null)); }
		public static void DrawTexture(Rect position, Texture image) { drawn.Add((position, null, image)); }
	}

	public static class GL
	{
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
	}
}
