/*
 * Connect binds a web view and two buttons from a window to fields through the IDs in Id; a
 * control that is missing or of another type leaves its field null.
 */
using GSystem;

namespace Game
{
    class HelpPage : IGControlManager
    {
        // IDs for controls.
        public enum Id
        {
            WebView = 1001,
            Close = 1003,
            Back = 1002
        };

        // Objects representing controls.
        public GWebView m_WebView;
        public GButton m_Close;
        public GButton m_Back;

        public void Connect(GWindow pWindow)
        {
            m_WebView = pWindow.FindControl((int)Id.WebView) as GWebView;
            m_Close = pWindow.FindControl((int)Id.Close) as GButton;
            m_Back = pWindow.FindControl((int)Id.Back) as GButton;
        }
    }
}
