// Stand-in for the Unity engine's Gradient: colour and alpha keys blended over 0..1.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			this.color = col;
			this.time = time;
		}
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		/// <summary>
		/// Write-only in this stub, and alpha keys cannot be set, so alpha stays 1 everywhere.
		/// Unity's Gradient also reads colorKeys back and sets alphaKeys.
		/// </summary>
		public GradientColorKey[] colorKeys
		{
			set
			{
				m_ColorKeys = (GradientColorKey[])value.Clone();
				Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time));
			}
		}

		/// <summary>
		/// Keys are always blended linearly. Unity's Gradient also has a fixed mode that steps
		/// between keys.
		/// </summary>
		public Color Evaluate(float time)
		{
			time = Mathf.Clamp01(time);
			Color color = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				color = m_ColorKeys[n - 1].color;
				if (time <= m_ColorKeys[0].time)
					color = m_ColorKeys[0].color;
				else
				{
					for (int i = 1; i < n; i++)
					{
						if (time <= m_ColorKeys[i].time)
						{
							GradientColorKey k0 = m_ColorKeys[i - 1];
							GradientColorKey k1 = m_ColorKeys[i];
							float span = k1.time - k0.time;
							color = Color.Lerp(k0.color, k1.color, span > 0f ? (time - k0.time) / span : 1f);
							break;
						}
					}
				}
			}
			float alpha = 1f;
			n = m_AlphaKeys.Length;
			if (n > 0)
			{
				alpha = m_AlphaKeys[n - 1].alpha;
				if (time <= m_AlphaKeys[0].time)
					alpha = m_AlphaKeys[0].alpha;
				else
				{
					for (int i = 1; i < n; i++)
					{
						if (time <= m_AlphaKeys[i].time)
						{
							GradientAlphaKey k0 = m_AlphaKeys[i - 1];
							GradientAlphaKey k1 = m_AlphaKeys[i];
							float span = k1.time - k0.time;
							alpha = Mathf.Lerp(k0.alpha, k1.alpha, span > 0f ? (time - k0.time) / span : 1f);
							break;
						}
					}
				}
			}
			color.a = alpha;
			return color;
		}
	}
}
