/*
 * Reads the card set list file into flags for the whole list and one item per GriddlerCardSet
 * section. Each item keeps three parallel lists with one entry per CardSet section: the size as
 * text, the set's file name and the guid read from that file. An index found in one list therefore
 * selects the matching entry in the others. GetSolvedState follows a size to a guid and counts
 * solved and started puzzles in the user's state file for that set.
 */
using System;
using System.Collections.Generic;
using GSystem;

namespace Game
{
    class GriddlerCardSetListItem
    {
        public string m_pName;
        private int m_refs;
        public bool m_locked;
        public GSystem.GPoint m_pinPosition = new GSystem.GPoint();
        public GSystem.GStringList m_cardSetSize = new GSystem.GStringList();
        private GSystem.GStringList m_cardSetFileList = new GSystem.GStringList();
        public GStringList m_cardSetGuidList = new GStringList();

        /// <summary>
        /// Opens the set file under CardSetRoot and appends its guid. A missing file name, an
        /// unreadable file or an absent guid appends an empty string instead, which keeps the guid
        /// list the same length as the size and file lists.
        /// </summary>
        void ExtractGuid(string pFileName)
        {
            GConfig pConfig = null;
            bool result = false;
            if (pFileName != null)
            {
                string s = null, n = String.Format("{0}/{1}", GriddlerRoots.CardSetRoot, pFileName);
                GConfig.CreateConfig(n, out pConfig, true);
                if (pConfig != null)
                {
                    pConfig.GetString("guid", out s, null);
                    if (s != null)
                    {
                        m_cardSetGuidList.AddString(s);
                        result = true;
                    }
                }
            }
            if (!result)
                m_cardSetGuidList.AddString("");
        }
        public GriddlerCardSetListItem()
        {
            m_locked = false;
            m_pName = null;
        }
        /// <summary>
        /// Appends to the lists without clearing them. The loop relies on NextSection leaving
        /// pSubConfig null after the last CardSet section.
        /// </summary>
        public void ReadFromConfig(GConfig pConfig)
        {
            GConfig pSubConfig = null;
            pConfig.GetString("name", out m_pName, null);
            pConfig.GetBool("locked", out m_locked, false);
            pConfig.GetSection("CardSet", out pSubConfig, null, false, true);
            pConfig.GetPoint("position", out m_pinPosition, null);
            while (pSubConfig != null)
            {
                string s0 = null, s1 = null;

                pSubConfig.GetString("Size", out s0);
                pSubConfig.GetString("FileName", out s1);
                m_cardSetSize.AddString(s0);
                m_cardSetFileList.AddString(s1);
                ExtractGuid(s1);
                GConfig pNextSubConfig = pSubConfig;
                pSubConfig = null;
                pNextSubConfig.NextSection(out pSubConfig);
            }
        }

        /// <summary>
        /// A size of -1 matches the guid at any size; otherwise the guid's index must equal the
        /// size's index. With sizes {"5", "10"} and guids {"a", "b"}, guid b with size 10 gives
        /// true, and with size 5 it gives false.
        /// </summary>
        public bool ContainGuid(string pGuid, int size)
        {
            int index = -1, sindex = -1;
            m_cardSetGuidList.FindString(pGuid, out index);
            if (size != -1)
                m_cardSetSize.FindString(size.ToString(), out sindex);
            if (index >= 0)
            {
                if (size == -1 || index == sindex)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns null in pString when the size is not listed.
        /// </summary>
        public void GetFileName(out string pString, int size)
        {
            int index = -1;
            pString = null;
            m_cardSetSize.FindString(size.ToString(), out index);
            if (index >= 0)
                pString = m_cardSetFileList[index];
        }
        /// <summary>
        /// Same lookup as GetFileName, but it returns the guid for the size, or null.
        /// </summary>
        void GetGuid(out string pString, int size)
        {
            int index = -1;
            pString = null;
            m_cardSetSize.FindString(size.ToString(), out index);
            if (index >= 0)
                pString = m_cardSetGuidList[index];
        }
    }

    class GriddlerCardSetList : List<GriddlerCardSetListItem>
    {
        public enum SolvedState
        {
            None,
            Some,
            All
        }

        public bool m_wide;
        public int m_maxSize = 20;
        public bool m_jigsaw;
        public bool m_showName;

        public GriddlerCardSetList()
        {
            m_wide = false;
        }

        public bool m_map;
        public bool m_travel;

        public string m_pMapImage;
        public string m_pMapOverlay;

        /// <summary>
        /// Pin size and offsets come from the map section and default to 0 when absent.
        /// </summary>
        public int m_pinWidth;
        public int m_pinHeight;
        public int m_pinXOffset;
        public int m_pinYOffset;

        /// <summary>
        /// Scans every Board/Row string: any 'x' or 'o' makes the result false, and any other
        /// character marks the puzzle as started. Rows "..", "x." give false with pStarted true,
        /// and having no Board/Row section gives false.
        /// </summary>
        private bool IsSolved(GConfig pState, out bool pStarted)
        {
            bool result = false;
            pStarted = false;

            GConfig pRowStateConfig;
            if (pState.GetSection("Board/Row", out pRowStateConfig, null, true, true) == GResult.Ok)
            {
                result = true;
                while (true)
                {
                    string state0;
                    if (pRowStateConfig.GetString(null, out state0) == GResult.Ok)
                        foreach (char c in state0)
                        {
                            if (c == 'x' || c == 'o')
                                result = false;
                            else
                                pStarted = true;
                        }
                    // The loop ends on the first NextSection result other than Ok.
                    if (pRowStateConfig.NextSection() != GResult.Ok)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns All when the count of solved PuzzleState sections equals a nonzero nPuzzles,
        /// otherwise Some when any section is started. Otherwise it returns None, including for an
        /// out-of-range idx, an unlisted size, or a state file that can't be opened.
        /// </summary>
        public SolvedState GetSolvedState(int idx, String pUserSignature, string currentVersion, int size)
        {
            string grid = String.Format("{0}", size);
            SolvedState result = SolvedState.None;
            if (idx >= 0 && idx < Count)
            {
                GriddlerCardSetListItem pItem = this[idx];
                int i;
                // Finds the first size string equal to the decimal form of size, for example "15".
                // With no match, i ends at the size count, which the guid-list check below rejects
                // because ReadFromConfig keeps the lists the same length.
                for (i = 0; i < pItem.m_cardSetSize.Count; i++)
                    if (GSystem.GSystem.CompareStrings(grid, pItem.m_cardSetSize[i]) == 0)
                        break;
                if (i < pItem.m_cardSetGuidList.Count)
                {
                    string fpath;
                    String guid = pItem.m_cardSetGuidList[i];
                    // When GetPuzzlePath returns false, the result stays None.
                    if (GriddlerPuzzle.GetPuzzlePath(pUserSignature, guid, currentVersion, out fpath))
                    {
                        int nPuzzles = 0;
                        int nStarted = 0;
                        int nSolved = 0;
                        GConfig pConfig;
                        if (GConfig.CreateConfig(fpath, out pConfig, true) == GResult.Ok)
                        {
                            pConfig.GetInt("nPuzzles", out nPuzzles, 0);
                            GConfig pSubConfig;
                            if (nPuzzles != 0 && pConfig.GetSection("PuzzleState", out pSubConfig, null, true, true) == GResult.Ok)
                            {
                                while (true)
                                {
                                    bool started;
                                    if (IsSolved(pSubConfig, out started))
                                        nSolved++;
                                    if (started)
                                        nStarted++;

                                    if (pSubConfig.NextSection() != GResult.Ok)
                                        break;
                                }
                            }
                        }
                        if (nPuzzles != 0 && nSolved == nPuzzles)
                            result = SolvedState.All;
                        else if (nStarted != 0)
                            result = SolvedState.Some;

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Clears the items first, so each call replaces them. If the list file can't be opened,
        /// the flags and map settings keep their previous values and the list stays empty.
        /// </summary>
        public void LoadCardSetList()
        {
            String pPath;
            pPath = String.Format("{0}/{1}", GriddlerRoots.CardSetRoot, GriddlerRoots.CardSetListXmlFileName);
            Clear();

            GConfig pListConfig;
            GConfig.CreateConfig(pPath, out pListConfig, true);
            if (pListConfig != null)
            {
                GConfig pListSubConfig = null;
                pListConfig.GetBool("wide", out m_wide, false);
                pListConfig.GetBool("jigsaw", out m_jigsaw, false);
                pListConfig.GetBool("showname", out m_showName, false);
                pListConfig.GetBool("hasmap", out m_map, false);
                pListConfig.GetBool("travel", out m_travel, false);
                // maxsize defaults to 20, the same value the field starts with.
                pListConfig.GetInt("maxsize", out m_maxSize, 20);
                pListConfig.GetString("map/image", out m_pMapImage, null);
                pListConfig.GetString("map/overlay", out m_pMapOverlay, null);
                pListConfig.GetInt("map/pinWidth", out m_pinWidth, 0);
                pListConfig.GetInt("map/pinHeight", out m_pinHeight, 0);

                pListConfig.GetInt("map/pinxoffset", out m_pinXOffset, 0);
                pListConfig.GetInt("map/pinyoffset", out m_pinYOffset, 0);

                pListConfig.GetSection("GriddlerCardSet", out pListSubConfig, null, false, true);
                // The loop ends once NextSection leaves pListSubConfig null.
                while (pListSubConfig != null)
                {
                    if (pListSubConfig != null)
                    {
                        GriddlerCardSetListItem pItem = new GriddlerCardSetListItem();
                        pItem.ReadFromConfig(pListSubConfig);
                        Add(pItem);
                    }
                    pListSubConfig.NextSection(out pListSubConfig);

                }
            }
        }
        public int GetCount()
        {
            return Count;
        }

        /// <summary>
        /// Returns null for an index outside the list.
        /// </summary>
        GriddlerCardSetListItem Get(int index)
        {
            if (index >= 0 && index < Count)
                return this[index];

            return null;
        }
        /// <summary>
        /// Returns null for a bad index. For a valid index with an unlisted size, pFileName stays
        /// null, which String.Format renders as empty, so the result is CardSetRoot followed by a
        /// slash.
        /// </summary>
        public string GetCardSetFileNameByIndex(int index, int size, out bool pLocked, out string pSetName)
        {
            String pFileName = null;
            pLocked = false;
            pSetName = null;
            GriddlerCardSetListItem pItem = Get(index);
            if (pItem != null)
            {
                pLocked = pItem.m_locked;
                pSetName = pItem.m_pName;
                pItem.GetFileName(out pFileName, size);
                return String.Format("{0}/{1}", GriddlerRoots.CardSetRoot, pFileName);
            }
            return null;
        }

        /// <summary>
        /// Returns the index of the first item that holds the guid at the given size, where -1
        /// means any size; a null guid or no match gives -1.
        /// </summary>
        public int GetGuidIndex(String pStrGuid, int size)
        {
            int index = -1;
            if (pStrGuid != null)
                for (int i = 0; i < Count && index == -1; i++)
                {
                    GriddlerCardSetListItem pItem = null;
                    pItem = this[i];
                    if (pItem != null && pItem.ContainGuid(pStrGuid, size))
                    {
                        index = i;
                    }
                }
            return index;
        }
    }
}
