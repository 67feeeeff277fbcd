// Stand-in for the Unity engine's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Text,
// Image, RawImage, VertexHelper and the Shadow/Outline effects. They hold what they are given and
// draw nothing; Text estimates its preferred height from its font size, line spacing and width.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class VertexHelper
	{
		private List<Vector3> positions = new List<Vector3>();
		private List<Color32> colors = new List<Color32>();
		private List<Vector2> uv0s = new List<Vector2>();
		private List<int> indices = new List<int>();

		public void Clear()
		{
			positions.Clear();
			colors.Clear();
			uv0s.Clear();
			indices.Clear();
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			positions.Add(position);
			colors.Add(color);
			uv0s.Add(uv0);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		private Color m_Color = Color.white;
		private Material m_Material;
		private bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		/// <summary>Fills vh with a quad over the rect in the graphic's colour.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform.rect;
			vh.Clear();
			vh.AddVert(new Vector3(r.x, r.y, 0f), color, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.x, r.y + r.height, 0f), color, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.x + r.width, r.y + r.height, 0f), color, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.x + r.width, r.y, 0f), color, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		/// <summary>The assumed average glyph width, in units of the font size.</summary>
		private const float GlyphWidth = 0.5f;

		private string m_Text = string.Empty;
		private Font m_Font;
		private int m_FontSize = 14;
		private float m_LineSpacing = 1f;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}

		public float lineSpacing
		{
			get { return m_LineSpacing; }
			set { m_LineSpacing = value; }
		}

		/// <summary>
		/// Lines times font size times line spacing. Words wrap at the rect's width (none when the
		/// width is 0), a word longer than a line is broken, and each '\n' starts a line.
		/// </summary>
		public virtual float preferredHeight
		{
			get
			{
				if (m_Text.Length == 0)
				{
					return 0f;
				}
				RectTransform rt = rectTransform;
				float width = rt != null ? rt.rect.width : 0f;
				int perLine = width > 0f ? Math.Max(1, (int)(width / (m_FontSize * GlyphWidth))) : int.MaxValue;
				int lines = 0;
				foreach (string paragraph in m_Text.Split('\n'))
				{
					lines++;
					int used = 0;
					foreach (string word in paragraph.Split(' '))
					{
						int len = word.Length;
						int need = used == 0 ? len : used + 1 + len;
						if (need <= perLine)
						{
							used = need;
							continue;
						}
						if (used > 0)
						{
							lines++;
						}
						while (len > perLine)
						{
							len -= perLine;
							lines++;
						}
						used = len;
					}
				}
				return lines * m_FontSize * m_LineSpacing;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		private Sprite m_Sprite;
		private Sprite m_OverrideSprite;

		public float alphaHitTestMinimumThreshold;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		/// <summary>The sprite shown: the override when one is set, else sprite.</summary>
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}

		/// <summary>Sizes the rect to the shown sprite's pixel size.</summary>
		public virtual void SetNativeSize()
		{
			Sprite shown = overrideSprite;
			if (shown != null)
			{
				rectTransform.sizeDelta = new Vector2(shown.rect.width, shown.rect.height);
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
	}

	public class Shadow : BaseMeshEffect
	{
		public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
	}

	public class Outline : Shadow
	{
	}
}
