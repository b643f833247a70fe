/*
 * Wraps a Xamarin.Forms View with an integer id. Enabling, showing and focusing go straight to the
 * view, GetRect reports its layout bounds, and OnLayoutChanged and Dispose are empty hooks for
 * subclasses.
 */
using System;
using Xamarin.Forms;

namespace GSystem
{
	public class GControl : IDisposable
	{
		protected int m_id;
		View m_view;
        public GControl(int id, View view)
        {
            m_id = id;
            m_view = view;
        }

        public int GetId() { return m_id; }
        public void SetId(int id) { m_id = id; }

        public virtual void Enable(bool enable)
        {
            m_view.IsEnabled = enable;
        }

        public void SetFocus()
        {
            m_view.Focus();
        }

        public virtual void OnLayoutChanged(int width, int height)
        {
        }

        public virtual GRect GetRect()
        {
            // The view's layout values are doubles and are truncated toward zero, so a width of
            // 10.7 becomes 10.
            return new GRect((int)m_view.X, (int)m_view.Y, (int)m_view.Width, (int)m_view.Height);
        }

        public virtual void Show(bool show)
        {
            m_view.IsVisible = show;
        }

        public virtual void Dispose()
        {
        }
    }
}
