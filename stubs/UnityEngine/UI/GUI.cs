// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUIStyle, GUISkin, GUIUtility). Labels
// and boxes are not drawn; the system clipboard is a string held in memory.
namespace UnityEngine
{
	public class GUIStyle
	{
		public Font font;
		public int fontSize;
	}

	public class GUISkin : Object
	{
		public Font font;
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static void Box(Rect position, string text)
		{
		}
	}

	public static class GUIUtility
	{
		public static string systemCopyBuffer = string.Empty;
	}
}
