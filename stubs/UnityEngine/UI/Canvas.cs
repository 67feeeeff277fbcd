// Stand-in for the Unity engine's Canvas, CanvasRenderer and Font. A canvas holds its camera and
// sorting and draws nothing; there is no layout to bring up to date.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public Camera worldCamera;
		public bool overrideSorting;
		public int sortingOrder;

		public static void ForceUpdateCanvases()
		{
		}
	}

	public class CanvasRenderer : Component
	{
	}

	public class Font : Object
	{
	}
}
