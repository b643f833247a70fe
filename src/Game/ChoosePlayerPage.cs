/*
 * Looks up a table, a name edit box and two buttons by the numeric IDs in Id and keeps them as
 * typed fields; Connect must run before any field is read.
 */
using GSystem;

namespace Game
{
    class ChoosePlayerPage : IGControlManager
    {
        public enum Id
        {
            PlayerList = 264,
            UserNameEdit = 265,
            DeleteUser = 280,
            CreateUser = 266
        };
        public GTable m_PlayerList; // 	PlayerList = 264,
        public GEdit m_UserNameEdit; // 	UserNameEdit = 265,
        public GButton m_DeleteUser;
        public GButton m_CreateUser; // 	CreateUser = 266,

        public void Connect(GWindow pWindow)
        {
            // An as cast leaves a field null when its control is missing or of another type.
            m_PlayerList = pWindow.FindControl((int)Id.PlayerList) as GTable;
            m_DeleteUser = pWindow.FindControl((int)Id.DeleteUser) as GButton;
            m_CreateUser = pWindow.FindControl((int)Id.CreateUser) as GButton;
            m_UserNameEdit = pWindow.FindControl((int)Id.UserNameEdit) as GEdit;
        }
    }
}
