/*
 * Base object for game elements, holding an id, flag bits, enable state, offset, angle, clip and
 * movement constraint. Its virtual rectangle, paint and hit-test hooks are filled in by
 * subclasses, and ordering between objects is delegated to an optional advise object.
 * GameObjectList is a list with lookup by id, and GameObjectEvent pairs an object with an event
 * type.
 */
using System;
using System.Collections.Generic;

namespace GSystem
{
    class GameObjectEvent
    {
        public GameObjectEvent(GameObject pObject, GameObjectEventType type)
        {
            m_pObject = pObject;
            m_type = type;
        }
        public GameObject m_pObject;
        public GameObjectEventType m_type;
    }
    class GameObjectList : List<GameObject>
    {
        public GameObjectList()
        {
        }
        /// <summary>
        /// Linear scan that returns the index of the first object with that id, or -1.
        /// </summary>
        private int FindObjectById(int id)
        {
            int i;
            for (i = 0; i < Count; ++i)
            {
                if (this[i].m_id == id)
                {
                    return i;
                }
            }
            return -1;
        }
    }

    public class GameObject
    {
        public GameObject(int id, GameObjectType type)
        {
            m_id = id;
            m_type = type;
            m_enabled = true;
            m_timer = 0.0f;
            m_objFlags = 0;

            m_pAdvise = null;
            m_angle = 0;

            //  TouchId to avoid multiple object tracking
            m_touchId = 0;
        }

        /// <summary>
        /// The base has no geometry, so HitTest needs a subclass that returns a real rectangle.
        /// </summary>
        public virtual GRect GetRect() { return null; }
        public virtual void SetRect(GRect rect) { }
        /// <summary>
        /// Turns corner bounds into an origin plus a size, e.g. (10, 20, 110, 220) becomes x 10, y
        /// 20, width 100, height 200.
        /// </summary>
        void SetMoveConstraint(int lx, int ly, int ux, int uy)
        {
            m_moveConstraint = new GRect(lx, ly, ux - lx, uy - ly);
        }

        public virtual void Paint(GDC pDC, GRectF rect,
            GRectF pSelected, GRectF pAtRect = null)
        {
        }
        /// <summary>
        /// pDist is the absolute distance from the rectangle centre: a rect at (10,20) of size
        /// 40x60 has centre (30,50), so point (25,70) gives (5,20). A miss returns false with pDist
        /// null.
        /// </summary>
        public virtual bool HitTest(GPoint pt, out GSize pDist)
        {
            GRect rect = GetRect();
            if (rect.PointIn(pt))
            {
                int cx = rect.m_x + rect.m_width / 2;
                int cy = rect.m_y + rect.m_height / 2;
                int x = pt.m_x - cx;
                int y = pt.m_y - cy;
                if (x < 0) { x = -x; }
                if (y < 0) { y = -y; }
                pDist = new GSize(x, y);
                return true;
            }
            pDist = null;
            return false;

        }
        public virtual void SetOffset(GSize offset)
        {
            m_offset = offset;

        }
        public virtual void GetOffset(out GSize pRet)
        {
            pRet = m_offset;
        }
        void SetBounds(GRect bounds)
        {
            m_bounds = bounds;
        }

        /// <summary>
        /// Only bits set in mask change, e.g. old 1100 with flags 0101 and mask 0011 gives 1101;
        /// the default mask replaces every bit.
        /// </summary>
        public void SetFlags(uint flags,
            uint mask = UInt32.MaxValue)
        {
            m_objFlags = (m_objFlags & ~mask) | (flags & mask);
        }
        public bool IsMoveable()
        {
            return (m_objFlags & (uint)GameObjectFlag.Moveable) != 0;
        }
        public void SetTimer(float time)
        {

        }
        /// <summary>
        /// 0 means equal order, and 0 is also returned when no advise object is set.
        /// </summary>
        int Compare(GameObject pObject)
        {
            if (m_pAdvise != null)
            {
                return m_pAdvise.Compare(this, pObject);
            }
            return 0;
        }
        GameSprite GetGameSprite() { return null; }
        public virtual void SetAdvise(IGameObjectAdvise pAdvise)
        {
            m_pAdvise = pAdvise;
        }
        public virtual void Enable(bool enable)
        {
            m_enabled = enable;
        }

        public int m_id;
        public uint m_objFlags;
        GameObjectType m_type;
        public bool m_enabled;
        public IGameObjectAdvise m_pAdvise;
        float m_timer;
        GRect m_bounds;
        GSize m_offset;
        public float m_angle;
        public GRect m_clip;
        public GRect m_moveConstraint = new GRect();
        private int m_touchId;
    }
}
