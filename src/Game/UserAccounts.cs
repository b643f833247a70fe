/*
 * Keeps the user accounts and their settings, stored as XML at %data%/accounts.xml, together with
 * account-wide email, unlocked, full-version and language values. Load reads the file into
 * m_users, and Save rebuilds the whole document from memory; Save does nothing until Load has run,
 * even when the file was absent. A current user name selects the account that the GetCurrent and
 * SetCurrent pairs read and write. When that name finds no account, getters return defaults and
 * setters change nothing. A separate file per account signature holds the last card set and puzzle
 * position.
 */
using System.Collections.Generic;
using System.Resources;
namespace Game
{
    public class UserAccounts
    {
        /// <summary>
        /// Both Load and Save use this virtual path, which GSystem resolves into the app_data
        /// folder.
        /// </summary>
        private static readonly string USER_ACCOUNTS_FILE_PATH = "%data%/accounts.xml";
        private static readonly string USER_ACCOUNTS_PATH = "%data%/";
        /// <summary>
        /// Used when no current account exists and passed as the default when reading each Volume
        /// tag.
        /// </summary>
        public static readonly int DefaultVolume = 75;

        /// <summary>
        /// Starts with an empty current name and fullVersion true; nothing is read from disk until
        /// Load.
        /// </summary>
        public UserAccounts()
        {
            m_pCurrentUserName = "";
            m_pEmail = null;
            m_loaded = false;
            m_unlocked = false;
            m_fullVersion = true;

        }
        public int GetCount()
        {
            return m_users.Count;
        }
        private void SetCurrentUserName(string pName)
        {
            m_pCurrentUserName = pName;
        }

        /// <summary>
        /// A file that cannot be loaded leaves the list as it is but still marks the object loaded,
        /// so a later Save creates the file.
        /// </summary>
        public void Load()
        {
            GSystem.GXml xml = new GSystem.GXml();
            if (xml.LoadFromFile(USER_ACCOUNTS_FILE_PATH, false,null) == GSystem.GResult.Ok)
            {
                bool changed = false;

                GSystem.GXmlNode pRoot = null;
                GSystem.GXmlNode pUsersNode = null;

                //  Find the top Node 
                xml.GetRoot(out pRoot);

                m_unlocked = false;
                m_fullVersion = true;
                pRoot.GetTagString("Email", out m_pEmail);
                pRoot.GetTagBool("Unlocked", out m_unlocked);
                pRoot.GetTagBool("FullVersion", out m_fullVersion);
                pRoot.GetTagInt("Language", out m_language, 0);

                //  Get to the nodes node      
                pRoot.Find("Users", out pUsersNode);
                // Without a Users node the file still counts as loaded, with no accounts added.
                if (pUsersNode != null)
                {
                    pUsersNode.GetChildCount(out int nCount);
                    for (int i = 0; i < nCount; ++i)
                    {
                        GSystem.GXmlNode pChild = null;

                        // Each readable child becomes one account appended to m_users, in file
                        // order.
                        pUsersNode.GetChild(i, out pChild);
                        if (pChild != null)
                        {
                            UserAccount pUser;

                            int volume = DefaultVolume;
                            bool message = false;
                            bool oversizeMessage = false;
                            bool displayImage = true;
                            bool useMouseMessage = false;
                            bool sizeSwitch = false;
                            bool nextMessage = false;
                            bool size25Message = false;
                            bool chosen = false;
                            bool ignoreErrors = false;
                            bool phone = !GSystem.GApplication.IsTablet();
                            string version = null;
                            bool tutorialRun = false;
                            bool largeFont = false;
                            string strUserName;
                            string strCurrent;
                            string strSig;
                            int puzzleSize;
                            var useLargePuzzles = false;
                            bool mouseMessage = false;

                            pChild.GetTagString("version", out version);
                            pChild.GetTagString("Name", out strUserName);
                            pChild.GetTagString("Current", out strCurrent);
                            pChild.GetTagString("Signature", out strSig);

                            // PuzzleSize is read with 10 as its default; only when that read does
                            // not succeed does a true UseLargePuzzles tag turn the size into 15.
                            if ((pChild.GetTagInt("PuzzleSize", out puzzleSize, 10) != GSystem.GResult.Ok)
                            && (pChild.GetTagBool("UseLargePuzzles", out useLargePuzzles) == GSystem.GResult.Ok))

                            {
                                if (useLargePuzzles)
                                {
                                    puzzleSize = 15;
                                }
                            }

                            // These tag names must match the ones Save writes, including the
                            // TutoralRun spelling, or saved settings stop loading.
                            pChild.GetTagBool("TutoralRun", out tutorialRun);
                            pChild.GetTagInt("Volume", out volume, DefaultVolume);
                            pChild.GetTagBool("SizeChosen", out chosen);
                            pChild.GetTagBool("SizeSwitch", out sizeSwitch);
                            pChild.GetTagBool("NextMessage", out nextMessage);
                            pChild.GetTagBool("IgnoreErrors", out ignoreErrors);
                            pChild.GetTagBool("Phone", out phone);
                            pChild.GetTagBool("LargeFont", out largeFont);
                            pChild.GetTagBool("Message", out message);
                            pChild.GetTagBool("oversizeMessage", out oversizeMessage);
                            pChild.GetTagBool("UseMouseMessage", out useMouseMessage);
                            pChild.GetTagBool("DisplayImage", out displayImage);
                            pChild.GetTagBool("MouseMessage", out mouseMessage);
                            pChild.GetTagBool("Size25Message", out size25Message);

                            // Arguments must follow the UserAccount constructor order; many
                            // adjacent parameters are bool, so a swap still compiles.
                            pUser = new UserAccount(strUserName, strSig,
                                version, puzzleSize, tutorialRun, volume, chosen,
                                sizeSwitch, nextMessage, ignoreErrors, message, oversizeMessage,
                                largeFont, useMouseMessage, displayImage, phone,
                                mouseMessage, size25Message);

                            m_users.Add(pUser);

                            // Any non-null Current tag makes its account current; if several
                            // accounts carry one, the last in the file wins.
                            if (strCurrent != null)
                            {
                                SetCurrentUserName(strUserName);
                            }
                        }
                    }
                }
            }
            m_loaded = true;
        }

        /// <summary>
        /// Builds a fresh document from memory and writes it over the file, so anything not held in
        /// these fields is dropped; before Load has run it writes nothing.
        /// </summary>
        public void Save()
        {
            if (m_loaded)
            {
                GSystem.GXml xml = new GSystem.GXml();
                GSystem.GXmlNode pRoot;
                GSystem.GXmlNode pNode;
                GSystem.GXmlNode pUsersNode;

                xml.GetRoot(out pRoot);

                // Email is written only when set, while Unlocked, FullVersion and Language are
                // always written.
                if (m_pEmail != null)
                {
                    pRoot.AddTag("Email", m_pEmail);
                }

                pRoot.AddTagBool("Unlocked", m_unlocked, out pNode, out int idx);
                pRoot.AddTagBool("FullVersion", m_fullVersion, out pNode, out idx);
                pRoot.AddTagInt("Language", m_language, out pNode, out idx);

                pRoot.AddTag("Users", "", out pUsersNode, out idx);

                if (pUsersNode != null)
                {
                    int count = m_users.Count;

                    for (int i = 0; i < count; ++i)
                    {
                        UserAccount pUser = m_users[i];
                        GSystem.GXmlNode pChild = null;

                        // One User node is written per account, in list order, which is the order
                        // Load rebuilds them in.
                        pUsersNode.AddTag("User", out pChild);

                        pChild.AddTag("Name", pUser.m_pName);
                        pChild.AddTagInt("PuzzleSize", pUser.m_puzzleSize);
                        pChild.AddTagBool("TutoralRun", pUser.m_tutorialRun);
                        pChild.AddTagInt("Volume", pUser.m_volume);
                        pChild.AddTagBool("SizeChosen", pUser.m_sizeChosen);
                        pChild.AddTagBool("SizeSwitch", pUser.m_sizeSwitchMessage);
                        pChild.AddTagBool("NextMessage", pUser.m_nextMessage);
                        pChild.AddTagBool("Size25Message", pUser.m_size25Message);
                        pChild.AddTagBool("IgnoreErrors", pUser.m_ignoreErrors);
                        pChild.AddTagBool("Phone", pUser.m_phone);
                        pChild.AddTagBool("LargeFont", pUser.m_largeFont);
                        pChild.AddTagBool("UseMouseMessage", pUser.m_useMouseMessage);
                        pChild.AddTagBool("Message", pUser.m_message);
                        pChild.AddTagBool("MouseMessage", pUser.m_mouseMessage);
                        pChild.AddTagBool("OversizeMessage", pUser.m_oversizeMessage);
                        pChild.AddTagBool("DisplayImage", pUser.m_displayImage);


                        // Only the account whose name matches the current name, ignoring case,
                        // gets Current set to 1; Load treats any present value as current.
                        if (GSystem.GSystem.CompareStrings(pUser.m_pName, m_pCurrentUserName) == 0)
                        {
                            pChild.AddTag("Current", "1");
                        }
                        pChild.AddTag("Signature", pUser.m_pSignature);
                        // The version tag is left out when the value is null.
                        if (pUser.m_pVersion != null)
                        {
                            pChild.AddTag("version", pUser.m_pVersion);
                        }
                    }
                }
                // Uses the same virtual path as Load, so the file written here is the one read by
                // the next Load.
                xml.SaveToFile(USER_ACCOUNTS_FILE_PATH, false);
            }
        }

        /// <summary>
        /// When FindUser already finds the name nothing is added; a new account gets a signature
        /// from CreateSignature that no other account holds.
        /// </summary>
        public void AddUser(string pUserName)
        {
            if (m_users.FindUser(pUserName) == null)
            {
                m_users.AddUser(pUserName, CreateSignature());
            }
        }
        public int GetUserIndex(string pName)
        {
            return m_users.FindUserIndex(pName);
        }
        public bool IsUserPresent(string pUserName)
        {
            return m_users.FindUser(pUserName) != null;
        }
        public string GetUserSignature(string pUserName)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(pUserName)) != null)
            {
                return pUser.m_pSignature;
            }
            return null;
        }
        /// <summary>
        /// Deleting the current user leaves m_pCurrentUserName unchanged.
        /// </summary>
        public void DeleteUser(string pUserName)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(pUserName)) != null)
            {
                m_users.Remove(pUser);
            }
        }
        /// <summary>
        /// Creates the account when it is missing, so the current accessors can find it straight
        /// away.
        /// </summary>
        public void SetCurrentUser(string pUserName)
        {
            if (IsUserPresent(pUserName))
            {
                SetCurrentUserName(pUserName);
            }
            else
            {
                AddUser(pUserName);
                SetCurrentUserName(pUserName);
            }
        }
        public string GetCurrentUser()
        {
            return m_pCurrentUserName;
        }
        /// <summary>
        /// Each current accessor looks the account up by m_pCurrentUserName on every call; this one
        /// is saved through the OversizeMessage tag and returns false without a current account.
        /// </summary>
        public bool GetCurrentOversizeMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_oversizeMessage;
            }
            return false;
        }
        public void SetCurrentOversizeMessage(bool done)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_oversizeMessage = done;
            }
        }
        /// <summary>
        /// Saved as the DisplayImage tag; returns false without a current account.
        /// </summary>
        public bool GetCurrentDisplayImageMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_displayImage;
            }
            return false;
        }
        public void SetCurrentDisplayImageMessage(bool set)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_displayImage = set;
            }
        }
        /// <summary>
        /// This private pair is saved as the SizeSwitch tag.
        /// </summary>
        private bool GetCurrentSizeSwitchMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_sizeSwitchMessage;
            }
            return false;
        }
        private void SetCurrentSizeSwitchMessage(bool sizeSwitch)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_sizeSwitchMessage = sizeSwitch;
            }
        }
        /// <summary>
        /// Saved as the NextMessage tag; returns false without a current account.
        /// </summary>
        public bool GetCurrentNextMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_nextMessage;
            }
            return false;
        }
        public void SetCurrentNextMessage(bool done)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_nextMessage = done;
            }
        }
        /// <summary>
        /// Saved as the Size25Message tag; returns false without a current account.
        /// </summary>
        public bool GetCurrentSize25Message()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_size25Message;
            }
            return false;
        }
        public void SetCurrentSize25Message(bool done)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_size25Message = done;
            }
        }
        /// <summary>
        /// Saved as the SizeChosen tag; returns false without a current account.
        /// </summary>
        public bool GetCurrentSizeChosen()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_sizeChosen;
            }
            return false;
        }
        public void SetCurrentSizeChosen(bool chosen)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_sizeChosen = chosen;
            }
        }
        /// <summary>
        /// Without a current account the answer comes from the device: true unless the application
        /// reports a tablet.
        /// </summary>
        public bool GetCurrentPhone()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_phone;
            }
            return !GSystem.GApplication.IsTablet();
        }
        /// <summary>
        /// Returns DefaultVolume, 75, when no current account exists.
        /// </summary>
        public int GetCurrentVolume()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_volume;
            }
            return DefaultVolume;
        }
        /// <summary>
        /// The value is stored as given; no range is applied here.
        /// </summary>
        public void SetCurrentVolume(int volume)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_volume = volume;
            }
        }
        /// <summary>
        /// Saved as the MouseMessage tag; returns false without a current account.
        /// </summary>
        public bool GetCurrentMouseMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_mouseMessage;
            }
            return false;
        }
        public void SetCurrentMouseMessage(bool message)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_mouseMessage = message;
            }
        }
        /// <summary>
        /// Saved as the Message tag.
        /// </summary>
        public bool GetCurrentMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_message;
            }
            return false;
        }
        public void SetCurrentMessage(bool message)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_message = message;
            }
        }
        /// <summary>
        /// Stored under the TutoralRun tag.
        /// </summary>
        public bool GetCurrentTutorialRun()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_tutorialRun;
            }
            return false;
        }
        public void SetCurrentTutorialRun(bool run)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_tutorialRun = run;
            }
        }
        /// <summary>
        /// Saved as the IgnoreErrors tag; returns false without a current account.
        /// </summary>
        public bool GetCurrentIgnoreErrors()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_ignoreErrors;
            }
            return false;
        }
        public void SetCurrentIgnoreErrors(bool ignore)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_ignoreErrors = ignore;
            }
        }
        /// <summary>
        /// Replaces the device-based phone answer for the current account, and Save writes it as
        /// the Phone tag.
        /// </summary>
        public void SetCurrentPhone(bool phone)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_phone = phone;
            }
        }

        /// <summary>
        /// Saved as the LargeFont tag.
        /// </summary>
        public bool GetCurrentLargeFont()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_largeFont;
            }
            return false;
        }
        public void SetCurrentLargeFont(bool set)
        {

            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_largeFont = set;
            }


        }
        /// <summary>
        /// This private pair is saved as the UseMouseMessage tag.
        /// </summary>
        private bool GetCurrentUseMouseMessage()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_useMouseMessage;
            }
            return false;
        }
        private void SetCurrentUseMouseMessage(bool seen)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_useMouseMessage = seen;
            }
        }
        /// <summary>
        /// Falls back to 10, the same value Load passes as the PuzzleSize default.
        /// </summary>
        public int GetCurrentPuzzleSize()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                return pUser.m_puzzleSize;
            }
            return 10;
        }
        /// <summary>
        /// Saved as PuzzleSize; Load reads it back before it considers UseLargePuzzles.
        /// </summary>
        public void SetCurrentPuzzleSize(int size)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_puzzleSize = size;
            }
        }
        /// <summary>
        /// Returns null when there is no current account or that account has no version; Save then
        /// leaves the version tag out.
        /// </summary>
        public string GetCurrentVersion()
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                if (pUser.m_pVersion == null)
                {
                    return null;
                }
                return pUser.m_pVersion;
            }
            return null;
        }
        public void SetCurrentVersion(string pVersion)
        {
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUser.m_pVersion = pVersion;
            }
        }
        /// <summary>
        /// Stays null when there is no current account.
        /// </summary>
        public void GetCurrentSignature(out string pUserSignature)
        {
            pUserSignature = null;
            UserAccount pUser;
            if ((pUser = m_users.FindUser(m_pCurrentUserName)) != null)
            {
                pUserSignature = pUser.m_pSignature;
            }
        }
        /// <summary>
        /// A null name from the list yields GResult.False, not Fail.
        /// </summary>
        public GSystem.GResult GetUserNameByIndex(int i, out string pUserName)
        {
            if ((pUserName = m_users.GetUserName(i)) != null)
            {
                return GSystem.GResult.Ok;
            }
            return GSystem.GResult.False;
        }
        /// <summary>
        /// Writes %data%/&lt;signature&gt;_current.xml, so signature ABCDEFGHIJ gives
        /// %data%/ABCDEFGHIJ_current.xml. The document is rebuilt each time, so a null card set id
        /// saves an empty position.
        /// </summary>
        public void SaveCurrentPosition(string strUserSignature, string strCardSetId, string strPuzzleName)
        {
            GSystem.GXml xml = new GSystem.GXml();
            string strFileName = string.Format("{0}{1}_current.xml", USER_ACCOUNTS_PATH, strUserSignature);
            GSystem.GXmlNode pRoot = null;
            GSystem.GXmlNode pNode = null;
            GSystem.GXmlNode pBottomNode = null;

            //  Find the top Node 
            xml.GetRoot(out pRoot);
            if (strCardSetId != null)
            {
                pRoot.AddTag("CardSetGuid", strCardSetId, out pNode);
                // A puzzle name is only kept together with a card set id.
                if (strPuzzleName != null)
                {
                    pRoot.AddTag("PuzzleDescription", strPuzzleName, out pBottomNode);
                }
            }
            xml.SaveToFile(strFileName, false);
        }
        /// <summary>
        /// Both outputs stay null when the file cannot be loaded.
        /// </summary>
        public void LoadCurrentPosition(string strUserSignature,
        out string pStrCardSetId, out string pStrPuzzleName)
        {
            GSystem.GXml xml = new GSystem.GXml();
            pStrCardSetId = null;
            pStrPuzzleName = null;
            string strFileName = string.Format("{0}{1}_current.xml", USER_ACCOUNTS_PATH, strUserSignature);
            if (xml.LoadFromFile(strFileName, false, null) == GSystem.GResult.Ok)
            {
                GSystem.GXmlNode pRoot;

                //  Find the top Node 
                xml.GetRoot(out pRoot);

                pRoot.GetTagString("CardSetGuid", out pStrCardSetId);
                pRoot.GetTagString("PuzzleDescription", out pStrPuzzleName);
            }
        }

        /// <summary>
        /// Set by Load, even when no file exists, and checked by Save.
        /// </summary>
        private bool m_loaded;
        private string m_pCurrentUserName;
        public string m_pEmail;
        public bool m_unlocked;
        private bool m_fullVersion;
        private int m_language;
        /// <summary>
        /// Lookup, signature search and name-by-index behaviour all come from UserAccountList.
        /// </summary>
        private UserAccountList m_users = new UserAccountList();

        /// <summary>
        /// Builds ten letters, each 'A' plus GRandN(26), which returns 0 to 25, so every letter is
        /// A to Z. The draw repeats until no existing account has the signature, out of 26^10
        /// possible values.
        /// </summary>
        private string CreateSignature()
        {
            char[] digits = new char[10];

            int i;

            do
            {
                for (i = 0; i < digits.Length; ++i)
                {
                    digits[i] = (char)('A' + GSystem.GSystem.GRandN(26));
                }
            }
            while (m_users.FindSignature(new string(digits)) != null);

            return new string(digits);
        }
    }
}
