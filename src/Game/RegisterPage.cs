/*
 * Binds only the e-mail edit box of a window; the Back and Register IDs are declared but not
 * looked up.
 */
using GSystem;

namespace Game
{
    class RegisterPage : IGControlManager
    {
        public enum Id
        {
            Back = 800,
            Email = 802,
            Register = 801
        }

        public GEdit m_Email; // 	Email = 802,

        public void Connect(GWindow pWindow)
        {
            m_Email = pWindow.FindControl((int)Id.Email) as GEdit;
        }
    }
}
