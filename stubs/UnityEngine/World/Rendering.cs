// Stand-in for the Unity engine's rendering assets and renderers: materials (with the Unity 2017
// Substance ProceduralMaterial), textures, sprites, meshes, mesh and sprite renderers, TextMesh.
// Nothing is drawn: each object holds the values set on it. As in the engine, reading
// Renderer.material or MeshFilter.mesh gives that component its own copy of what was assigned.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
	public class Material : Object
	{
		ImmutableDictionary<string, Color> colors = ImmutableDictionary<string, Color>.Empty;
		ImmutableDictionary<string, float> floats = ImmutableDictionary<string, float>.Empty;
		ImmutableDictionary<string, Texture> textures = ImmutableDictionary<string, Texture>.Empty;
		ImmutableDictionary<string, Vector2> textureScales = ImmutableDictionary<string, Vector2>.Empty;
		ImmutableHashSet<string> keywords = ImmutableHashSet<string>.Empty;
		internal Renderer owner;

		internal Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			colors = source.colors;
			floats = source.floats;
			textures = source.textures;
			textureScales = source.textureScales;
			keywords = source.keywords;
		}

		internal virtual Material Copy()
		{
			return new Material(this);
		}

		public Color color
		{
			get
			{
				Color c;
				return colors.TryGetValue("_Color", out c) ? c : Color.white;
			}
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string name, Color value)
		{
			colors = colors.SetItem(name, value);
		}

		public void SetFloat(string name, float value)
		{
			floats = floats.SetItem(name, value);
		}

		public void SetTexture(string name, Texture value)
		{
			textures = textures.SetItem(name, value);
		}

		public Texture GetTexture(string name)
		{
			Texture t;
			return textures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			textureScales = textureScales.SetItem(name, value);
		}

		public Vector2 GetTextureScale(string name)
		{
			Vector2 s;
			return textureScales.TryGetValue(name, out s) ? s : Vector2.one;
		}

		public void EnableKeyword(string keyword)
		{
			keywords = keywords.Add(keyword);
		}
	}

	public enum ProceduralProcessorUsage
	{
		Half = 2
	}

	/// <summary>A Substance material: its inputs are held, and a rebuild finishes at once (there is no
	/// texture generator), so isProcessing is false again when RebuildTextures returns.</summary>
	public class ProceduralMaterial : Material
	{
		ImmutableDictionary<string, object> inputs = ImmutableDictionary<string, object>.Empty;

		public static ProceduralProcessorUsage substanceProcessorUsage;

		public bool isReadable;

		public bool isProcessing { get { return false; } }

		internal ProceduralMaterial()
		{
		}

		ProceduralMaterial(ProceduralMaterial source) : base(source)
		{
			inputs = source.inputs;
			isReadable = source.isReadable;
		}

		internal override Material Copy()
		{
			return new ProceduralMaterial(this);
		}

		public void SetProceduralFloat(string inputName, float value)
		{
			inputs = inputs.SetItem(inputName, value);
		}

		public float GetProceduralFloat(string inputName)
		{
			object v;
			return inputs.TryGetValue(inputName, out v) && v is float ? (float)v : 0f;
		}

		public void SetProceduralBoolean(string inputName, bool value)
		{
			inputs = inputs.SetItem(inputName, value);
		}

		public void SetProceduralColor(string inputName, Color value)
		{
			inputs = inputs.SetItem(inputName, value);
		}

		public void SetProceduralTexture(string inputName, Texture2D value)
		{
			inputs = inputs.SetItem(inputName, value);
		}

		public void RebuildTextures()
		{
		}
	}

	public class Texture : Object
	{
	}

	public enum TextureFormat
	{
		RGB24 = 3
	}

	public class Texture2D : Texture
	{
		byte[] data = new byte[0];

		internal Texture2D()
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			data = new byte[width * height * (textureFormat == TextureFormat.RGB24 ? 3 : 4)];
		}

		/// <summary>
		/// Here data of any length replaces the buffer, whatever the size and format given to the
		/// constructor. Unity instead throws when the data is shorter than the texture needs.
		/// </summary>
		public void LoadRawTextureData(byte[] data)
		{
			this.data = (byte[])data.Clone();
		}

		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
	}

	/// <summary>A Unity 2017 movie texture: Play starts it; no frames are decoded.</summary>
	public class MovieTexture : Texture
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		Sprite()
		{
		}

		/// <summary>A sprite showing the rect (in pixels) of the texture.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class Mesh : Object
	{
		Vector3[] verticesValue = new Vector3[0];
		Vector2[][] uvChannels = new Vector2[8][];
		int[] triangles = new int[0];
		Color32[] colors = new Color32[0];
		internal MeshFilter owner;

		public Mesh()
		{
		}

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name + " Instance";
			copy.verticesValue = verticesValue;
			copy.uvChannels = (Vector2[][])uvChannels.Clone();
			copy.triangles = triangles;
			copy.colors = colors;
			copy.bounds = bounds;
			return copy;
		}

		public Bounds bounds { get; set; }

		public Vector3[] vertices
		{
			get { return (Vector3[])verticesValue.Clone(); }
			set { verticesValue = (Vector3[])value.Clone(); }
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			verticesValue = inVertices.ToArray();
			RecalculateBounds();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			Vector2[][] channels = (Vector2[][])uvChannels.Clone();
			channels[channel] = uvs.ToArray();
			uvChannels = channels;
		}

		/// <summary>
		/// The submesh argument is ignored, so each call replaces the one index list. Unity keeps a
		/// separate list for each submesh.
		/// </summary>
		public void SetTriangles(List<int> triangles, int submesh)
		{
			this.triangles = triangles.ToArray();
		}

		public void SetColors(List<Color32> inColors)
		{
			colors = inColors.ToArray();
		}

		public void RecalculateBounds()
		{
			if (verticesValue.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(verticesValue[0], Vector3.zero);
			foreach (Vector3 v in verticesValue) b.Encapsulate(v);
			bounds = b;
		}
	}

	public class MeshFilter : Component
	{
		Mesh meshValue;

		public Mesh mesh
		{
			get
			{
				if (meshValue == null || meshValue.owner != this)
				{
					meshValue = meshValue == null ? new Mesh() : meshValue.Copy();
					meshValue.owner = this;
				}
				return meshValue;
			}
			set { meshValue = value; }
		}
	}

	public class Renderer : Component
	{
		Material materialValue;

		public bool enabled = true;

		public Material material
		{
			get
			{
				if (materialValue != null && materialValue.owner != this)
				{
					Material copy = materialValue.Copy();
					copy.name = materialValue.name + " (Instance)";
					copy.owner = this;
					materialValue = copy;
				}
				return materialValue;
			}
			set { materialValue = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
	}

	public class TextMesh : Component
	{
		public string text;
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode
	{
		DstColor = 2,
		OneMinusSrcAlpha = 10
	}
}
