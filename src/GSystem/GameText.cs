/*
 * Draws a text object at a position, optionally sliding it in from a start point after a delay,
 * over an optional filled background with a drop shadow. Without word mode the text is drawn as
 * one string, and its measured extent becomes the object's rectangle. When ParseWords is set
 * before SetText, the text is split on spaces into words that each carry a color and a rectangle,
 * and hit tests can select a word. GetRect returns that rectangle as last measured by Paint or
 * moved by SetPosition.
 */
using System;
using Android.Icu.Text;
using Xamarin.Forms;

namespace GSystem
{
	/// <summary>
	/// One word with its own color and the rectangle used for selection and drawing.
	/// </summary>
	internal class GameTextWord
	{
		public GameTextWord(String pWord, GColor color)
		{
			m_pWord = pWord;
			m_color = color;
		}


		public String m_pWord;
		public GRect m_rect;
		public GColor m_color;

	}


	internal class GameText : GameObject
	{
		public GameText(int id = -1) : base(id, GameObjectType.Text)
		{
			m_pText = null;
			m_pFont = null;
			m_x = 0;
			m_y = 0;
			m_align = GTextFlags.AlignLeft;
			m_width = 0;
			m_textFlags = 0;
			m_pWords = null;
			m_nWords = 0;
			m_selected = -1;
			m_bgColor.m_alpha = 0.0f;
			m_bgDropShadowColor.m_alpha = 0.5f;
			m_bgDropShadowOffset.m_cx = 10;
			m_bgDropShadowOffset.m_cy = 10;
			m_bgBorderLeft = 0;
			m_bgBorderTop = 0;
			m_bgBorderRight = 0;
			m_bgBorderBottom = 0;

			m_animateDelay = 0.0f;
			m_animateTime = 0.0f;
			m_animateStart = 0.0f;
		}

		private void SetAnimation(int sx, int sy, float delay, float time)
		{
			// The text waits at (sx,sy) for delay, then slides to its set position over time.
			m_animatePos = new GPoint(sx, sy);
			m_animateDelay = delay;
			m_animateTime = time;
			m_animateStart = GSystem.GetTime();
		}


		public void SetColor(GColor color)
		{
			m_color = color;
		}


		public void SetAlignment(GTextFlags align, int width)
		{
			m_align = align;
			m_width = width;
		}


		private void SetTextFlags(int flags)
		{
			m_textFlags = flags;
		}


		private void SelectWordFromPos(GPoint pt)
		{
			// Picks the first word whose rectangle contains the point. HitTest clears the
			// selection first, so no hit leaves -1.
			for (int i = 0; i < m_nWords; i++)
			{
				GameTextWord pWord = m_pWords[i];
				if (pWord.m_rect.PointIn(pt))
				{
					m_selected = i;
					return;
				}
			}

		}


		private bool GetWordRect(int idx, out GRect pRet)
		{
			if ((idx >= 0) && (idx < m_nWords))
			{
				pRet = m_pWords[idx].m_rect;
				return true;
			}

			pRet = null;
			return false;
		}


		public override bool HitTest(GPoint pt, out GSize pDist)
		{
			bool bRet = base.HitTest(pt, out pDist);
			m_selected = -1;

			if (bRet && ((m_textFlags & (int)GameTextFlags.ParseWords) != 0))
			{
				SelectWordFromPos(pt);
			}

			return (bRet);
		}


		public override GRect GetRect()
		{
			return (m_objRect);
		}


		public override void SetRect(GRect rect)
		{
			// Sets the position and the size used for alignment and the background. m_objRect is
			// left unchanged, so GetRect does not move here.
			m_x = rect.m_x;
			m_y = rect.m_y;
			m_width = rect.m_width;
			m_height = rect.m_height;
		}


		private bool SetWordColor(int word, GColor color)
		{
			if ((word >= 0) && (word < m_nWords))
			{
				m_pWords[word].m_color = color;
				return (true);
			}

			return (false);
		}


		/// <summary>
		/// Words are rebuilt only when word mode is on; with it off an older word array is dropped
		/// so the new text is painted.
		/// </summary>
		public GResult SetText(string pText)
		{
			m_pText = pText;
			if ((m_textFlags & (int)GameTextFlags.ParseWords) != 0)
			{
				ParseWords();
			}
			else
			{
				m_pWords = null;
				m_nWords = 0;
			}
			return (GResult.Ok);
		}


		private GResult SetValue(int value, string pFmt = null)
		{
			string text = String.Format(pFmt == null ? "{0}" : pFmt, value);

			return (SetText(text));
		}


		public GResult SetFont(string pFace, int ptSize, GFontStyle style = GFontStyle.Regular, bool scale = false)
		{
			// With scale set, the size is multiplied by 160 and divided by the device density in
			// integer math; 12 at density 320 gives 6.
			if (scale)
			{
				int density = GApplication.m_pApplication.GetDensity();
				ptSize = ptSize * 160 / density;
			}

			m_pFont = new GFont(pFace, ptSize, style);
			return (GResult.Ok);
		}


		public void SetPosition(int x, int y)
		{
			// Moving m_objRect too lets hit tests follow the new corner before the next Paint.
			m_objRect.m_x = x;
			m_objRect.m_y = y;
			m_x = x;
			m_y = y;
		}


		private void GetPosition(out GPoint pRet)
		{
			pRet = new GPoint(m_x, m_y);
		}


		private struct line
		{
			int start, width;
		}



		private void ParseWords()
		{
			int i;

			// Each space starts a new entry, so two spaces in a row make an empty word. Every word
			// starts with the current text color.
			String[] pWords = m_pText.Split(' ');

			m_nWords = pWords.Length;
			m_pWords = new GameTextWord[m_nWords];

			for (i = 0; i < m_nWords; i++)
			{
				m_pWords[i] = new GameTextWord(pWords[i], m_color);
			}
		}


		private void FormatWords(GDC pDC)
		{

		}




		public override void Paint(GDC pDC, GRectF rect, GRectF pSelected, GRectF pAtRect = null)
		{
			int x = m_x, y = m_y;

			base.Paint(pDC, rect, pSelected);

			// During the delay the text sits at the start point, then it moves linearly toward m_x
			// and m_y. After the slide both times are zeroed, so later calls skip this step.
			// Example: start x 0, target 100, time 2, 0.5 past the delay: x = 100 + (0−100)·1.5/2
			// = 25.
			if ((m_animateTime + m_animateDelay) > 0)
			{
				float elapsed = GSystem.GetTime() - m_animateStart;
				if (elapsed > m_animateTime + m_animateDelay)
				{
					m_animateTime = m_animateDelay = 0;
				}
				else
				{
					x = m_animatePos.m_x;
					y = m_animatePos.m_y;

					if (elapsed > m_animateDelay)
					{
						elapsed -= m_animateDelay;
						x = (int)(m_x + ((x - m_x) * (m_animateTime - elapsed) / m_animateTime));
						y = (int)(m_y + ((y - m_y) * (m_animateTime - elapsed) / m_animateTime));
					}
				}
			}


			if (m_bgColor.m_alpha > 0)
			{
				// The background covers the size plus all four borders. The shadow is filled first
				// at the offset, then the rectangle is moved back and filled on top.
				GRectFMutable r = new GRectFMutable(x - m_bgBorderLeft, y - m_bgBorderTop, m_width + m_bgBorderLeft + m_bgBorderRight, m_height + m_bgBorderTop + m_bgBorderBottom);

				if (m_bgDropShadowColor.m_alpha > 0)
				{
					r.m_x += m_bgDropShadowOffset.m_cx;
					r.m_y += m_bgDropShadowOffset.m_cy;
					pDC.FillRect(r, m_bgDropShadowColor);
					r.m_x -= m_bgDropShadowOffset.m_cx;
					r.m_y -= m_bgDropShadowOffset.m_cy;
				}
				pDC.FillRect(r, m_bgColor);
			}


			if ((m_pFont != null) && (m_pText != null))
			{
				pDC.SetFont(m_pFont);
				pDC.SetColor(m_color);

				if (m_pWords != null)
				{
					// Words are shifted by the current slide offset from the resting position.
					int dx = x - m_x, dy = y - m_y;
					FormatWords(pDC);

					foreach (GameTextWord pWord in m_pWords)
					{
						pDC.SetColor(pWord.m_color);
						pDC.TextOut(pWord.m_rect.m_x + dx, pWord.m_rect.m_y + dy, pWord.m_pWord, 0, GTextFlags.AlignLeft);
					}
				}
				else
				{
					GSizeF sz;
					// Measuring here is what sets m_objRect's size, so hit tests use the size from
					// the last paint.
					pDC.GetTextExtent(m_pText, 0, out sz);
					m_objRect.m_x = x;
					m_objRect.m_y = y;
					m_objRect.m_width = (int)sz.m_cx;
					m_objRect.m_height = (int)sz.m_cy;

					pDC.TextOut(x, y, m_pText, 0, m_align, m_width);
				}

				// Reports the object rectangle whenever pSelected is mutable.
				if (pSelected is GRectFMutable sel)
				{
					sel.m_x = m_objRect.m_x;
					sel.m_y = m_objRect.m_y;
					sel.m_width = m_objRect.m_width;
					sel.m_height = m_objRect.m_height;
				}
			}
		}


		private string m_pText;
		private int m_x;
		private int m_y;
		private GTextFlags m_align;
		private int m_width;
		private int m_height;
		private int m_textFlags;
		private int m_selected;
		private GFont m_pFont;
		private int m_bgBorderLeft;
		private int m_bgBorderTop;
		private int m_bgBorderRight;
		private int m_bgBorderBottom;
		private GameTextWord[] m_pWords;
		private int m_nWords;
		/// <summary>
		/// Start point of the slide.
		/// </summary>
		private GPoint m_animatePos;
		private float m_animateDelay;
		private float m_animateTime;
		private float m_animateStart;
		private GColor m_color = new GColor();
		private GColor m_bgColor = new GColor();
		private GColor m_bgDropShadowColor = new GColor();
		private GSizeMutable m_bgDropShadowOffset = new GSizeMutable();
		/// <summary>
		/// The reference is readonly, but its fields are updated in place by SetPosition and Paint.
		/// </summary>
		private readonly GRectMutable m_objRect = new GRectMutable();
	}
}
