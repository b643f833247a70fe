/*
 * Loads a style configuration into named colors and named elements, where each element holds named
 * element styles and each element style holds named states carrying an image, a color and a
 * background color. Load walks the config's color and element sections, and every level keeps an
 * entry only if its name could be read. Lookups match names with GSystem.CompareStrings and fall
 * back to the "default" style or state when the requested one is missing or has no value, so the
 * default entries serve as the base for the others.
 */
namespace GSystem
{
	using System.Collections.Generic;

	class GStyleState
	{
		public string m_pState;
		string m_pImage;
		GColor m_color;
		GColor m_bgColor;

		public GStyleState()
		{
			m_pState = null;
			m_pImage = null;
			m_color = new GColor();
			m_bgColor = new GColor();
		}

		public GResult Load(GConfig pState)
		{
			GResult gret;
			if ((gret = pState.GetString("state", out m_pState)) == GResult.Ok)
			{
				// Only the state name is required; the image and the two colors are optional and
				// their results are ignored, and because they are out parameters the values set in
				// the constructor are replaced by whatever GConfig writes.
				pState.GetString("image", out m_pImage);
				pState.GetColor("color", out m_color);
				pState.GetColor("bgcolor", out m_bgColor);
			}
			return gret;
		}
		public GResult GetImage(out string pRet)
		{
			pRet = m_pImage;
			return (pRet != null) ? GResult.Ok : GResult.False;
		}
		public GResult GetColor(out GColor pRet)
		{
			pRet = m_color;
			// Always Ok, even when no color was configured, so a color lookup stops at the first
			// state found and never falls back past it.
			return GResult.Ok;
		}
		public GResult GetBgColor(out GColor pRet)
		{
			// A background counts only when its alpha is above zero, so a fully transparent
			// bgcolor behaves like none and triggers the caller's fallback.
			if (m_bgColor != null && m_bgColor.m_alpha > 0)
			{
				pRet = m_bgColor;
				return GResult.Ok;
			}
			pRet = null;
			return GResult.False;
		}
	}
	class GStyleStateList : List<GStyleState>
	{
		public GResult FindState(string pState, out GStyleState pRet)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// The first match wins, and later entries with the same name are never reached.
				if (GSystem.CompareStrings(pState, this[i].m_pState) == 0)
				{
					pRet = this[i];
					return GResult.Ok;
				}
			}
			pRet = null;
			return GResult.False;
		}
	}

	class GStyleElementStyle
	{
		public string m_pName;
		public int m_ptSize;
		public bool m_maintainAspect;
		GStyleStateList m_states = new GStyleStateList();

		public GStyleElementStyle()
		{
			m_pName = null;
			m_ptSize = 0;
			m_maintainAspect = false;
		}

		public GResult GetImage(string pStateName, out string pRet)
		{
			GResult gret;
			GStyleState state;

			if ((gret = m_states.FindState(pStateName, out state)) == GResult.Ok)
				gret = state.GetImage(out pRet);
			else
				pRet = null;
			return gret;
		}
		public GResult GetColor(string pStateName, out GColor pRet)
		{
			GResult gret;
			GStyleState state;

			if ((gret = m_states.FindState(pStateName, out state)) == GResult.Ok)
				gret = state.GetColor(out pRet);
			else
				pRet = null;
			return gret;
		}
		public GResult GetBgColor(string pStateName, out GColor pRet)
		{
			GResult gret;
			GStyleState state;

			if ((gret = m_states.FindState(pStateName, out state)) == GResult.Ok)
				gret = state.GetBgColor(out pRet);
			else
				pRet = null;
			return gret;
		}
		GResult LoadState(GConfig pState)
		{
			var state = new GStyleState();
			GResult gret;

			if ((gret = state.Load(pState)) == GResult.Ok)
			{
				m_states.Add(state);
			}
			return gret;
		}
		public GResult Load(GConfig pStyle)
		{
			GConfig states;
			GResult gret;

			if ((gret = pStyle.GetString("name", out m_pName)) == GResult.Ok)
			{
				pStyle.GetInt("PtSize", out m_ptSize);
				pStyle.GetBool("maintainAspect", out m_maintainAspect);
				// GetSection positions on the first state and NextSection advances the same
				// GConfig until it reports anything but Ok; a state that fails to load is skipped.
				if (pStyle.GetSection("states/state", out states, null, false, true) == GResult.Ok)
				{
					do
					{
						LoadState(states);
					} while (states.NextSection() == GResult.Ok);
				}
			}
			return gret;
		}
	}

	class GStyleElementStyleList : List<GStyleElementStyle>
	{
		public GResult FindElementStyle(string pElementStyle, out GStyleElementStyle pRet)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (GSystem.CompareStrings(pElementStyle, this[i].m_pName) == 0)
				{
					pRet = this[i];
					return GResult.Ok;
				}
			}
			pRet = null;
			return GResult.False;
		}
	}

	class GStyleElement
	{
		public string m_pName;
		GStyleElementStyleList m_elementStyles = new GStyleElementStyleList();

		public GStyleElement()
		{
			m_pName = null;
		}

		public GResult GetMaintainAspect(string pStyle, out bool pRet)
		{
			GResult gret;
			GStyleElementStyle style;

			pRet = false;
			if ((gret = m_elementStyles.FindElementStyle(pStyle, out style)) == GResult.Ok)
			{
				pRet = style.m_maintainAspect;
			}
			// Returns Ok even when the style is missing, with pRet left false, and unlike the
			// other getters it does not fall back to the default style.
			return GResult.Ok;
		}
		public GResult GetPtSize(string pStyle, out int pRet)
		{
			GResult gret;
			GStyleElementStyle style;

			pRet = -1;
			if ((gret = m_elementStyles.FindElementStyle(pStyle, out style)) == GResult.Ok)
			{
				// A size of 0 or less counts as unset and triggers the default-style fallback,
				// e.g. asking for "large" with PtSize 0 retries with "default", and if that has
				// none too the result is False with pRet still -1.
				if (style.m_ptSize > 0)
					pRet = style.m_ptSize;
				else
					gret = GResult.False;
			}
			if (gret != GResult.Ok && GSystem.CompareStrings(pStyle, GStyle.szDefault) != 0)
				gret = GetPtSize(GStyle.szDefault, out pRet);
			return gret;
		}
		public GResult GetImage(string pStyle, string pStateName, out string pRet)
		{
			GResult gret;
			GStyleElementStyle style;

			pRet = null;
			if ((gret = m_elementStyles.FindElementStyle(pStyle, out style)) == GResult.Ok)
			{
				gret = style.GetImage(pStateName, out pRet);
			}
			// E.g. ("big","pressed") tries big/pressed, then big/default, which itself falls back
			// to default/default, then default/pressed, which falls back to default/default again;
			// recursion ends because a name already equal to the default is not retried.
			if (gret != GResult.Ok && GSystem.CompareStrings(pStateName, GStyle.szDefault) != 0)
				gret = GetImage(pStyle, GStyle.szDefault, out pRet);
			if (gret != GResult.Ok && GSystem.CompareStrings(pStyle, GStyle.szDefault) != 0)
				gret = GetImage(GStyle.szDefault, pStateName, out pRet);
			return gret;
		}
		public GResult GetColor(string pStyle, string pStateName, out GColor pRet)
		{
			GResult gret;
			GStyleElementStyle style;

			pRet = null;
			if ((gret = m_elementStyles.FindElementStyle(pStyle, out style)) == GResult.Ok)
			{
				gret = style.GetColor(pStateName, out pRet);
			}
			// Colors fall back only to the default style with the same state name, never to a
			// default state.
			if (gret != GResult.Ok && GSystem.CompareStrings(pStyle, GStyle.szDefault) != 0)
				gret = GetColor(GStyle.szDefault, pStateName, out pRet);
			return gret;
		}
		public GResult GetBgColor(string pStyle, string pStateName, out GColor pRet)
		{
			GResult gret;
			GStyleElementStyle style;

			pRet = null;
			if ((gret = m_elementStyles.FindElementStyle(pStyle, out style)) == GResult.Ok)
				gret = style.GetBgColor(pStateName, out pRet);
			if (gret != GResult.Ok && GSystem.CompareStrings(pStyle, GStyle.szDefault) != 0)
				gret = GetBgColor(GStyle.szDefault, pStateName, out pRet);
			return gret;
		}
		GResult LoadElementStyle(GConfig pStyle)
		{
			var style = new GStyleElementStyle();
			GResult gret;

			if ((gret = style.Load(pStyle)) == GResult.Ok)
				m_elementStyles.Add(style);
			return gret;
		}

		public GResult Load(GConfig pElement)
		{
			GResult gret;
			GConfig style;
			if ((gret = pElement.GetString("name", out m_pName)) == GResult.Ok)
			{
				// Element styles are read from repeated elementStyle sections in the same way as
				// states, dropping any without a name.
				if (pElement.GetSection("elementStyle", out style, null, false, true) == GResult.Ok)
				{
					do
					{
						LoadElementStyle(style);
					} while (style.NextSection() == GResult.Ok);
				}
			}
			return gret;
		}
	}
	class GStyleElementList : List<GStyleElement>
	{
		public GResult FindElement(string pName, out GStyleElement pRet)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (GSystem.CompareStrings(pName, this[i].m_pName) == 0)
				{
					pRet = this[i];
					return GResult.Ok;
				}
			}
			pRet = null;
			return GResult.False;
		}
	}

	class GStyleColor
	{
		public string m_pName;
		public GColor m_color;
		public GStyleColor(string pName, GColor color)
		{
			m_pName = pName;
			m_color = color;
		}
	}

	public class GStyle
	{
		public static readonly string szDefault = "default";

		GStyleElementList m_elements = new GStyleElementList();
		List<GStyleColor> m_colors = new List<GStyleColor>();

		GResult LoadElement(GConfig pElement)
		{
			var element = new GStyleElement();
			GResult gret;

			// An element whose name cannot be read is dropped; its result is returned, but Load
			// ignores it.
			if ((gret = element.Load(pElement)) == GResult.Ok)
			{
				m_elements.Add(element);
			}
			return gret;
		}
		GResult LoadColor(GConfig pColor)
		{
			var color = new GColor();
			GResult gret;

			// The color is read before the name, and an entry is kept only when both are present.
			if ((gret = pColor.GetColor("color", out color)) == GResult.Ok)
			{
				string name;

				if ((gret = pColor.GetString("name", out name)) == GResult.Ok)
				{
					m_colors.Add(new GStyleColor(name, color));
				}
			}
			return gret;
		}
		public GResult Load(string pPath)
		{
			GConfig config;
			GResult gret;
			if ((gret = GConfig.CreateConfig(pPath, out config, true)) == GResult.Ok)
			{
				GConfig colors;
				GConfig elements;

				if ((gret = config.GetSection("color", out colors, null, false, true)) == GResult.Ok)
				{
					do
					{
						LoadColor(colors);
					} while (colors.NextSection() == GResult.Ok);
				}
				// The returned code comes from the element section alone, so a file with colors
				// but no elements reports that lookup's failure.
				if ((gret = config.GetSection("element", out elements, null, false, true)) == GResult.Ok)
				{
					do
					{
						LoadElement(elements);
					} while (elements.NextSection() == GResult.Ok);
				}
			}
			return gret;

		}
		public GResult GetPtSize(string pElementName, string pElementStyle, out int pRet)
		{
			GResult gret;
			GStyleElement element;

			// A null style means the default style, so the element's own fallback begins there.
			if (pElementStyle == null)
				pElementStyle = szDefault;
			pRet = -1;
			if ((gret = m_elements.FindElement(pElementName, out element)) == GResult.Ok)
			{
				if ((gret = element.GetPtSize(pElementStyle, out pRet)) != GResult.Ok)
					gret = element.GetPtSize(szDefault, out pRet);
			}
			return gret;
		}
		GResult GetMaintainAspect(string pElementName, string pElementStyle, out bool pRet)
		{
			GResult gret;
			GStyleElement element;

			if (pElementStyle == null)
				pElementStyle = szDefault;
			// A missing element leaves pRet false and returns the lookup failure, while a missing
			// style still gives Ok with false.
			pRet = false;
			if ((gret = m_elements.FindElement(pElementName, out element)) == GResult.Ok)
			{
				element.GetMaintainAspect(pElementStyle, out pRet);
			}
			return gret;
		}
		public GResult GetImage(string pElementName, string pElementStyle, string pState, out string pRet)
		{
			GResult gret;
			GStyleElement element;

			if (pElementStyle == null)
				pElementStyle = szDefault;
			pRet = null;
			if ((gret = m_elements.FindElement(pElementName, out element)) == GResult.Ok)
			{
				gret = element.GetImage(pElementStyle, pState, out pRet);
			}
			return gret;
		}
		public GResult GetColor(string pElementName, string pElementStyle, string pState, out GColor pRet)
		{
			GResult gret;
			GStyleElement element;

			if (pElementStyle == null)
				pElementStyle = szDefault;
			pRet = null;
			if ((gret = m_elements.FindElement(pElementName, out element)) == GResult.Ok)
			{
				gret = element.GetColor(pElementStyle, pState, out pRet);
			}
			return gret;
		}
		public GResult GetBgColor(string pElementName, string pElementStyle, string pState, out GColor pRet)
		{
			GResult gret;
			GStyleElement element;

			if (pElementStyle == null)
				pElementStyle = szDefault;
			pRet = null;
			if ((gret = m_elements.FindElement(pElementName, out element)) == GResult.Ok)
			{
				gret = element.GetBgColor(pElementStyle, pState, out pRet);
			}
			return gret;
		}
		/// <summary>
		/// Linear search over the loaded colors, where the first entry whose name matches wins.
		/// </summary>
		GResult GetNamedColor(string pName, out GColor pRet)
		{
			for (int i = 0; i < m_colors.Count; i++)
			{
				GStyleColor color = m_colors[i];
				if (GSystem.CompareStrings(pName, color.m_pName) == 0)
				{
					pRet = color.m_color;
					return GResult.Ok;
				}
			}
			pRet = null;
			return GResult.False;
		}
	}
}
