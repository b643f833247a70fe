/*
 * Defines trigger kinds for a command: each subclass sets m_triggerType in its constructor,
 * overriding the None set by the base, and answers the four category queries with fixed values.
 * Only ClickTrigger is a mouse trigger and only ButtonClickTrigger is a button trigger; both
 * RevealedTrigger and SolvedTrigger report select-cells, and only SolvedTrigger reports solved.
 * Each subclass has its own IsActivated test, which takes a point, a button id or a revealed
 * count.
 */
using System;
using GSystem;

namespace Game
{
    abstract class Trigger
    {
        private String m_nextId;
        public TriggerType m_triggerType;
        private Object m_pCommand;

        public abstract bool IsMouseTrigger();
        public abstract bool IsSelectCellsTrigger();
        public abstract bool IsButtonTrigger();
        public abstract bool IsSolvedTrigger();
        public Trigger(Object pCommand)
        {
            m_triggerType = TriggerType.None;
            m_pCommand = pCommand;
            m_nextId = null;
        }
        private TriggerType GetTriggerType() { return m_triggerType; }
        private void SetNextId(String pNextId) { m_nextId = pNextId; }
        /// <summary>
        /// Returns an empty string instead of null when no next id is set, so callers can compare
        /// without a null check.
        /// </summary>
        public String GetNextId() {
            if (m_nextId != null)
            {
                return m_nextId;
            }
            return "";
        }
    }

    class ClickTrigger : Trigger
    {
        private GSystem.GRect m_rect;

        public ClickTrigger(Object pCommand)
            : base(pCommand)
        {
            m_triggerType = TriggerType.Click;
            // Starts with a default rectangle until SetRect is called.
            m_rect = new GSystem.GRect();
        }
        public void SetRect(GSystem.GRect rect)
        {
            // Stores a copy, so later changes to the caller's rectangle do not move the trigger
            // area.
            m_rect = new GSystem.GRect(rect);
        }

        private void GetRect(out GSystem.GRect rect)
        {
            rect = new GSystem.GRect(m_rect);
        }

        public override bool IsMouseTrigger()
        {
            return true;
        }

        public override bool IsSelectCellsTrigger()
        {
            return false;
        }

        public override bool IsButtonTrigger()
        {
            return false;
        }

        public override bool IsSolvedTrigger()
        {
            return false;
        }

        private bool IsActivated(GPointF pos)
        {
            // The casts truncate toward zero, so a position of (3.7, 2.2) is tested as (3, 2).
            GPoint point = new GPoint((int)pos.m_x, (int)pos.m_y);
            return m_rect.PointIn(point);
        }
    }

    class ButtonClickTrigger : Trigger
    {
        private int m_btnId;

        public ButtonClickTrigger(Object pCommand)
            : base(pCommand)
        {
            m_triggerType = TriggerType.ButtonClick;
        }

        public override bool IsMouseTrigger()
        {
            return false;
        }

        public override bool IsSelectCellsTrigger()
        {
            return false;
        }

        public override bool IsButtonTrigger()
        {
            return true;
        }

        public override bool IsSolvedTrigger()
        {
            return false;
        }

        public void SetButtonId(int btnId) { m_btnId = btnId; }
        /// <summary>
        /// m_btnId is 0 until SetButtonId is called, so a button id of 0 matches by default.
        /// </summary>
        public bool IsActivated(int btnId)
        {
            return m_btnId == btnId;
        }
    }
    class RevealedTrigger : Trigger
    {
        public RevealedTrigger(Object pCommand)
            : base(pCommand)
        {
            m_triggerType = TriggerType.Revealed;
        }

        public override bool IsMouseTrigger()
        {
            return false;
        }

        public override bool IsSelectCellsTrigger()
        {
            return true;
        }

        public override bool IsButtonTrigger()
        {
            return false;
        }

        public override bool IsSolvedTrigger()
        {
            return false;
        }
        /// <summary>
        /// True only when exactly one cell was revealed; 0 or 2 do not activate it.
        /// </summary>
        public bool IsActivated(int revealed)
        {
            return revealed == 1;
        }
    };

    /// <summary>
    /// Reports both select-cells and solved, unlike RevealedTrigger, which reports select-cells
    /// only.
    /// </summary>
    class SolvedTrigger : Trigger
    {
        public SolvedTrigger(Object pCommand)
            : base(pCommand)
        {
            m_triggerType = TriggerType.Solved;
        }

        public override bool IsMouseTrigger()
        {
            return false;
        }

        public override bool IsSelectCellsTrigger()
        {
            return true;
        }

        public override bool IsButtonTrigger()
        {
            return false;
        }

        public override bool IsSolvedTrigger()
        {
            return true;
        }
        private bool IsActivated(int revealed)
        {
            return revealed == 1;
        }
    };
}
