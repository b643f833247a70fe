/*
 * Keeps typed references to controls of a window, found by their IDs in Connect.
 */
using System;
using GSystem;

namespace Game
{
    class MainPage : IGControlManager
    {
        // IDs for controls.
        public enum Id
        {
            /// <summary>
            /// Only Play, Version, CurrentUser and MyGames get fields here; the other five IDs are
            /// declared, but Connect does not look them up.
            /// </summary>
            Register = 107,
            Options = 108,
            Help = 104,
            Play = 101,
            Version = 112,
            ChoosePlayer = 120,
            CurrentUser = 122,
            MyGames = 123,
            Exit = 125
        };

        // Objects representing controls.
        public GButton m_Play;
        public GLabel m_Version;
        public GLabel m_CurrentUser;
        public GButton m_MyGames;

        public void Connect(GWindow pWindow)
        {
            m_Play = pWindow.FindControl((int)Id.Play) as GButton;
            m_Version = pWindow.FindControl((int)Id.Version) as GLabel;
            m_CurrentUser = pWindow.FindControl((int)Id.CurrentUser) as GLabel;
            m_MyGames = pWindow.FindControl((int)Id.MyGames) as GButton;
        }
    }
}
