/*
 * Implements a touch-driven 2D scene. GameWindow keeps an ordered object list: later entries paint
 * on top and are hit-tested first. It scales from a design size to the paint rectangle and tracks
 * one selection per touch so objects can be moved. GameEngine owns the main window and a window
 * list, sends touch batches to the window under the first touch, and runs a cross-window drag that
 * moves an object from its source window into the target. Object events go into a queue through
 * GameWindow.Event and reach the advise after painting. Scale factors are recomputed only while
 * painting, so hit testing uses the values from the last paint.
 */
using System;
using System.Collections.Generic;

namespace GSystem
{
	/// <summary>
	/// Selections keyed by touch id, with at most one entry per object.
	/// </summary>
	class GameSelectedObjectList : List<GameSelectedObject>
	{
		/// <summary>
		/// Returns without adding when the object already has an entry, even under a different
		/// touch id. A second finger on an already held object therefore gets no entry, and its
		/// moves and end are ignored by the window.
		/// </summary>
		public void AddObject(GameObject pObject, GPoint selPos, GRect selRect, Int64 touchId)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].m_pObject == pObject)
				{
					return;
				}
			}
			GameSelectedObject pSel = new GameSelectedObject(pObject, selPos, selRect, touchId);
			Add(pSel);
		}

		/// <summary>
		/// Linear search returning the entry for the touch id, or null when that touch did not
		/// start on a selectable object.
		/// </summary>
		public GameSelectedObject FindObject(Int64 touchId)
		{
			int i;

			for(i = 0; i < Count; i++)
			{
				GameSelectedObject pSel = this[i];
				if(pSel.m_touchId == touchId)
				{
					return pSel;
				}
			}
			return null;
		}
	}

	public class GameWindow :IGameObjectAdvise
	{
		GameEngine m_pEngine;
		/// <summary>
		/// Z-order list: index 0 paints first, later entries paint over earlier ones and are
		/// hit-tested first.
		/// </summary>
		private GameObjectList m_objects = new GameObjectList();
		private GImage m_pBackground = null;
		private GameEngineState m_state = 0;
		private bool m_ignoreScroll = false;
		private GameObject m_pSelectedObject = null;
		/// <summary>
		/// Ratio of paint size to design size, reset on every background paint; FindObjectAtPos
		/// divides touch coordinates by it.
		/// </summary>
		private float m_scaleX = 1;
		private float m_scaleY = 1;
		private GPoint m_scrollPos = new GPoint();
		/// <summary>
		/// Objects below this index are skipped by Paint; Clear resets it to zero.
		/// </summary>
		private int m_backgroundIdx = 0;
		private bool m_refreshComposite = false;
		private float m_designWidth;
		private float m_designHeight;
		GApplication m_pApplication;
		IGameObjectAdvise m_pAdvise;
		GRectFMutable m_selObjRect = new GRectFMutable();
		GColor m_bgColor = new GColor(0, 0, 0, 0);
		/// <summary>
		/// Events queued by Event, delivered oldest first after the next paint.
		/// </summary>
		List<GameObjectEvent> m_events = new List<GameObjectEvent>();
		public bool m_hasWindowRect = false;
		public GRect m_windowRect = new GRect();
		GameSelectedObjectList m_selectedObjects = new GameSelectedObjectList();
		IGameWindowAdvise m_pWindowAdvise = null;

		public GameWindow(GameEngine pEngine)
		{
			m_pEngine = pEngine;
		}

		public GameObject GetSelected()
		{
			return m_pSelectedObject;
		}

		/// <summary>
		/// Remove then Add leaves the object last in the list, the topmost paint and hit-test
		/// position; an object not yet in the list is simply appended.
		/// </summary>
		public void MoveToFront(GameObject pObject)
		{
			m_objects.Remove(pObject);
			m_objects.Add(pObject);
		}

		public void SetAdvise(GApplication pApplication, IGameObjectAdvise pAdvise)
		{
			m_pApplication = pApplication;
			m_pAdvise = pAdvise;
		}

		public void SetDesignDim(int width, int height)
		{
			m_designWidth = width;
			m_designHeight = height;
		}

		/// <summary>
		/// Divides x and y by the current scale before hit testing: with scale 2, a touch at
		/// (200,100) tests design point (100,50). Among hits, the object with the smallest width
		/// plus height wins, so a small object under a large one can still be picked. Ties keep the
		/// topmost because the loop runs back to front with a strict less-than. Hits whose sum
		/// reaches 65535 are never returned.
		/// </summary>
		public GameObject FindObjectAtPos(int x, int y, bool selectable, GameObject pExclude = null)
		{
			int i;
			int minSize = 65535;
			GameObject pFound = null;
			GPoint pos = new GPoint((int)(x / m_scaleX), (int)(y / m_scaleY));

			// find the smallest one by hit testing...
			// hit testing can be anywhere in the bounding box or if the object supports it in a clipping path

			for(i = m_objects.Count - 1; i >= 0; i--)
			{
				GameObject pObject = m_objects[i];
				if(pObject == pExclude)
				{
					continue;
				}
				if (!selectable || (pObject.m_objFlags & GameObjectFlags.Selectable) != 0)
				{
					if (pObject.HitTest(pos, out GSize size))
					{
						// Example: hits of 100x50 (sum 150) and 40x40 (sum 80) yield the 40x40
						// object whatever their order.
						if (size.m_cx + size.m_cy < minSize)
						{
							pFound = pObject;
							minSize = size.m_cx + size.m_cy;
						}
					}
				}
			}
			return pFound;
		}

		/// <summary>
		/// Leaves the touch selection list and queued events as they are, then requests a repaint.
		/// </summary>
		public void Clear()
		{
			m_objects.Clear();
			m_pSelectedObject = null;
			m_backgroundIdx = 0;
			m_refreshComposite = true;
			m_pEngine.Invalidate();
		}

		public void SetBackground(GImage image)
		{
			m_pBackground = image;
		}

		/// <summary>
		/// Drops the current image first, so a null path or a failed load leaves no background; the
		/// load result is returned.
		/// </summary>
		public GResult SetBackground(string pBackground)
		{
			m_pBackground = null;
			if (pBackground != null)
			{
				return GImage.CreateFromFile(pBackground, out m_pBackground, 0);
			}
			return GResult.Ok;
		}

		public GResult AddObject(GameObject pObject)
		{
			// Makes this window the object's advise, so the object's events reach the queue
			// through Event.
			pObject.SetAdvise(this);		// so we can get events

			GameSprite pSprite = pObject as GameSprite;
			if(pSprite != null)
			{
				pSprite.IsAnimated();
			}
			m_objects.Add(pObject);
			return GResult.Ok;
		}

		/// <summary>
		/// Fills the background color only when its alpha is nonzero, then recomputes the scale
		/// used by Paint and FindObjectAtPos. Example: a paint rect of 800x600 with a design of
		/// 400x300 gives a scale of 2 on both axes.
		/// </summary>
		private void PaintGameBackground(GDC pDC, GRectF rect)
		{
			GImage pImage = m_pBackground;
			GColor bkg;

			bkg = m_bgColor;
			if(bkg.m_alpha != 0)
			{
				pDC.FillRect(rect, bkg);

			}
			// If either design dimension is zero, scaling is disabled entirely, for moves too.
			if(m_designWidth != 0 && m_designHeight != 0)
			{
				m_scaleX = rect.m_width / m_designWidth;
				m_scaleY = rect.m_height / m_designHeight;
			}
			else
			{
				m_scaleX = 1;
				m_scaleY = 1;
			}
			if(pImage != null)
			{
				pDC.DrawImage(rect, pImage, 1);
			}
		}

		/// <summary>
		/// Paints objects with indices from first up to last, excluding last, skipping disabled and
		/// Hidden ones. Only the selected object receives m_selObjRect to report its painted
		/// bounds.
		/// </summary>
		void PaintObjects(GDC pDC, GRectF rect, int first, int last)
		{
			int i;

			// Zeroing the size first means the outline appears only when the selected object
			// painted this frame and filled in a rect.
			m_selObjRect.m_width = 0;
			m_selObjRect.m_height = 0;
			for (i = first; i < last; i++)
			{
				GameObject pObject = m_objects[i];
				if (pObject.m_enabled && (pObject.m_objFlags & GameObjectFlags.Hidden) == 0)
				{
					pObject.Paint(pDC, rect, (pObject == m_pSelectedObject) ? m_selObjRect : null, null);
				}
			}
			if (m_pSelectedObject != null && (m_pSelectedObject.m_objFlags & GameObjectFlags.ShowRect) != 0)
			{
				if (m_selObjRect.m_width != 0)
				{
					double angle = m_pSelectedObject.m_angle;
					GColor redColor, greenColor;

					redColor = new GColor(1.0f, 0.0f, 0.0f, 1.0f);
					greenColor = new GColor(0.0f, 1.0f, 0.0f, 1.0f);

					// A rotated object's outline is rotated about the rect center (translate to
					// center, rotate, translate back), and Save/Restore undoes it afterwards.
					if (angle != 0)
					{
						int x, y;

						x = (int)(m_selObjRect.m_x + m_selObjRect.m_width / 2);
						y = (int)(m_selObjRect.m_y + m_selObjRect.m_height / 2);
						pDC.Save();
						pDC.TranslateTransform(x, y);
						pDC.RotateTransform(angle);
						pDC.TranslateTransform(-x, -y);
					}
					pDC.SetPenWidth(3);
					pDC.DrawRect(m_selObjRect, redColor);
					if (angle != 0)
					{
						pDC.Restore();
					}
				}
			}
		}

		/// <summary>
		/// Each event is removed before dispatch, so events the handler itself queues are delivered
		/// in this same loop.
		/// </summary>
		private void CallPaintEvent()
		{
			while(m_events.Count != 0)
			{
				GameObjectEvent pEvent = null;
				pEvent = m_events[0];
				m_events.RemoveAt(0);
				m_pAdvise.Event(pEvent.m_pObject, pEvent.m_type);
			}
		}

		/// <summary>
		/// Draws nothing unless the state is Run. The object transforms (offset, scale, scroll) are
		/// undone in exact reverse order, so the DC leaves in the state it arrived.
		/// </summary>
		public void Paint(GDC pDC, GRectF rect, GamePaint flags = GamePaint.All)
		{
			if (m_state == GameEngineState.Run)
			{
				if ((flags & GamePaint.Background) != 0)
				{
					PaintGameBackground(pDC, rect);
				}
				if ((flags & GamePaint.Objects) != 0)
				{
					if (m_ignoreScroll)
					{
						pDC.TranslateTransform(rect.m_x, rect.m_y);
					}
					pDC.ScaleTransform(m_scaleX, m_scaleY);
					if (m_scrollPos.m_x != 0 || m_scrollPos.m_y != 0)
					{
						pDC.TranslateTransform(m_scrollPos.m_x, m_scrollPos.m_y);
					}
					// now draw all visible objects...
					PaintObjects(pDC, rect, m_backgroundIdx, m_objects.Count);
					if (m_scrollPos.m_x != 0 || m_scrollPos.m_y != 0)
					{
						pDC.TranslateTransform(-m_scrollPos.m_x, -m_scrollPos.m_y);
					}
					pDC.ScaleTransform(1 / m_scaleX, 1 / m_scaleY);
					if (m_ignoreScroll)
					{
						pDC.TranslateTransform(-rect.m_x, -rect.m_y);
					}
				}
				// Without an advise the events stay queued and are delivered on a later paint once
				// one is set.
				if (m_events.Count != 0)
				{
					if (m_pAdvise != null)
					{
						CallPaintEvent();
					}
				}
			}
		}

		/// <summary>
		/// Queues instead of dispatching, so the advise receives the event after the next Paint has
		/// drawn the objects.
		/// </summary>
		public void Event(GameObject pObject, GameObjectEventType e)
		{
			GameObjectEvent pEvent = new GameObjectEvent(pObject, e);

			m_events.Add(pEvent);

			// this is called whenever an object paints and needs an update.
			// we'll use it to trigger delayed event...
		}

		public int Compare(GameObject pObj1, GameObject pObj2)
		{
			return 0;
		}

		/// <summary>
		/// Converts a tap to window-local pixels by subtracting the window origin (when the window
		/// has a rect) and the control scroll (when scrolling is ignored). Example: a tap at
		/// (150,220) in a window at (100,200) gives (50,20).
		/// </summary>
		private void GetTouchPosEvent(GCustomControl pCtl, GTouchEvent pEvent, out GPoint pRet, out Int64 pTouchId)
		{
			GPointF pos = pEvent.GetTapPos();
			int x, y;

			pTouchId = 0;
			x = (int)pos.m_x;
			y = (int)pos.m_y;
			if (m_hasWindowRect)
			{
				x -= m_windowRect.m_x;
				y -= m_windowRect.m_y;
			}
			if (m_ignoreScroll)
			{
				GPoint pt = pCtl.GetScrollPos(false);
				x -= pt.m_x;
				y -= pt.m_y;
			}
			pRet = new GPoint(x, y);
			pTouchId = pEvent.GetId();
		}

		/// <summary>
		/// Each non-null touch is handled separately, so several fingers can grab different objects
		/// in one batch.
		/// </summary>
		public void OnTouchEventBegin(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			int i, count;

			count = pEvents.GetCount();
			for (i = 0; i < count; i++)
			{
				GTouchEvent pEvent;

				pEvent = pEvents.GetEvent(i);
				if (pEvent != null)
				{
					OnTouchEventBeginEvent(pCtl, id, pEvent);
				}
			}
		}

		/// <summary>
		/// The delta is measured from the touch's start point and added to the rect saved at touch
		/// begin, so the position is recomputed from scratch on every move instead of accumulating
		/// truncated steps. Touches without an entry, or on unmovable objects, are ignored.
		/// </summary>
		private void OnTouchEventMoveEvent(GCustomControl pCtl, int id, GTouchEvent pEvent)
		{
			Int64 touchId = pEvent.GetId();
			GameSelectedObject pSele = m_selectedObjects.FindObject(touchId);

			if (pSele != null && pSele.m_pObject.IsMoveable())
			{
				GPoint pos;

				GetTouchPosEvent(pCtl, pEvent, out pos, out Int64 touchId2);
				int dx = pos.m_x - pSele.m_selPos.m_x;
				int dy = pos.m_y - pSele.m_selPos.m_y;
				int adx = Math.Abs(dx);
				int ady = Math.Abs(dy);

				GRectMutable rect = new GRectMutable(pSele.m_selRect);
					
				// make sure we're making at least a meaningful move
				// in the future, we can take magnitude (using a vector) but
				// this is just ok for now.

				if (pSele.m_movingObject || adx > 10 || ady > 10)
				{
					// are we attempting to drag copy this object?
					if (!pSele.m_movingObject && (pSele.m_pObject.m_objFlags & GameObjectFlags.DragCopy) != 0)
					{
						// The start point is passed to the engine with the window origin added
						// back.
						GPoint tPos = new GPoint(pSele.m_selPos.m_x + m_windowRect.m_x, pSele.m_selPos.m_y + m_windowRect.m_y);
						m_pEngine.DragObjectStart(this, pSele.m_pObject, tPos);
					}
					else
					{
						// Converts the pixel delta into design units. Example: dx 16 with a design
						// width of 400 and a control 800 wide gives 8.
						if (m_designWidth != 0 && m_designHeight != 0)
						{
							GRect absRect = pCtl.GetRect();

							dx = (int)(dx * m_designWidth / absRect.m_width);
							dy = (int)(dy * m_designHeight / absRect.m_height);
						}

						rect.m_x += dx;
						rect.m_y += dy;
						// The rect center is clamped into the constraint rect and the rect is
						// rebuilt around it. Example: constraint x from 0 to 100, and a 20-wide
						// rect moved to x 95 has center 105; clamped to 100, x becomes 90. A
						// constraint with zero width and height disables this.
						if(pSele.m_pObject.m_moveConstraint.m_width != 0 || pSele.m_pObject.m_moveConstraint.m_height != 0)
						{
							int xc = rect.m_x + rect.m_width / 2;
							int yc = rect.m_y + rect.m_height / 2;
							// constrain
							if(xc < pSele.m_pObject.m_moveConstraint.m_x)
							{
								xc = pSele.m_pObject.m_moveConstraint.m_x;
							}
							else if(xc > pSele.m_pObject.m_moveConstraint.m_x + pSele.m_pObject.m_moveConstraint.m_width)
							{
								xc = pSele.m_pObject.m_moveConstraint.m_x + pSele.m_pObject.m_moveConstraint.m_width;
							}
							if (yc < pSele.m_pObject.m_moveConstraint.m_y)
							{
								yc = pSele.m_pObject.m_moveConstraint.m_y;
							}
							else if (yc > pSele.m_pObject.m_moveConstraint.m_y + pSele.m_pObject.m_moveConstraint.m_height)
							{
								yc = pSele.m_pObject.m_moveConstraint.m_y + pSele.m_pObject.m_moveConstraint.m_height;
							}
							rect.m_x = xc - rect.m_width / 2;
							rect.m_y = yc - rect.m_height / 2;
						}
						pSele.m_pObject.SetRect(rect);
						if(m_pAdvise != null)
						{
							m_pAdvise.Event(pSele.m_pObject, GameObjectEventType.Moved);
						}
						// Marks the gesture as moving so the threshold no longer applies and touch
						// end reports ObjectMoved.
						pSele.m_movingObject = true;
					}
					pCtl.Invalidate();
				}
			}
		}

		public void OnTouchEventMove(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			int i, count;

			count = pEvents.GetCount();
			for (i = 0; i < count; i++)
			{
				GTouchEvent pEvent;

				pEvent = pEvents.GetEvent(i);
				if (pEvent != null)
				{
					OnTouchEventMoveEvent(pCtl, id, pEvent);
				}
			}
		}

		/// <summary>
		/// Hit tests selectable objects with the scroll offset removed. On a hit it records the
		/// touch with its unscrolled position and the object's current rect, selects the object and
		/// notifies both advises. A miss clears the selected object. Returns Ok on a hit and False
		/// otherwise.
		/// </summary>
		GResult OnTouchEventBeginEvent(GCustomControl pCtl, int id, GTouchEvent pEvent)
		{
			GResult res = GResult.False;

			GPoint pos;
			GameObject pObject;

			GetTouchPosEvent(pCtl, pEvent, out pos, out Int64 touchId);

			if ((pObject = FindObjectAtPos(pos.m_x - m_scrollPos.m_x, pos.m_y - m_scrollPos.m_y, true, null)) != null)
			{
				GRect rect;

				rect = pObject.GetRect();
				// If another touch already holds this object nothing is added, but the
				// notifications below still fire.
				m_selectedObjects.AddObject(pObject, pos, rect, touchId);
				m_pSelectedObject = pObject;
				if(m_pAdvise != null)
				{
					// the object has been selected...
					m_pAdvise.Event(pObject, GameObjectEventType.TouchBegin);
				}
				if(m_pWindowAdvise != null)
				{
					m_pWindowAdvise.ObjectSelected(this, pObject);
				}
				res = GResult.Ok;
				m_pEngine.Invalidate();
			}
			else
			{
				m_pSelectedObject = null;
			}
			return res;
		}

		public void OnTouchEventEnd(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			int i, count;

			count = pEvents.GetCount();
			for (i = 0; i < count; i++)
			{
				GTouchEvent pEvent;

				pEvent = pEvents.GetEvent(i);
				if (pEvent != null)
				{
					OnTouchEventEndEvent(pCtl, id, pEvent);
				}
			}
		}

		/// <summary>
		/// ObjectMoved is reported only for touches that passed the move threshold. Removing the
		/// entry frees the touch id, while the window's selected object stays set.
		/// </summary>
		private void OnTouchEventEndEvent(GCustomControl pCtl, int id, GTouchEvent pEvent)
		{
			GameSelectedObject pSele;
			Int64 touchId = pEvent.GetId();

			pSele = m_selectedObjects.FindObject(touchId);
			if(pSele !=null)
			{
				if(pSele.m_movingObject && m_pWindowAdvise != null)
				{
					m_pWindowAdvise.ObjectMoved(this, pSele.m_pObject);
				}
				if(m_pAdvise != null)
				{
					m_pAdvise.Event(pSele.m_pObject, GameObjectEventType.TouchEnd);
				}
				m_selectedObjects.Remove(pSele);
			}
		}

		/// <summary>
		/// Adds the window origin (when present) and the scroll offset to a window rect, returning
		/// the result.
		/// </summary>
		public GRect ConvertToAbsolute(GRect pRect)
		{
			GRectMutable ret = new GRectMutable(pRect);

			if (m_hasWindowRect)
			{
				ret.m_x += m_windowRect.m_x;
				ret.m_y += m_windowRect.m_y;
			}
			ret.m_x += m_scrollPos.m_x;
			ret.m_y += m_scrollPos.m_y;
			return ret;
		}

		/// <summary>
		/// Removes the object only from the z-order; selection entries and the selected object are
		/// untouched.
		/// </summary>
		public void DragCutObject(GameObject pObject)
		{
			m_objects.Remove(pObject);
		}

		/// <summary>
		/// Sets the rect before adding, so the object shows at the drop position on the next paint,
		/// then notifies the window advise.
		/// </summary>
		public void DragDropObject(GameObject pObject, GRect rect)
		{
			pObject.SetRect(rect);

			// drop object will remain selectable and can be dragged again...
			pObject.SetFlags(GameObjectFlags.Selectable | GameObjectFlags.DragCopy, GameObjectFlags.Selectable | GameObjectFlags.DragCopy);
			m_objects.Add(pObject);
			if(m_pWindowAdvise != null)
			{
				m_pWindowAdvise.ObjectDropped(this, pObject);
			}
		}

		/// <summary>
		/// With repeated ids the bottom-most match is returned; null when none matches.
		/// </summary>
		public GameObject FindObjectById(int id)
		{
			int i;

			for(i = 0; i < m_objects.Count; i++)
			{
				GameObject pObject = m_objects[i];
				if(pObject.m_id == id)
				{
					return pObject;
				}
			}
			return null;
		}

	}

	public class GameEngine : IGCustomControlAdvise, IGControlAdvise
    {
		/// <summary>
		/// Main window, created in the constructor and the target of all forwarding methods. As
		/// index 0 of m_windows, it is checked last by FindWindowFromPoint.
		/// </summary>
		public GameWindow m_pWindow;
		private GCustomControl m_pCtl;
		private List<GameWindow> m_windows = new List<GameWindow>();
		/// <summary>
		/// Window picked at the last touch begin. It is kept after the touch ends, so moves and
		/// ends go to it until a later begin picks another.
		/// </summary>
		private GameWindow m_pTouchWindow = null;
		/// <summary>
		/// While true, touch moves drive the drag instead of reaching any window.
		/// </summary>
		bool m_dragObject = false;
		private GameObject m_pDragObject = null;
		private GameWindow m_pDragSource = null;
		/// <summary>
		/// Drag rect, recomputed as m_dragStart plus the touch movement since m_dragPos.
		/// </summary>
		GRectMutable m_dragRect = new GRectMutable();
		GRect m_dragStart = new GRect();
		GPoint m_dragPos = new GPoint();

		public GameEngine()
		{
			m_pWindow = new GameWindow(this);
			m_windows.Add(m_pWindow);
		}

		public void SetAdvise(GApplication pApplication, IGameObjectAdvise pAdvise)
		{
			m_pWindow.SetAdvise(pApplication, pAdvise);
		}

		public void Paint(GDC pDC, GRectF rect)
		{
			// run through all the objects in the queue and paint them...
			m_pWindow.Paint(pDC, rect, GamePaint.All);
		}

		public GameObject FindObjectAtPos(int x, int y, bool selectable, GameObject pExclude = null)
		{
			return m_pWindow.FindObjectAtPos(x, y, selectable, pExclude);
		}

		public void Invalidate()
		{
			if (m_pCtl != null)
			{
				m_pCtl.Invalidate();
			}
		}

		/// <summary>
		/// Registers this engine as the control's advise, so paint and touch callbacks arrive here.
		/// </summary>
		private void SetControl(GCustomControl pCtl)
		{
			// maybe we need to set the control..
			m_pCtl = pCtl;
			if(m_pCtl != null)
			{
				m_pCtl.SetAdvise(this);
			}
		}

		public GResult AddObject(GameObject pObject)
		{
			return m_pWindow.AddObject(pObject);
		}

		public void Lock()
		{

		}

		public void Unlock()
		{
		}

		public void Clear()
		{
			Lock();
			m_pWindow.Clear();
			Unlock();
		}

		public void SetDesignDim(int width, int height)
		{
			m_pWindow.SetDesignDim(width, height);
		}

		public void SetBackground(GImage image)
		{
			m_pWindow.SetBackground(image);
		}

		public void SetBackground(string file)
		{
			m_pWindow.SetBackground(file);
		}


		// interface IGCustomControlAdvise

		public void Paint(GCustomControl pCtl, int id , GDC pDC, GRectF rect)
		{
			Paint(pDC, rect);
		}

		/// <summary>
		/// Reads only the first touch, truncated to int; returns (0,0) when it is missing.
		/// </summary>
		private GPoint GetTouchPos(GTouchEvents pEvents)
		{
			GTouchEvent pEvent;
			GPoint ret = new GPoint();

			pEvent = pEvents.GetEvent(0);
			if (pEvent != null)
			{
				GPointF pos;

				pos = pEvent.GetTapPos();
				ret = new GPoint((int)pos.m_x, (int)pos.m_y);
			}
			return ret;
		}

		/// <summary>
		/// Checks the most recently added window first. A window with a rect must contain the
		/// point, with right and bottom edges excluded. A window without a rect matches any point
		/// and ends the search.
		/// </summary>
		private GameWindow FindWindowFromPoint(GPoint pos)
		{
			GameWindow pRet = null;

			for(int i = m_windows.Count - 1; i >= 0; i--)
			{
				GameWindow pWindow = m_windows[i];
				if(pWindow.m_hasWindowRect)
				{
					if(pos.m_x >= pWindow.m_windowRect.m_x && pos.m_y >= pWindow.m_windowRect.m_y &&
						pos.m_x < pWindow.m_windowRect.m_x + pWindow.m_windowRect.m_width &&
						pos.m_y < pWindow.m_windowRect.m_y + pWindow.m_windowRect.m_height)
					{
						// looking good..
						return pWindow;
					}
				}
				else
				{
					// a window without a rect covers everything
					return pWindow;
				}
			}
			return pRet;
		}

		/// <summary>
		/// Falls back to the main window when no touch window has been picked.
		/// </summary>
		private GameWindow GetEventWindow()
		{
			GameWindow pWindow;
			pWindow = m_pTouchWindow;
			if(pWindow == null)
			{
				pWindow = m_pWindow;
			}
			return pWindow;
		}

		/// <summary>
		/// The window is picked from the first touch only, and the whole batch goes to it; when no
		/// window matches, the previous touch window stays.
		/// </summary>
		public void OnTouchEventBegin(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			var pos = GetTouchPos(pEvents);
			GameWindow pRet;

			if ((pRet = FindWindowFromPoint(pos)) != null)
			{
				m_pTouchWindow = pRet;
			}
			GameWindow pWindow;
			pWindow = GetEventWindow();
			pWindow.OnTouchEventBegin(pCtl, id, pEvents);
		}

		/// <summary>
		/// Example: start x 40, drag begun at touch x 100, touch now at 130: x becomes 70. Only the
		/// position changes; the size keeps its start value.
		/// </summary>
		private void ComputeDragRect(GPoint pos)
		{
			m_dragRect.m_x = m_dragStart.m_x + (pos.m_x - m_dragPos.m_x);
			m_dragRect.m_y = m_dragStart.m_y + (pos.m_y - m_dragPos.m_y);
		}

		private void DragObjectMove(GTouchEvents pEvents)
		{
			var pos = GetTouchPos(pEvents);
			ComputeDragRect(pos);
			Invalidate();
		}

		public void OnTouchEventMove(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			if (m_dragObject)
			{
				DragObjectMove(pEvents);
				return;
			}
			GameWindow pWindow;
			pWindow = GetEventWindow();
			pWindow.OnTouchEventMove(pCtl, id, pEvents);
		}

		/// <summary>
		/// When a window is under the touch, the object is cut from its source and the same
		/// instance is dropped into that window, which may be the source itself. Otherwise nothing
		/// moves. Either way the object is re-enabled and the drag state cleared.
		/// </summary>
		private void DragObjectEnd(GTouchEvents pEvents)
		{
			var pos = GetTouchPos(pEvents);
			GameWindow pRet;

			if ((pRet = FindWindowFromPoint(pos)) != null)
			{
				ComputeDragRect(pos);

				// we found this guy...
				m_pDragSource.DragCutObject(m_pDragObject);
				pRet.DragDropObject(m_pDragObject, m_dragRect);
			}
			// otherwise, simply cancel it
			m_pDragSource = null;
			m_pDragObject.Enable(true);
			m_pDragObject = null;
			m_dragObject = false;
		}

		public void OnTouchEventEnd(GCustomControl pCtl, int id, GTouchEvents pEvents)
		{
			// A drag-copy ends here first; the window still holds the touch's selection entry, so
			// the touch ends there as well.
			if (m_dragObject)
			{
				DragObjectEnd(pEvents);
			}
			GameWindow pWindow;
			pWindow = GetEventWindow();
			pWindow.OnTouchEventEnd(pCtl, id, pEvents);
		}

		public void OnStartScroll(GCustomControl pCtl, int id)
		{
		}

		public void OnEndScroll(GCustomControl pCtl, int id, int dx, int dy)
		{
		}

		public GameObject GetSelected()
		{
			return m_pWindow.GetSelected();
		}

		public void MoveToFront(GameObject pObject)
		{
			m_pWindow.MoveToFront(pObject);
		}

		/// <summary>
		/// Re-enables any previous drag object first, so dragging disables one object at a time.
		/// </summary>
		private void SetDragObject(GameObject pObject)
		{
			if (m_pDragObject != null)
			{
				m_pDragObject.Enable(true);
			}
			m_pDragObject = pObject;
			if (m_pDragObject != null)
			{
				m_pDragObject.Enable(false);
			}
		}

		/// <summary>
		/// Disables the object, and PaintObjects skips objects whose m_enabled is false. Stores the
		/// start rect, source window and touch point that ComputeDragRect and DragObjectEnd read.
		/// </summary>
		public void DragObjectStart(GameWindow pSrcWindow, GameObject pObject, GPoint pos)
		{
			SetDragObject(pObject);
			pObject.Enable(false);
			m_dragRect = new GRectMutable(pObject.GetRect());
			// now convert to absolute coordinates; we need to compute an absolute delta...
			pSrcWindow.ConvertToAbsolute(m_dragRect);
			m_dragObject = true;
			// A separate start rect, so later ComputeDragRect writes to m_dragRect do not shift
			// the origin.
			m_dragStart = new GRectMutable(m_dragRect);
			m_pDragSource = pSrcWindow;
			m_dragPos = pos;
		}

		public GameObject FindObjectById(int id)
		{
			return m_pWindow.FindObjectById(id);
		}
		
		public void OnMultiTap(GCustomControl pCtl, int id, GPointF pos, int nTaps)
		{
		}

		public void OnLongPress(GCustomControl pCtl, int id, GPointF pos)
		{
		}
	}

    /// <summary>
    /// Base class: GApplication
    /// </summary>
    public class GApplication
	{
		/// <summary>
		/// Overwritten by every constructor call, so the last application constructed is the one
		/// reached statically.
		/// </summary>
		public static GApplication m_pApplication = null;
		GWindow m_pCurrentWindow = null;
		public GApp.App m_pApp;
		GSize m_size = null;
		static string m_deviceId = null;
		double m_scale = 1;
		/// <summary>
		/// One style per window type, indexed by the enum value.
		/// </summary>
		GStyle[] m_pStyles = new GStyle[(int)GWindowType.Count];

		public GApplication(GApp.App app)
        {
			m_pApplication = this;
			m_pApp = app;

		}

		public void SetScale(double scale)
		{
			m_scale = scale;
		}

		public double GetScale()
		{
			return m_scale;
		}

		public void SetSize(int width, int height)
		{
			m_size = new GSize(width, height);
		}

		/// <summary>
		/// Returns a new GSize built from the stored size, or null until SetSize has been called.
		/// </summary>
		public GSize GetDisplaySize()
		{
			if (m_size != null)
			{
				return new GSize(m_size);
			}
			return null;
		}

		public int GetDensity()
		{
			return GDevice.GetDensity();
		}

		/// <summary>
		/// Any idiom other than phone, such as tablet or desktop, counts as a tablet.
		/// </summary>
		public static bool IsTablet()
		{
			return Xamarin.Forms.Device.Idiom != Xamarin.Forms.TargetIdiom.Phone;
		}

		public void SetWindow(GWindow pWindow)
		{
			m_pCurrentWindow = pWindow;
			// let the app know about the new window...
			m_pApp.SetWindow(pWindow);
			GSystem.DismissKeyboard();
		}

		public GWindow GetWindow()
		{
			return m_pCurrentWindow;
		}

		/// <summary>
		/// The slot is cleared before loading, so a failed load leaves it empty and GetStyle falls
		/// back to the top-level style.
		/// </summary>
		private GResult LoadStyle(GWindowType type, string pStyleName)
		{
			m_pStyles[(int)type] = null;
			GStyle pRet = new GStyle();
			if (pRet.Load(pStyleName) == GResult.Ok)
			{
				m_pStyles[(int)type] = pRet;
				return GResult.Ok;
			}
			return GResult.Fail;
		}

		public void LoadDefaultStyles()
		{
			LoadStyle(GWindowType.TopLevel, "style.xml");
			LoadStyle(GWindowType.Contents, "containerStyle.xml");
			LoadStyle(GWindowType.TableCell, "tableStyle.xml");
		}

		/// <summary>
		/// Failures of individual style loads are ignored; this always returns Ok.
		/// </summary>
		public GResult LoadStyles()
		{
			LoadDefaultStyles();
			return GResult.Ok;
		}

		/// <summary>
		/// An out-of-range type gives InvalidArg, and an empty slot falls back to the TopLevel
		/// style. NoObject is returned only when that style is missing too.
		/// </summary>
		public GResult GetStyle(GWindowType type, out GStyle pRet)
		{
			if ((int)type < 0 || (int)type >= m_pStyles.Length)
			{
				pRet = null;
				return GResult.InvalidArg;
			}
			if ((pRet = m_pStyles[(int)type]) == null)
			{
				pRet = m_pStyles[(int)GWindowType.TopLevel];
			}
			if(pRet != null)
			{
				return GResult.Ok;
			}
			return GResult.NoObject;
		}

		// a way to get a unique device id
		public static string GetDeviceId()
		{
			// The value is cached in a static after the first call and stored in app preferences,
			// so it stays the same across restarts. A new GUID is generated and saved when the
			// stored value is missing or blank.
			if (m_deviceId == null)
			{
				string xuid = Xamarin.Essentials.Preferences.Get("deviceid", string.Empty);

				if (String.IsNullOrWhiteSpace(xuid))
				{
					xuid = Guid.NewGuid().ToString();
					Xamarin.Essentials.Preferences.Set("deviceid", xuid);
				}
				m_deviceId = xuid;
			}
			return m_deviceId;
		}

		/// <summary>
		/// Always fails, with a null id.
		/// </summary>
		public GResult GetUserId(out string pRet)
		{
			pRet = null;
			return GResult.Fail;
		}

	}
}
