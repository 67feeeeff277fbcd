// Stand-in for the Unity engine's camera, lights, lens flares, reflection probes, render settings,
// gizmos and layers. Nothing is drawn: each holds the values set on it. The camera answers
// ScreenPointToRay with the perspective projection of its transform and field of view over the
// stand-in screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderingPath
	{
		UsePlayerSettings = -1,
		DeferredShading = 3
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool allowHDR = true;
		public bool allowMSAA = true;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
				{
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float x = (position.x / Screen.width * 2f - 1f) * tanHalf * aspect;
			float y = (position.y / Screen.height * 2f - 1f) * tanHalf;
			Vector3 local = new Vector3(x, y, 1f);
			Quaternion rotation = transform.rotation;
			return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
		}
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows = LightShadows.None;
	}

	public class LensFlare : Behaviour
	{
		public float brightness = 1f;
	}

	public class ReflectionProbe : Behaviour
	{
		public float intensity = 1f;
	}

	public static class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	/// <summary>Editor drawing aids: nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawIcon(Vector3 center, string name, bool allowScaling)
		{
		}
	}

	public struct LayerMask
	{
		static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		/// <summary>The engine's built-in layers keep their numbers; a project layer (set up in the
		/// editor's tag manager, which is not part of the sources) gets the next free user layer
		/// (8 to 31) the first time it is asked for, and keeps it; once all 32 are taken a new name
		/// gives -1.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = layers.IndexOf(layerName);
			if (i >= 0) return i;
			if (layers.Count == 32) return -1;
			layers.Add(layerName);
			return layers.Count - 1;
		}
	}
}
