/*
 * Binds every control of an options window to a field: Connect looks up each of the eighteen IDs
 * in Id and casts it to the field's type, which is a button, a label or a slider.
 */
using GSystem;

namespace Game
{
    class OptionsPage : IGControlManager
    {
        public enum Id
        {
            /// <summary>
            /// Each grid size from 5x5 to 25x25 pairs a button ID with a label ID ending in Txt,
            /// which Connect binds as a GLabel.
            /// </summary>
            Back = 900,
            Use15x15 = 912,
            Tutorial = 902,
            Sound = 903,
            Use15x15Txt = 932,
            IgnoreErrors = 905,
            Use10x10 = 911,
            Use10x10Txt = 931,
            Use5x5 = 910,
            Use5x5Txt = 230,
            Use20x20 = 913,
            Use20x20Txt = 933,
            Use25x25 = 950,
            Use25x25Txt = 951,
            /// <summary>
            /// Register has the same value, 107, as MainPage.Id.Register.
            /// </summary>
            Register = 107,
            Language = 906,
            Phone = 921,
            LargeFont = 940
        };

        public GButton m_Back;
        public GButton m_Use15x15;
        public GButton m_Tutorial;
        /// <summary>
        /// Sound is the one slider; its lookup comes last in Connect and casts to GSlider.
        /// </summary>
        public GSlider m_Sound;
        public GLabel m_Use15x15Txt;
        public GButton m_IgnoreErrors;
        public GButton m_Use10x10;
        public GLabel m_Use10x10Txt;
        public GButton m_Use5x5;
        public GLabel m_Use5x5Txt;
        public GButton m_Use20x20;
        public GLabel m_Use20x20Txt;

        public GButton m_Use25x25;
        public GLabel m_Use25x25Txt;

        public GButton m_LargeFont;
        public GButton m_Register;
        public GButton m_Language;
        public GButton m_Phone;

        /// <summary>
        /// A control that is missing from the window, or is not of the cast type, leaves its field
        /// null, so code using these fields must allow for null.
        /// </summary>
        public void Connect(GWindow pWindow)
        {
            m_Back = pWindow.FindControl((int)Id.Back) as GButton;
            m_Use15x15 = pWindow.FindControl((int)Id.Use15x15) as GButton;
            m_Tutorial = pWindow.FindControl((int)Id.Tutorial) as GButton;
            m_Use15x15Txt = pWindow.FindControl((int)Id.Use15x15Txt) as GLabel;
            m_IgnoreErrors = pWindow.FindControl((int)Id.IgnoreErrors) as GButton;
            m_Use10x10 = pWindow.FindControl((int)Id.Use10x10) as GButton;
            m_Use10x10Txt = pWindow.FindControl((int)Id.Use10x10Txt) as GLabel;
            m_Use5x5 = pWindow.FindControl((int)Id.Use5x5) as GButton;
            m_Use5x5Txt = pWindow.FindControl((int)Id.Use5x5Txt) as GLabel;
            m_Use20x20 = pWindow.FindControl((int)Id.Use20x20) as GButton;
            m_Use20x20Txt = pWindow.FindControl((int)Id.Use20x20Txt) as GLabel;
            m_Use25x25 = pWindow.FindControl((int)Id.Use25x25) as GButton;
            m_Use25x25Txt = pWindow.FindControl((int)Id.Use25x25Txt) as GLabel;
            m_LargeFont = pWindow.FindControl((int)Id.LargeFont) as GButton;
            m_Register = pWindow.FindControl((int)Id.Register) as GButton;
            m_Language = pWindow.FindControl((int)Id.Language) as GButton;
            m_Phone = pWindow.FindControl((int)Id.Phone) as GButton;
            m_Sound = pWindow.FindControl((int)Id.Sound) as GSlider;
        }
    }
}
