/*
 * Treats a list of child game objects as one object whose rectangle is the union of the children's
 * rectangles. Each child stores its offset from that union's top-left corner. Adding a child,
 * removing one or moving the group rebuilds the bounds and then the offsets, so offsets are always
 * measured from the current bounds. Hit testing and painting go to the children in list order, and
 * the group's advise sink is handed to its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GSystem
{
	internal class GameObjectGroup : GameObject
	{
		private GameObjectGroup(int id = -1) : base(id, GameObjectType.Group)
		{
		}


		public override void SetAdvise(IGameObjectAdvise pAdvise)
		{
			base.SetAdvise(pAdvise);
			for (int i = 0; i < m_objects.Count; i++)
				m_objects[i].SetAdvise(pAdvise);
		}


		/// <summary>
		/// Builds the union of the children's rectangles; with no children the bounds become an
		/// empty GRect. Example: children (10,20,30,40) and (50,0,10,10) give min x 10, max x 60,
		/// min y 0, max y 60, so bounds (10,0,50,60).
		/// </summary>
		private void SetBounds()
		{
			if (m_objects.Count == 0)
			{
				m_bounds = new GRect();
			}
			else
			{
				// The start values sit at the far ends, so the first child's edges replace them.
				int min_x = 32767;
				int max_x = -32767;
				int min_y = 32767;
				int max_y = -32767;

				for (int i = 0; i < m_objects.Count; i++)
				{
					GameObject pObject = m_objects[i];

					GRect r = pObject.GetRect();
					if (r.m_x < min_x)
						min_x = r.m_x;
					if ((r.m_x + r.m_width) > max_x)
						max_x = r.m_x + r.m_width;
					if (r.m_y < min_y)
						min_y = r.m_y;
					if ((r.m_y + r.m_height) > max_y)
						max_y = r.m_y + r.m_height;
				}
				m_bounds = new GRect(min_x, min_y, max_x - min_x, max_y - min_y);
			}
		}


		private void SetOffsets()
		{
			// Bounds must be rebuilt first because each offset is taken from the new top-left
			// corner. With the example above, the second child gets offset (40,0).
			SetBounds();
			if (m_objects.Count > 0)
			{
				for (int i = 0; i < m_objects.Count; i++)
				{
					GameObject pObject = m_objects[i];
					GRect r = pObject.GetRect();
					pObject.SetOffset(new GSize(r.m_x - m_bounds.m_x, r.m_y - m_bounds.m_y));
				}
			}
		}


		private void DeleteObject(GameObject pObject)
		{
			// The removed child stops reporting to the group's sink before it leaves the list.
			pObject.SetAdvise(null);
			m_objects.Remove(pObject);
			SetOffsets();
		}


		private void AddObject(GameObject pObject)
		{
			pObject.SetAdvise(m_pAdvise);
			m_objects.Add(pObject);
			SetOffsets();
		}


		private int GetObjectCount()
		{
			return (m_objects.Count);
		}


		private GResult GetObject(int idx, out GameObject pRet)
		{
			if ((idx >= 0) && (idx < m_objects.Count))
			{
				pRet = m_objects[idx];
				return GResult.Ok;
			}
			else
			{
				pRet = null;
				return GResult.Fail;
			}
		}


		private GameObjectList GetObjectList()
		{
			return (m_objects);
		}


		public override GRect GetRect()
		{
			return m_bounds;
		}


		public override void SetRect(GRect rect)
		{
			// Only the position of rect is used. Each child keeps its own size and moves to rect's
			// origin plus its stored offset; for example, offset (40,0) with a new rect at
			// (100,100) puts the child at (140,100).
			for (int i = 0; i < m_objects.Count; i++)
			{
				GameObject pObject = m_objects[i];
				GRectMutable r = new GRectMutable(pObject.GetRect());
				GSize offset;
				pObject.GetOffset(out offset);
				r.m_x = rect.m_x + offset.m_cx;
				r.m_y = rect.m_y + offset.m_cy;
				pObject.SetRect(r);

			}
			SetOffsets();
		}


		public override bool HitTest(GPoint pt, out GSize pDist)
		{
			// The first child in list order that reports a hit wins and supplies pDist. When no
			// child is hit, pDist is null.
			for (int i = 0; i < m_objects.Count; i++)
			{
				GameObject pObject = m_objects[i];
				if (pObject.HitTest(pt, out pDist))
					return true;
			}
			pDist = null;
			return false;
		}


		public override void Paint(GDC pDC, GRectF rect, GRectF pSelected, GRectF pAtRect)
		{
			// Children are painted with no selection rectangle, so none of them reports drawn
			// bounds through pSelected.
			pSelected = null;
			for (int i = 0; i < m_objects.Count; i++)
			{
				GameObject pObject = m_objects[i];
				pObject.Paint(pDC, rect, pSelected, pAtRect);
			}
		}


		private GRect m_bounds;
		private GameObjectList m_objects = new GameObjectList();

	}
}
