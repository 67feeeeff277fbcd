/*
 * Extends Unity's Text so that, at play time, its font is swapped for the current profile language
 * and its text is filled from a localization key. UpdateText runs on enable and whenever Key is
 * set. It looks up the current font name in the language's table, loads and caches the replacement
 * from Resources, applies a matching line spacing and shifts the rect vertically. It then builds
 * the text from key, param, upperCase and suffix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class LocalizedText : Text
	{
		/// <summary>
		/// Holds a replacement font name plus a vertical shift given as a fraction of fontSize.
		/// </summary>
		public class FontData
		{
			public string name;
			public float yOffset;

			public FontData(string name, float yOffset)
			{
				this.name = name;
				this.yOffset = yOffset;
			}
		}

		/// <summary>
		/// Per-font line spacing, applied when UpdateText switches to the font with this name.
		/// </summary>
		[Serializable]
		public class LineSpacing
		{
			public string name;
			public float lineSpacing;
		}

		/// <summary>
		/// Keyed by language, then by the font name as authored. Most languages map
		/// Bebas_Neue_Cyrillic and Pangolin-Regular to BebasNeue and Kalam-Regular with positive
		/// offsets. TUR and Korean map the other way, with the same offsets negated. A language
		/// without an entry keeps its font.
		/// </summary>
		private static Dictionary<Language, Dictionary<string, FontData>> fontCollections = new Dictionary<Language, Dictionary<string, FontData>>()
		{
			{ Language.RUS, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.GER, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.ESP, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.FRA, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.BRA, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.TUR, new Dictionary<string, FontData>()
				{
					{ "BebasNeue", new FontData("Bebas_Neue_Cyrillic", -0.025f) },
					{ "Kalam-Bold", new FontData("Pangolin-Regular", -0.05f) },
					{ "Kalam-Regular", new FontData("Pangolin-Regular", -0.05f) }
				}
			},

			{ Language.Italian, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.Spanish_LA, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.Simplified_Chinese, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.Traditional_Chinese, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.DAN, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.Korean, new Dictionary<string, FontData>()
				{
					{ "BebasNeue", new FontData("Bebas_Neue_Cyrillic", -0.025f) },
					{ "Kalam-Bold", new FontData("Pangolin-Regular", -0.05f) },
					{ "Kalam-Regular", new FontData("Pangolin-Regular", -0.05f) }
				}
			},

			{ Language.Swedish, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.Norwegian, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},

			{ Language.NED, new Dictionary<string, FontData>()
				{
					{ "Bebas_Neue_Cyrillic", new FontData("BebasNeue", 0.025f) },
					{ "Pangolin-Regular", new FontData("Kalam-Regular", 0.05f) }
				}
			},
		};

		/// <summary>
		/// Resources path prefix; the cache below is static, so every instance shares fonts loaded
		/// by path.
		/// </summary>
		private static string fontsPath = "Fonts/";
		private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();

		[SerializeField]
		private string key = string.Empty;
		public string suffix = string.Empty;
		public string param = string.Empty;
		public bool upperCase = false;

		[SerializeField]
		public List<LineSpacing> lineSpacings = new List<LineSpacing>();

		// =================================================================================================================================================================================
		// PROPERTIES ======================================================================================================================================================================
		// =================================================================================================================================================================================

		public string Key
		{
			get { return key; }
			set 
			{ 
				// The key is trimmed and the text refreshed at once, so callers need not call
				// UpdateText.
				key = value.Trim();
				UpdateText();
			}
		}

		// =================================================================================================================================================================================
		// FUNCTIONS =======================================================================================================================================================================
		// =================================================================================================================================================================================

		protected override void OnEnable()
		{
			base.OnEnable();

			UpdateText();
		}

		public void UpdateText()
		{
			// Nothing changes in the editor; swaps and translation happen only while playing.
			if (Application.isPlaying)
			{
				if (font)
				{
					string fontName = font.name;

					// The language is read from Profile.Instance.currentLang on each call, so a
					// language change shows only after UpdateText runs again.
					Language language = Profile.Instance.currentLang;

					if (fontCollections.ContainsKey(language))
					{
						Dictionary<string, FontData> fontCollection = fontCollections[language];
						if (fontCollection.ContainsKey(fontName))
						{
							string newFontName = fontsPath + fontCollection[fontName].name;

							// Whatever Resources.Load returns is cached, so each path is loaded
							// once for the whole game.
							if (fonts.ContainsKey(newFontName) == false)
							{
								Font newFont = Resources.Load<Font>(newFontName);

								fonts[newFontName] = newFont;
							}

							font = fonts[newFontName];

							// The first lineSpacings entry whose name equals the replacement font
							// wins; without one, lineSpacing stays as it was.
							for (int i = 0; i < lineSpacings.Count; i++)
							{
								if (lineSpacings[i].name == fontCollection[fontName].name)
								{
									lineSpacing = lineSpacings[i].lineSpacing;
									break;
								}
							}

							// The shift is added to the current position: fontSize 40 with offset
							// 0.05 raises the rect by 2, and TUR's -0.05 lowers it by 2. Any later
							// call that swaps again shifts again.
							Vector2 anchoredPosition = rectTransform.anchoredPosition;
							anchoredPosition.y += fontSize * fontCollection[fontName].yOffset;
							rectTransform.anchoredPosition = anchoredPosition;
						}
					}
				}

				// An empty key leaves the existing text; a non-empty param selects the i18n
				// overload that takes it.
				if (key.Length > 0)
				{
					string newText;
					if (param != string.Empty)
					{
						newText = key.i18n(param);
					}
					else
					{
						newText = key.i18n();
					}

					// Upper-casing happens before the suffix is added, so the suffix keeps its
					// case: a translated "Start" with suffix ":" and upperCase becomes "START:".
					if (upperCase)
					{
						newText = newText.ToUpper();
					}

					if (string.IsNullOrEmpty(suffix) == false)
						newText += suffix;

					text = newText;
				}
			}
		}
	}
}
