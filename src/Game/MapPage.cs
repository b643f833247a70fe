/*
 * Connect finds the map custom control and three buttons of a window by the IDs in Id and stores
 * them in fields.
 */
using GSystem;

namespace Game
{
    class MapPage : IGControlManager
    {
        public enum Id
        {
            Map = 1250,
            Settings = 1253,
            Exit = 1252,
            Start = 1251
        }

        public GCustomControl m_Map; // 	Map = 1250,
        public GButton m_Settings;
        public GButton m_Exit;
        public GButton m_Start; // 	Start = 1251

        public void Connect(GWindow pWindow)
        {
            // The map is cast to GCustomControl, so any other control type under that ID yields
            // null.
            m_Map = pWindow.FindControl((int)Id.Map) as GCustomControl;
            m_Settings = pWindow.FindControl((int)Id.Settings) as GButton;
            m_Exit = pWindow.FindControl((int)Id.Exit) as GButton;
            m_Start = pWindow.FindControl((int)Id.Start) as GButton;
        }
    }
}
