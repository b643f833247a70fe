/*
 * Tracks pointer contacts: each GTouchEvent holds an id, a position, an action and a right-button
 * flag. GTouchEvents.AddEvent keeps one entry per id by merging repeat reports into it,
 * Remove(long) drops a contact by id, and Clone returns copies that later updates to the live list
 * leave alone.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace GSystem
{
	public class GTouchEvent
	{
        public GPointF  m_point;
		public long		m_id;
        public GTouchAction m_action;
        public bool     m_rightButton;

		public GTouchEvent(long id, GPointF point, GTouchAction action)
		{
			m_id = id;
			m_point = point;
			m_action = action;
		}

		/// <summary>
		/// Copy constructor used by GTouchEvents.Clone; the point is rebuilt through a new GPointF
		/// instead of sharing the source's reference.
		/// </summary>
		public GTouchEvent(GTouchEvent pEvent)
		{
			m_id = pEvent.m_id;
			m_action = pEvent.m_action;
			m_point = new GPointF(pEvent.m_point);
			m_rightButton = pEvent.m_rightButton;
		}

		int         GetTapCount()
		{
			return 1;
		}

        public GPointF GetTapPos()
        {
            return new GPointF(m_point);
        }
        public void SetTapPos(GPointF pos)
		{
			m_point = pos;
		}

        public long GetId()
        {
            return m_id;
        }

        public int GetButton()
        {
            return 0;
        }

        private GInputDevice GetInputDevice()
        {
            return GInputDevice.Mouse;
        }

        public GTouchAction GetAction()
        {
            return m_action;
        }

		public void SetAction(GTouchAction action)
		{
			m_action = action;
		}
	}

    public class GTouchEvents : List<GTouchEvent>
    {
		public int GetCount()
		{
			return base.Count;
		}

		public void AddEvent(GTouchEvent pEvent)
        {
            // Merge by id: a repeat report for a known contact updates only its point and
            // right-button flag and keeps the stored action.
            foreach(GTouchEvent eventInList in this)
            {
                if(pEvent.m_id == eventInList.m_id)
                {
                    eventInList.m_point = pEvent.m_point;
                    eventInList.m_rightButton = pEvent.m_rightButton;
                    return;
                }
            }
            base.Add(pEvent);
        }

        public void Remove(long id)
        { 
            foreach(GTouchEvent eventInList in this)
            {
                if(eventInList.m_id == id)
                {
                    Remove(eventInList);
                    // Stop right after removing, since continuing a foreach over a List after
                    // changing it throws; only the first entry with this id goes.
                    break;
                }
            }
        }

        public GTouchEvents Clone()
        {
            GTouchEvents ret = new GTouchEvents();
            foreach(GTouchEvent eventInList in this)
            {
            	ret.Add(new GTouchEvent(eventInList));
            }
            return ret;
        }

        public GTouchEvent GetEvent(int idx)
        {
            if(idx >= 0 && idx < Count)
                return this[idx];
            // Out-of-range indexes, negatives included, yield null instead of throwing.
            return null;
        }

        private int GetTouchCount()
        {
            return 0;
        }

        private int GetKeys()
        {
            return 0;
        }

    };
}
