/*
 * Binds four grid-size buttons of a window to fields by looking each one up through its ID in Id;
 * the fields stay null until Connect runs.
 */
using GSystem;

namespace Game
{
    class ChooseSizePage : IGControlManager
    {
        public enum Id
        {
            Use10x10 = 1311,
            Use15x15 = 1312,
            Use5x5 = 1310,
            Use20x20 = 1313
        }

        public GButton m_Use10x10; // 	Use10x10 = 1311,
        public GButton m_Use15x15; // 	Use15x15 = 1312,
        public GButton m_Use5x5; // 	Use5x5 = 1310,
        public GButton m_Use20x20; // Use20x20 = 1313,

        public void Connect(GWindow pWindow)
        {
            // The as cast gives null for a control that is missing or is not a GButton.
            m_Use10x10 = pWindow.FindControl((int)Id.Use10x10) as GButton;
            m_Use15x15 = pWindow.FindControl((int)Id.Use15x15) as GButton;
            m_Use5x5 = pWindow.FindControl((int)Id.Use5x5) as GButton;
            m_Use20x20 = pWindow.FindControl((int)Id.Use20x20) as GButton;
        }
    }
}
