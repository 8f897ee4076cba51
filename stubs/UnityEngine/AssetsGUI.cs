// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI, GL and other drawing-only types. Not Unity's
// code; only the members the viewer's scripts call. Nothing is drawn; GUI.Button never reports a click.
namespace UnityEngine
{
	public class GUIStyle { }
	public class GUISkin : Object { }
	public class GUIText : Behaviour { }
	public class Terrain : Behaviour { }

	public static class GUI
	{
		public static Color color = Color.white;

		public static bool Button(Rect position, string text) { return false; }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class GL
	{
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
	}
}
