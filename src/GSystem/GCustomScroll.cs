/*
 * Turns touch drags on a custom control into scrolling of a larger canvas, with a decelerating
 * glide after release. OnTouchEventBegin records the touch point and canvas origin.
 * OnTouchEventMove starts scrolling once the finger passes the tolerance and moves the origin
 * opposite to the drag. OnTouchEventEnd estimates speed with VelocityMeter and starts a timed
 * glide. SetScrollPos clamps each target into the canvas, and the GTimer callback steps
 * m_canvasOrg toward it, while Transform and OffsetTouches shift drawing and touches by
 * m_canvasOrg.
 */
using System;

namespace GSystem
{
    internal class GCustomScroll : IGTimerAdvise
    {
        private bool m_down;
        /// <summary>
        /// Zero while not scrolling; otherwise the number of touches seen since scrolling started,
        /// so a lifted finger can be detected as a drop in this count.
        /// </summary>
        private int m_scrolling;
        private bool m_twoFinger;
        private bool m_lockScroll;
        private static readonly float ScrollStopTime = 1.0f;
        private GPoint m_downOrg;
        private GPoint m_downPt = new GPoint();
        /// <summary>
        /// Distance in touch-point units that either axis must exceed before a drag becomes a
        /// scroll.
        /// </summary>
        private int m_tol;
        private GSize m_viewSize;
        private GSize m_canvasSize;
        private GPoint m_canvasOrg;
        VelocityMeter m_meter = new VelocityMeter();

        private GCustomControl m_pCtl;
        GPoint m_oldOrg;
        /// <summary>
        /// Target of the current scroll; it is only assigned in SetScrollPos, after clamping.
        /// </summary>
        GPoint m_newOrg = new GPoint();

        GTimer m_pTimer;
        float m_scrollTime;
        float m_startTime;
        /// <summary>
        /// Per-axis deceleration for the glide, chosen so the speed reaches zero exactly at
        /// m_scrollTime.
        /// </summary>
        float m_ax;
        float m_ay;

        public GCustomScroll(GCustomControl pCtl)
        {
            m_down = false;
            m_scrolling = 0;
            m_twoFinger = false;
            m_lockScroll = false;
            m_tol = 40;
            m_pCtl = pCtl;
            m_pTimer = new GTimer(this);
            GRect rect = pCtl.GetRect();
            m_viewSize = new GSize(rect.m_width, rect.m_height);
        }

        void ReleaseData()
        {
            m_pCtl = null;
            if (m_pTimer != null)
            {
                m_pTimer.Stop();
                m_pTimer.SetAdvise(null);
                m_pTimer.Dispose();
                m_pTimer = null;
            }
        }

        ~GCustomScroll()
        {
            ReleaseData();
        }

        void Invalidate()
        {
            if (m_pCtl != null)
            {
                m_pCtl.Invalidate();
            }
        }

        public GResult SetCanvasSize(int width, int height, bool twoFinger)
        {
            m_twoFinger = twoFinger;
            // The origin resets to the top-left only when the size actually changes or on the
            // first call, and any glide in progress stops.
            if (m_canvasSize == null || m_canvasSize.m_cx != width || m_canvasSize.m_cy != height)
            {
                if (m_pTimer != null)
                {
                    m_pTimer.Stop();
                }
                m_canvasOrg = new GPoint();
                m_canvasSize = new GSize(width, height);
                Invalidate();
            }
            return GResult.Ok;
        }

        GResult SetCanvasOrg(int x, int y)
        {
            m_canvasOrg = new GPoint(x, y);
            Invalidate();
            return GResult.Ok;
        }

        public GRectF Transform(GDC pDC, GRectF rect)
        {
            // Records the drawn rect's size as the view size used for clamping, shifts the DC so
            // canvas point m_canvasOrg lands at the rect's origin, and returns the rect in canvas
            // coordinates.
            m_viewSize = new GSize((int)rect.m_width, (int)rect.m_height);
            pDC.TranslateTransform(-m_canvasOrg.m_x, -m_canvasOrg.m_y);
            return new GRectF(rect.m_x + m_canvasOrg.m_x, rect.m_y + m_canvasOrg.m_y, rect.m_width, rect.m_height);
        }

        void OffsetTouchEvent(GTouchEvent pEvent) //Offset FromScroll
        {
            pEvent.m_point = new GPointF(pEvent.m_point.m_x + m_canvasOrg.m_x, pEvent.m_point.m_y + m_canvasOrg.m_y);
        }

        /// <summary>
        /// pRet receives the first touch's point before it is shifted, so drag deltas stay in view
        /// coordinates and are not skewed by the scrolling they cause; it stays null when there are
        /// no touches.
        /// </summary>
        void OffsetTouches(GTouchEvents pEvents, out GPoint pRet)
        {
            int i;
            GTouchEvent pEvent;
            int count = pEvents.GetCount();
            pRet = null;
            for (i = 0; i < count; i++)
            {
                pEvent = pEvents.GetEvent(i);
                if (i == 0)
                {
                    pRet = new GPoint((int)pEvent.m_point.m_x, (int)pEvent.m_point.m_y);
                }
                OffsetTouchEvent(pEvent);
            }
        }

        public GPoint GetScrollPos(bool end = false)
        {
            if (end)
            {
                return new GPoint(m_newOrg);
            }
            return new GPoint(m_canvasOrg);
        }

        public GResult StartScroll()
        {
            // Scrolling is forced only while a finger is down and the canvas has a size; a count
            // of 1 keeps it going on further moves, and no advise is notified.
            if (m_canvasSize.m_cx != 0 || m_canvasSize.m_cy != 0)
            {
                if (m_down)
                {
                    SetScrolling(null, 1);
                    return GResult.Ok;
                }
            }
            return GResult.False;
        }

        void StartScroll(float time)
        {
            if (m_pTimer != null)
            {
                m_scrollTime = time;
                m_startTime = GSystem.GetTime();
                // A constant deceleration that covers distance d in time T satisfies d = a·T²/2;
                // for d = 100 and T = 1 this gives a = 200. The timer then fires repeatedly every
                // 0.05.
                m_ax = (m_newOrg.m_x - m_canvasOrg.m_x) * 2.0f / (time * time);
                m_ay = (m_newOrg.m_y - m_canvasOrg.m_y) * 2.0f / (time * time);
                m_pTimer.Start(0.05, true);
            }
        }

        public void SetScrollPos(int x, int y, float scrollTime = 0)
        {
            m_oldOrg = new GPoint(m_canvasOrg);
            if (m_pTimer != null)
            {
                m_pTimer.Stop();
            }
            // Clamps x into [0, canvas − view], with the zero check second so a canvas narrower
            // than the view pins x at 0. Example: canvas 1000, view 300, x 900 gives 100 < 300, so
            // x becomes 700.
            if (m_canvasSize.m_cx - x < m_viewSize.m_cx)
                x = m_canvasSize.m_cx - m_viewSize.m_cx;
            if (x < 0)
                x = 0;
            if (m_canvasSize.m_cy - y < m_viewSize.m_cy)
                y = m_canvasSize.m_cy - m_viewSize.m_cy;
            if (y < 0)
                y = 0;

            m_newOrg = new GPoint(x, y);
            // A target equal to the current origin does nothing; a positive scrollTime glides
            // there through the timer, and zero jumps and redraws at once.
            if (m_newOrg.m_x != m_canvasOrg.m_x || m_newOrg.m_y != m_canvasOrg.m_y)
            {
                if (scrollTime > 0)
                {
                    StartScroll(scrollTime);
                }
                else
                {
                    m_canvasOrg = m_newOrg;
                    Invalidate();
                }
            }
        }

        void LockScroll(bool lk)
        {
            m_lockScroll = lk;
        }

        public void OnTouchEventBegin(GTouchEvents pEvents)
        {
            if (m_down == false)
            {
                m_down = true;
                m_scrolling = 0;
                m_downOrg = new GPoint(m_canvasOrg);
                if (m_pTimer != null)
                {
                    m_pTimer.Stop();
                }
                m_meter.Reset();
                m_meter.AddSample(m_canvasOrg, GSystem.GetTime());
                // Later moves are measured against this view-coordinate point, not against
                // m_canvasOrg.
                OffsetTouches(pEvents, out m_downPt);
            }
        }

        void SetScrolling(IGCustomControlAdvise pAdvise, int count)
        {
            m_scrolling = count;
            if (pAdvise != null)
            {
                int id = m_pCtl.GetId();
                pAdvise.OnStartScroll(m_pCtl, id);
            }
        }

        void CheckControlKey(IGCustomControlAdvise pAdvise, GTouchEvents pEvents)
        {
        }

        public bool OnTouchEventMove(GTouchEvents pEvents, IGCustomControlAdvise pAdvise = null)
        {
            GPoint pt1;
            int count = pEvents.GetCount();
            OffsetTouches(pEvents, out pt1);
            if (m_scrolling != 0)
            {
                // Fewer touches than before means a finger lifted, which is handled as the end of
                // the scroll and may start a glide.
                if (count < m_scrolling)
                {
                    return OnTouchEventEnd(pEvents, pAdvise);
                }
                m_scrolling = count;
            }
            else
            {
                // Before scrolling starts, the touch passes through when scrolling is locked,
                // either canvas dimension is zero, or two-finger mode sees a single touch.
                if (m_lockScroll || m_canvasSize.m_cx == 0 || m_canvasSize.m_cy == 0 || (count < 2 && m_twoFinger))
                {
                    return true;
                }
                // In one-finger mode a second touch cancels the pending drag.
                if (m_twoFinger == false && count >= 2)
                    m_down = false;
            }
            if (m_down)
            {
                // Example: with m_downOrg (0,200), a move from (100,100) to (100,60) gives dy =
                // −40, not beyond the tolerance of 40; at (100,50) dy = −50 starts scrolling and
                // the origin becomes (0,250) if that fits the canvas.
                int dx = pt1.m_x - m_downPt.m_x;
                int dy = pt1.m_y - m_downPt.m_y;

                if (m_scrolling == 0)
                {
                    if (Math.Abs(dx) > m_tol || Math.Abs(dy) > m_tol)
                    {
                        SetScrolling(pAdvise, count);
                    }
                }
                if (m_scrolling != 0)
                {
                    SetScrollPos(m_downOrg.m_x - dx, m_downOrg.m_y - dy, 0);
                    m_meter.AddSample(m_canvasOrg, GSystem.GetTime());
                }
            }
            // A drag that was cancelled or never started consumed nothing.
            return m_down == false && m_scrolling == 0;
        }

        public bool OnTouchEventEnd(GTouchEvents pEvents, IGCustomControlAdvise pAdvise)
        {
            GSizeF v;

            m_down = false;
            if (m_scrolling != 0)
            {
                m_meter.AddSample(m_canvasOrg, GSystem.GetTime());
                // Velocity is taken over about the last 0.2 time units. The extra distance v·T/2
                // is what a uniform stop from speed v covers in ScrollStopTime, so v = 400 adds
                // 200.
                v = m_meter.GetVelocity(0.2f);
                int xInc = (int)(0.5 * ScrollStopTime * v.m_cx);
                int yInc = (int)(0.5 * ScrollStopTime * v.m_cy);
                SetScrollPos(m_canvasOrg.m_x + xInc, m_canvasOrg.m_y + yInc, ScrollStopTime);
                m_scrolling = 0;
                if (pAdvise != null)
                {
                    int id = m_pCtl.GetId();
                    pAdvise.OnEndScroll(m_pCtl, id, 0, 0);
                }
                return false;
            }
            // Touches that were not used for scrolling are still shifted into canvas coordinates
            // before true is returned.
            OffsetTouches(pEvents, out GPoint pt);
            return true;
        }

        /// <summary>
        /// Position after time t with start speed ax·t1 and deceleration ax is v1·t − ax·t²/2,
        /// which reaches ax·t1²/2 at t = t1. With ax = 200, t1 = 1 and t = 0.5 this gives 100 − 25
        /// = 75.
        /// </summary>
        int ComputeDistance(float ax, float t1, float t)
        {
            float d;
            Single v1 = ax * t1;
            d = v1 * t - ax * t * t / 2;
            return (int)d;
        }

        void IGTimerAdvise.Timeout(GTimer pTimer, int id)
        {
            if (m_pCtl != null)
            {
                // Elapsed time comes from GetTime rather than a tick count, so a late timer call
                // still lands on the right position.
                float dt = GSystem.GetTime() - m_startTime;
                if (dt >= m_scrollTime)
                {
                    m_canvasOrg = m_newOrg;
                    m_scrollTime = 0;
                    pTimer.Stop();
                }
                else
                {
                    int x = ComputeDistance(m_ax, m_scrollTime, dt);
                    int y = ComputeDistance(m_ay, m_scrollTime, dt);
                    int xNew = m_oldOrg.m_x + x;
                    int yNew = m_oldOrg.m_y + y;
                    // Truncation can leave the position off the exact curve; each axis is capped
                    // at m_newOrg in the direction it is moving, so the glide never passes the
                    // target.
                    if (x < 0)
                    {
                        if (xNew < m_newOrg.m_x)
                            xNew = m_newOrg.m_x;
                    }
                    else
                    {
                        if (xNew > m_newOrg.m_x)
                            xNew = m_newOrg.m_x;
                    }
                    if (y < 0)
                    {
                        if (yNew < m_newOrg.m_y)
                            yNew = m_newOrg.m_y;
                    }
                    else
                    {
                        if (yNew > m_newOrg.m_y)
                            yNew = m_newOrg.m_y;
                    }
                    m_canvasOrg = new GPoint(xNew, yNew);
                }
                m_pCtl.Invalidate();
            }
        }
    }
}
