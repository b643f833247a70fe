/*
 * Finds a create button and a name edit box in the given window by their IDs and stores them;
 * until Connect runs, both fields are null.
 */
using GSystem;

namespace Game
{
    class CreateFirstPlayPage : IGControlManager
    {
        public enum Id
        {
            UserNameEdit = 269,
            CreateUser = 268
        }
        public GButton m_CreateUser; //	CreateUser = 268
        public GEdit m_UserNameEdit; // 	UserNameEdit = 269,

        public void Connect(GWindow pWindow)
        {
            m_CreateUser = pWindow.FindControl((int)Id.CreateUser) as GButton;
            m_UserNameEdit = pWindow.FindControl((int)Id.UserNameEdit) as GEdit;
        }
    }
}
