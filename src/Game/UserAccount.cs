/*
 * Holds one record per player and a list of them, with lookups by name, by signature and by index.
 * UserAccountList builds new entries with fixed defaults through the positional constructor. Each
 * lookup returns the first match, and a miss gives -1 or null rather than throwing.
 */
using System.Collections.Generic;

namespace Game
{
    /// <summary>
    /// One player profile as accounts.xml keeps it.
    /// </summary>
    public class UserAccount
    {
        public string m_pName;
        public string m_pSignature;
        public string m_pVersion;
        public int m_puzzleSize;
        public bool m_tutorialRun;
        public int m_volume;
        public bool m_sizeChosen;
        public bool m_sizeSwitchMessage;
        public bool m_nextMessage;
        public bool m_ignoreErrors;
        public bool m_message;
        public bool m_oversizeMessage;
        public bool m_largeFont;
        public bool m_useMouseMessage;
        public bool m_displayImage;
        public bool m_phone;
        public bool m_mouseMessage;
        public bool m_size25Message;

        /// <summary>
        /// Arguments are positional and fill the fields in declaration order, except that
        /// sizeSwitch goes to m_sizeSwitchMessage. Two swapped bool arguments still compile, so the
        /// order must be kept by hand.
        /// </summary>
        public UserAccount(string pName, string pSignature, string pVersion, int puzzleSize, bool tutorialRun, int volume,
            bool sizeChosen, bool sizeSwitch, bool nextMessage, bool ignoreErrors, bool message, bool oversizeMessage,
            bool largeFont, bool useMouseMessage, bool displayImage, bool phone, bool mouseMessage, bool size25Message)
        {
            m_pName = pName;
            m_pSignature = pSignature;
            m_pVersion = pVersion;
            m_puzzleSize = puzzleSize;
            m_tutorialRun = tutorialRun;
            m_volume = volume;
            m_sizeChosen = sizeChosen;
            m_sizeSwitchMessage = sizeSwitch;
            m_nextMessage = nextMessage;
            m_ignoreErrors = ignoreErrors;
            m_message = message;
            m_oversizeMessage = oversizeMessage;
            m_largeFont = largeFont;
            m_useMouseMessage = useMouseMessage;
            m_displayImage = displayImage;
            m_phone = phone;
            m_mouseMessage = mouseMessage;
            m_size25Message = size25Message;
        }
    }

    /// <summary>
    /// The players. Names match as GSystem.CompareStrings compares them, ignoring case.
    /// </summary>
    public class UserAccountList : List<UserAccount>
    {
        /// <summary>
        /// A new player starts with the same values that Load gives a player whose tags are missing.
        /// </summary>
        public void AddUser(string pName, string pSignature)
        {
            // The arguments follow the constructor's order: no version yet, puzzle size 10,
            // tutorial not run and the default volume. displayImage is true and m_phone is true
            // exactly when the device is not a tablet; every other flag is false. Nothing here
            // checks for an existing player of the same name.
            Add(new UserAccount(pName, pSignature, null, 10, false, UserAccounts.DefaultVolume, false, false, false, false,
                false, false, false, false, true, !GSystem.GApplication.IsTablet(), false, false));
        }

        public int FindUserIndex(string pName)
        {
            // Gives the index of the first player whose name compares equal, or -1 when none does,
            // so of two players with one name only the earlier is ever found.
            return FindIndex(u => GSystem.GSystem.CompareStrings(u.m_pName, pName) == 0);
        }

        public UserAccount FindUser(string pName)
        {
            int i = FindUserIndex(pName);
            return i >= 0 ? this[i] : null;
        }

        public UserAccount FindSignature(string pSignature)
        {
            // Gives the first player whose signature compares equal, or null when none does.
            return Find(u => GSystem.GSystem.CompareStrings(u.m_pSignature, pSignature) == 0);
        }

        public string GetUserName(int i)
        {
            // An index outside 0..Count-1 gives null instead of throwing.
            return i >= 0 && i < Count ? this[i].m_pName : null;
        }
    }
}
