/*
 * Loads one card set file into a list of puzzle summaries and overlays each puzzle's state from
 * the user's state file for that set. Load skips a file that is already loaded, saves the previous
 * set's order, clears, then reads the guid, image path, animation section and puzzles in file
 * order. In jigsaw mode (Game.m_jigsaw) the puzzle order is kept in that same state file.
 * RandomizePainting turns the order into final positions, which LoadPuzzleByIndex later copies
 * onto a fully loaded puzzle.
 */
using System;
using System.Collections.Generic;
using GSystem;
using System.IO;

namespace Game
{
    class GriddlerCardSet
    {
        private string m_id;
        public string m_pImagePath;
        /// <summary>
        /// Holds one entry per puzzle section, in file order; each entry's tag is its position in
        /// this list.
        /// </summary>
        private List<GPuzzleInfo> m_puzzleList = new List<GPuzzleInfo>();
        private string m_pFileName;
        private GPuzzleCardSetAnimationInfo pAnimationInfo;
        /// <summary>
        /// Jigsaw order: entry i is the index of the puzzle whose original position becomes puzzle
        /// i's final position. It is null until loaded or generated.
        /// </summary>
        int[] m_pPuzzleOrder;

        public GriddlerCardSet()
        {
            m_id = "";
            m_pFileName = null;
            m_pImagePath = null;
            pAnimationInfo = new GPuzzleCardSetAnimationInfo();
            m_pPuzzleOrder = null;
        }

        /// <summary>
        /// Inverse lookup that returns the slot i whose entry equals idx, or -1 when none does.
        /// With order {2, 0, 1}, idx 0 gives 1. m_pPuzzleOrder must already be set.
        /// </summary>
        public int MapJigsawPuzzle(int idx)
        {
            for (int i = 0; i < m_pPuzzleOrder.Length; ++i)
            {
                if (idx == m_pPuzzleOrder[i])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Deletes every file in the version's puzzle folder, resolved to an absolute path, whose
        /// name begins with userSignature.
        /// </summary>
        public static void DeleteUserFiles(string userSignature, string currentVersion)
        {
            string userFolder = GriddlerPuzzle.GetPuzzleFolder(currentVersion);
            string fpath;
            GSystem.GSystem.GetAbsolutePath(userFolder, out fpath, false);
            string[] files = Directory.GetFiles(fpath, userSignature+"*");
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        public int GetPuzzleInfoCount()
        {
            return m_puzzleList.Count;
        }

        public string GetId()
        {
            return m_id;
        }

        public GPuzzleInfo GetPuzzleInfoByIndex(int index)
        {
            if (index >= 0 && index < m_puzzleList.Count)
                return m_puzzleList[index];

            return null;
        }

        public GPuzzleCardSetAnimationInfo GetAnimationInfo()
        {
            return pAnimationInfo;
        }
        /// <summary>
        /// Copies progress and size fields into the first entry whose puzzle name compares equal.
        /// Name and tag stay as they are, nothing is written to disk, and an unknown name changes
        /// nothing.
        /// </summary>
        public void SavePuzzleInfo(GPuzzleInfo pSrcInfo)
        {
            for (int i = 0; i < m_puzzleList.Count; ++i)
            {
                GPuzzleInfo pDstInfo = m_puzzleList[i];
                if (GSystem.GSystem.CompareStrings(pSrcInfo.m_puzzleName, pDstInfo.m_puzzleName) == 0)
                {
                    pDstInfo.m_iHints = pSrcInfo.m_iHints;
                    pDstInfo.m_iMistakes = pSrcInfo.m_iMistakes;
                    pDstInfo.m_iUncoveredCount = pSrcInfo.m_iUncoveredCount;
                    pDstInfo.m_iMovesCount = pSrcInfo.m_iMovesCount;
                    pDstInfo.m_height = pSrcInfo.m_height;
                    pDstInfo.m_width = pSrcInfo.m_width;
                    pDstInfo.m_inProgress = pSrcInfo.m_inProgress;
                    break;
                }
            }
        }

        /// <summary>
        /// m_id and the animation info are left as they are, so a later load that lacks a guid
        /// keeps the old id.
        /// </summary>
        public void Clear()
        {
            m_pFileName = null;
            m_pImagePath = null;
            m_pPuzzleOrder = null;
            m_puzzleList.Clear();
        }

        public void SwapPuzzles(int srcIdx, int dstIdx)
        {
            if (srcIdx < m_pPuzzleOrder.Length && dstIdx < m_pPuzzleOrder.Length)
            {
                int p = m_pPuzzleOrder[srcIdx];
                m_pPuzzleOrder[srcIdx] = m_pPuzzleOrder[dstIdx];
                m_pPuzzleOrder[dstIdx] = p;
            }
        }

        /// <summary>
        /// Builds a new order when none was loaded or its length no longer matches the puzzle
        /// count. On every call it then sets each puzzle's final position from the order. Returns
        /// true only when a new order was built, so the caller saves it.
        /// </summary>
        bool RandomizePainting()
        {
            bool save = false;
            int n = GetPuzzleInfoCount();
            if (m_pPuzzleOrder == null || n != m_pPuzzleOrder.Length)
            {
                GPermutation pPermutation = new GPermutation();
                m_pPuzzleOrder = new int[n];
                pPermutation.SetCount(n);
                for (int i = 0; i < n; ++i)
                {
                    int idx = pPermutation.Generate();
                    // When the generated value equals the slot, it trades places with the previous
                    // slot: at i = 2 with idx 2 and order[1] = 0, order[1] becomes 2 and order[2]
                    // becomes 0.
                    if (i != 0 && idx == i)
                    {
                        m_pPuzzleOrder[i] = m_pPuzzleOrder[i - 1];
                        m_pPuzzleOrder[i - 1] = idx;
                    }
                    else
                        m_pPuzzleOrder[i] = idx;
                }
                save = true;
            }
            // Puzzle i ends where puzzle order[i] started: with order {1, 2, 0}, puzzle 0 takes
            // puzzle 1's original position.
            for (int i = 0; i < n; ++i)
            {
                int j = m_pPuzzleOrder[i];
                GPuzzleInfo p1 = GetPuzzleInfoByIndex(j);
                GPuzzleInfo p0 = GetPuzzleInfoByIndex(i);
                GPuzzleAnimationInfo pAnimationInfo1 = p1.GetAnimationInfo();
                GPuzzleAnimationInfo pAnimationInfo0 = p0.GetAnimationInfo();
                pAnimationInfo0.m_finalPosition = pAnimationInfo1.m_orgPosition;
            }
            return save;
        }

        /// <summary>
        /// Reads the saved order from the user's state file for this set; when the file can't be
        /// opened, m_pPuzzleOrder keeps its current value.
        /// </summary>
        void LoadCurrentState(String userSignature, String cardId, String currentVersion)
        {
            String fpath;
            GConfig pNewConfig;
            GriddlerPuzzle.GetPuzzlePath(userSignature, cardId, currentVersion, out fpath);
            if (GConfig.CreateConfig(fpath, out pNewConfig, true) == GResult.Ok)
            {
                m_pPuzzleOrder = pNewConfig.GetIntList("PuzzleOrder");
            }
        }

        void SaveCurrentState(String userSignature, String cardId, string currentVersion)
        {
            if (m_pPuzzleOrder != null)
            {
                GConfig pNewConfig;
                String fpath;
                GriddlerPuzzle.GetPuzzlePath(userSignature, cardId, currentVersion, out fpath);
                if (GConfig.CreateConfig(fpath, out pNewConfig, false) == GResult.Ok)
                {
                    pNewConfig.WriteIntList("PuzzleOrder", m_pPuzzleOrder);
                    pNewConfig.Save();
                }
            }
        }

        /// <summary>
        /// Persists only the jigsaw order, and only in jigsaw mode; puzzle progress is not written
        /// here.
        /// </summary>
        public void Save(String userSignature, string currentVersion)
        {
            if (Game.m_jigsaw)
                SaveCurrentState(userSignature, m_id, currentVersion);
        }

        public void Load(string cardFileName, string userSignature, string currentVersion)
        {
            // Reloading the file that is already loaded returns at once and keeps the current list
            // and order.
            if (m_pFileName != null && GSystem.GSystem.CompareStrings(cardFileName, m_pFileName) == 0)
            {
                return;
            }
            // The previous set's order is saved under its own id before Clear drops it.
            if (m_pFileName != null)
            {
                Save(userSignature, currentVersion);
            }
            Clear();

            GConfig pConfig;
            GConfig.CreateConfig(cardFileName, out pConfig, true);
            if (pConfig != null)
            {
                String s;
                // The guid is stored in lower case and is passed to GetPuzzlePath to find the
                // user's state file.
                pConfig.GetString("guid", out s, null);
                if (s != null)
                    m_id = s.ToLower();
                String fpath;
                GriddlerPuzzle.GetPuzzlePath(userSignature, m_id, currentVersion, out fpath);
                GConfig puzzleStatesConfig;
                // When this file can't be opened, the puzzles keep the state read from the set
                // file.
                GConfig.CreateConfig(fpath, out puzzleStatesConfig, true);

                pConfig.GetString("images", out m_pImagePath, null);

                GConfig pAnimationSubConfig;
                pConfig.GetSection("animation", out pAnimationSubConfig, null, true, true);
                if (pAnimationSubConfig != null)
                {
                    pAnimationInfo.LoadFromXmlNode(pAnimationSubConfig, m_pImagePath);
                }

                GConfig puzzleSubConfig;
                pConfig.GetSection("puzzles", out puzzleSubConfig, null, true, true);
                if (puzzleSubConfig != null)
                {
                    GConfig puzzleConfig = null;
                    puzzleSubConfig.GetSection("puzzle", out puzzleConfig, null, true, true);
                    int tag = 0;
                    while (puzzleConfig != null)
                    {
                        GriddlerPuzzle pPuzzle = new GriddlerPuzzle();
                        // Each section is loaded into a temporary GriddlerPuzzle only to build its
                        // summary; the loop ends when NextSection leaves puzzleConfig null.
                        pPuzzle.InternalLoadPuzzle(puzzleConfig, GriddlerPuzzle.LOAD_MODE.FROM_CARDSET);
                        if (puzzleStatesConfig != null)
                        {
                            pPuzzle.LoadCurrentState(puzzleStatesConfig);
                        }
                        GPuzzleInfo pInfo = pPuzzle.CreatePuzzleInfo();
                        pInfo.SetTag(tag);
                        m_puzzleList.Add(pInfo);
                        tag++;
                        puzzleConfig.NextSection(out puzzleConfig);

                    }
                }
                // Set only after a successful open, so a failed open never makes the next call
                // skip.
                m_pFileName = cardFileName;
            }

            // Only a set file that opened has its order loaded; after a failed open m_id still
            // names the previous set, whose saved order must stay as it is.
            if (Game.m_jigsaw && pConfig != null)
            {
                LoadCurrentState(userSignature, m_id, currentVersion);
                // A saved order whose length still matches the puzzle count is kept; otherwise a
                // new one is generated and written back.
                bool save = RandomizePainting();
                if (save)
                    SaveCurrentState(userSignature, m_id, currentVersion);
            }
        }

        /// <summary>
        /// Reopens the set file and walks its puzzle sections to the one at index; an index past
        /// the last section loads nothing. In jigsaw mode it copies the final position that
        /// RandomizePainting computed, so Load must have run for this file.
        /// </summary>
        public void LoadPuzzleByIndex(string cardFileName, GriddlerPuzzle pPuzzle, int index)
        {
            GConfig pConfig;
            GConfig.CreateConfig(cardFileName, out pConfig, true);
            if (pConfig != null)
            {
                GConfig puzzleSubConfig;
                pConfig.GetSection("Puzzles", out puzzleSubConfig, null, true, true);
                if (puzzleSubConfig != null)
                {
                    GConfig puzzleConfig;
                    puzzleSubConfig.GetSection("Puzzle", out puzzleConfig, null, true, true);
                    int count = 0;
                    while (puzzleConfig != null)
                    {
                        if (count == index)
                        {
                            pPuzzle.InternalLoadPuzzle(puzzleConfig, GriddlerPuzzle.LOAD_MODE.FROM_CARDSET);
                            if (Game.m_jigsaw)
                            {
                                GPuzzleInfo pPuzzleInfo = m_puzzleList[index];
                                GPuzzleAnimationInfo pPuzzleAnimationInfo0 = pPuzzleInfo.GetAnimationInfo();
                                GPuzzleAnimationInfo pPuzzleAnimationInfo1 = pPuzzle.GetPuzzleAnimationInfo();
                                pPuzzleAnimationInfo1.m_finalPosition = pPuzzleAnimationInfo0.m_finalPosition;

                            }
                            break;
                        }
                        puzzleConfig.NextSection(out puzzleConfig);
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Loads from a section the caller already holds; unlike LoadPuzzleByIndex it copies no
        /// jigsaw position.
        /// </summary>
        public void LoadPuzzleFromConfig(GSystem.GConfig pPuzzleConfig, GriddlerPuzzle pPuzzle)
        {
            pPuzzle.InternalLoadPuzzle(pPuzzleConfig, GriddlerPuzzle.LOAD_MODE.FROM_CARDSET);
        }
    }
}
