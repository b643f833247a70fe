/*
 * Hosts a SkiaSharp canvas in a Xamarin.Forms grid and turns raw touch-tracking events into begin,
 * move and end callbacks, plus double-tap and long-press gestures, on an advise object. A loop
 * started by the constructor repaints the canvas every m_delay ms while a repaint is pending or
 * animations are active. Painting passes a GDC and a view rectangle, optionally transformed by the
 * scroller, to the advise's Paint. SetCanvasSize creates the scroller; until then the scroll calls
 * do nothing. Dispose unhooks the handlers and ends the loop.
 */
using System;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using TouchTracking;
using Xamarin.Forms;

namespace GSystem
{
    public class GCustomControl : GControl, IGTimerAdvise
    {
        /// <summary>
        /// Milliseconds between passes of the animation loop.
        /// </summary>
        int m_delay = 50;
        SKCanvasView m_canvas;
        Grid m_grid;
        GRect m_rect;
        bool m_animate;
        bool m_paint;
        /// <summary>
        /// Number of AnimateStart calls not yet matched by AnimateEnd; while it is above zero,
        /// every loop pass repaints.
        /// </summary>
        Int32 m_active;
        GCustomScroll m_pScroll;
        TouchEffect m_touchEffect = new TouchEffect();
        GTouchEvents m_touchEvents = new GTouchEvents();
        IGCustomControlAdvise m_pAdvise;

        /// <summary>
        /// Unix time in ms of the last single-finger press; zero means the next press cannot
        /// complete a double tap, because its difference from zero far exceeds k_doubleTapTime.
        /// </summary>
        long m_lastTouchTime = 0;
        const int k_doubleTapTime = 500; // milliseconds
        /// <summary>
        /// Created with no advise; OnTouchEventBegin sets this control as the advise before each
        /// start.
        /// </summary>
        GTimer m_longPressTimer = new GTimer(null, -1);
        const float k_longPressTime = 1.0f; // seconds
        GPointF m_longPressPos;
        GPointF m_lastTouchPos;
        const float k_longPressTol = 10; // screen points
        const float k_doubleTapTol = 25; // screen points

        /// <summary>
        /// Polls instead of repainting directly, so many Invalidate calls between passes produce at
        /// most one surface invalidation. The loop stops at the first check after Dispose clears
        /// m_animate.
        /// </summary>
        async Task AnimationLoop()
        {
            m_animate = true;
            while (m_animate)
            {
                if (m_paint || m_active > 0)
                {
                    // The flag is cleared before invalidating, so an Invalidate made during the
                    // paint still schedules the next frame.
                    m_paint = false;
                    m_canvas.InvalidateSurface();
                }
                await Task.Delay(m_delay);
            }
        }

        private void EnableScrolling()
        {
            if (m_pScroll == null)
            {
                m_pScroll = new GCustomScroll(this);
            }
        }
        #region Interface
        public GCustomControl(int id, Grid grid, SKCanvasView canvas, GRect orgRect, IGControlAdvise pAdvise) : base(id, canvas)
        {
            m_grid = grid;
            m_canvas = canvas;
            m_rect = orgRect;
            m_pAdvise = pAdvise as IGCustomControlAdvise;

            // make it visible
            m_canvas.PaintSurface += OnPainting;
            m_touchEffect.Capture = true;
            m_touchEffect.TouchAction += OnTouchEffectAction;
            m_grid.Effects.Add(m_touchEffect);
           

            // Not awaited, so the loop keeps running alongside the control until Dispose.
            AnimationLoop();
        }

        ~GCustomControl()
        {
        }
        public override void Dispose()
        {
            base.Dispose();
            if (m_canvas != null)
            {
                m_canvas.PaintSurface -= OnPainting;
                m_canvas = null;
            }

            m_grid.Effects.Remove(m_touchEffect);
            m_touchEffect.TouchAction -= OnTouchEffectAction;
            m_animate = false;
            m_pAdvise = null;
        }

        public GPoint GetScrollPos(bool end=false)
        {
            if (m_pScroll != null)
            {
                return m_pScroll.GetScrollPos(end);
            }

            // Without a scroller, the scroll position is a default GPoint.
            return new GPoint();
        }

        public void SetAdvise(IGCustomControlAdvise pAdvise)
        {
            m_pAdvise = pAdvise;
        }

        /// <summary>
        /// The first call creates the scroller, which enables scrolling; later calls reuse it.
        /// </summary>
        public void SetCanvasSize(int width, int height, bool twoFinger = false)
        {
            EnableScrolling();
            m_pScroll.SetCanvasSize(width, height, twoFinger);
        }

        public void SetScrollPos(int x, int y, float time = 0)
        {
            if (m_pScroll != null)
            {
                m_pScroll.SetScrollPos(x, y, time);
                Invalidate();
            }
        }

        public void StartScroll()
        {
            if (m_pScroll != null)
            {
                m_pScroll.StartScroll();
            }
        }
        #endregion Interface

        /// <summary>
        /// Reports the position recorded when the finger went down, not where it is now.
        /// </summary>
        public void Timeout(GTimer pTimer, int id)
        {
            if (m_pAdvise != null)
            {
                m_pAdvise.OnLongPress(this, m_id, m_longPressPos);
            }
        }

        /// <summary>
        /// The tolerance scales with device width over 1024, so a tolerance of 25 becomes 50 on a
        /// device 2048 wide. Each axis is tested on its own, which makes the allowed area a square.
        /// </summary>
        bool PosHasMoved(GPointF lastPos, GPointF pos, float tol)
        {
            float x = pos.m_x - lastPos.m_x;
            float y = pos.m_y - lastPos.m_y;
            tol = tol * GApp.App.m_deviceWidth/1024.0f;
            if(Math.Abs(x)>tol || Math.Abs(y)>tol)
            {
                return true;
            }

            return false;
        }
        void OnTouchEventBegin(GTouchEvents pEvents)
        {
            long t = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            long diff = t - m_lastTouchTime;
            m_lastTouchTime = t;
            GPointF pos = pEvents.GetEvent(0).m_point;
            if (m_pScroll != null)
            {
                m_pScroll.OnTouchEventBegin(pEvents);
            }

            if (pEvents.GetCount() == 1)
            {
                m_longPressPos = pEvents.GetEvent(0).m_point;

                // For example, a second press 300 ms after the first and within tolerance of it
                // reports a tap count of 2. Resetting the time to zero stops a third quick press
                // from counting as a second double tap.
                if (diff < k_doubleTapTime && !PosHasMoved(m_lastTouchPos, pos, k_doubleTapTol))
                {
                    m_pAdvise.OnMultiTap(this, m_id, m_longPressPos, 2);
                    m_lastTouchTime = 0;
                    m_longPressTimer.Stop();
                }
                else
                {
                    m_longPressTimer.SetAdvise(this);
                    m_longPressTimer.Start(k_longPressTime, false);
                }
            }
            else
            {
                // A second finger cancels both the pending double tap and the long press.
                m_lastTouchTime = 0;
                m_longPressTimer.Stop();
            }

            m_lastTouchPos = pos;

            // Reached only through OnTouchEffectAction, which has already checked that m_pAdvise
            // is not null.
            m_pAdvise.OnTouchEventBegin(this, m_id, pEvents);
        }

        void OnTouchEventMove(GTouchEvents pEvents)
        {
            bool ret = true;
            // Distance is measured from the press position, and only while the time is non-zero,
            // meaning a single-finger press is active.
            if (pEvents.GetCount() == 1 && m_lastTouchTime != 0)
            {
                GPointF pos = pEvents.GetEvent(0).m_point;
                if (PosHasMoved(m_lastTouchPos, pos, k_longPressTol))
                {
                    m_longPressTimer.Stop();
                }
            }

            if (m_pScroll != null)
            {
                // The scroller's return value decides whether the advise also receives the move.
                ret = m_pScroll.OnTouchEventMove(pEvents, m_pAdvise);
            }

            if (ret)
            {
                m_pAdvise.OnTouchEventMove(this, m_id, pEvents);
            }
        }

        void OnTouchEventEnd(GTouchEvents pEvents)
        {
            // Any release or cancel ends the long-press wait.
            m_longPressTimer.Stop();
            if (m_pScroll != null)
            {
                m_pScroll.OnTouchEventEnd(pEvents, m_pAdvise);
            }

            m_pAdvise.OnTouchEventEnd(this, m_id, pEvents);
              
        }

        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            Point posP = args.Location;
            // Converts view units to canvas pixels. For example, with a canvas 2000 px wide in a
            // view 1000 units wide, a touch at X 100 becomes 200.
            GPointF pos = new GPointF((float)((m_canvas.CanvasSize.Width * posP.X) / m_canvas.Width),
                                      (float)((m_canvas.CanvasSize.Height * posP.Y) / m_canvas.Height));
            if (m_pAdvise != null)
            {
                // The action is always Down; args.Type alone decides which path runs.
                GTouchEvent newEvent = new GTouchEvent(args.Id, pos, GTouchAction.Down);
                switch (args.Type)
                {
                    case TouchTracking.TouchActionType.Pressed:
                        m_touchEvents.AddEvent(newEvent);
                        // Handlers receive a clone, so later changes to m_touchEvents do not alter
                        // what they hold.
                        OnTouchEventBegin(m_touchEvents.Clone());
                        break;
                    case TouchTracking.TouchActionType.Moved:
                        m_touchEvents.AddEvent(newEvent);
                        OnTouchEventMove(m_touchEvents.Clone());
                        break;
                    case TouchTracking.TouchActionType.Released:
                    case TouchTracking.TouchActionType.Cancelled:
                        // The clone is taken before the finger is removed, so the end callback
                        // still includes the lifting finger.
                        OnTouchEventEnd(m_touchEvents.Clone());
                        m_touchEvents.Remove(args.Id);
                        break;
                    case TouchTracking.TouchActionType.Exited:
                        // A touch that leaves the view is dropped without an end callback.
                        m_touchEvents.Remove(args.Id);
                        break;
                }
            }
        }

        #region Animation
        public void AnimateStart()
        {
            m_active++;
        }

        /// <summary>
        /// With all set, every pending animation is cleared; otherwise the count drops by one but
        /// never below zero.
        /// </summary>
        public void AnimateEnd(bool all = false)
        {
            if(all)
            {
                m_active = 0;
            }
            else if(m_active>0) 
            {
                m_active--;
            }
        }

        public void Invalidate()
        {
            m_paint = true;
        }

        #endregion Animation

        GRectF ConvertRect(SKRect rect)
        {
            return new GRectF(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        void OnPainting(object sender, SKPaintSurfaceEventArgs e)
        {
            SKImageInfo info = e.Info;
            SKSurface surface = e.Surface;
            SKCanvas canvas = surface.Canvas;
            GDC dc = new GDC(canvas, this);
            // The scale is the ratio of canvas pixels to view units.
            GApplication.m_pApplication.SetScale(m_canvas.CanvasSize.Width / m_canvas.Width);
            GRectF viewRect;             
            canvas.Clear();


            if (m_pAdvise != null)
            {
                // The origin comes from the view bounds and the size from the canvas pixel size.
                viewRect = new GRectF((int)m_canvas.Bounds.X, (int)m_canvas.Bounds.Y, (int)m_canvas.CanvasSize.Width, (int)m_canvas.CanvasSize.Height);
                if (m_pScroll != null)
                {
                    viewRect = m_pScroll.Transform(dc, viewRect);
               }
                m_pAdvise.Paint(this, m_id, dc, viewRect);
            }
        }

        /// <summary>
        /// The left and top come from the view bounds, while the width and height are the canvas
        /// size in pixels.
        /// </summary>
        public override GRect GetRect()
        {
            SKSize size = m_canvas.CanvasSize;
            Rectangle rchart = m_canvas.Bounds;
            return new GRect((int)rchart.Left, (int)rchart.Top, (int)size.Width, (int)size.Height);
        }

    }
}
