/*
 * Holds one grid puzzle board with row and column run clues, stored as a row-major char array in
 * which each char is a PuzzleCell code. The class implements moves, hints, the win and loss checks
 * and the clue numbers on top of that board. InternalLoadPuzzle fills the board, limits and
 * counters from a config's Board rows. Filled, Empty and Hint then turn covered cells into
 * uncovered or mistake cells and update the counters that MistakeLimitIsReached and
 * IsInInitialState read. SaveCurrentState writes the board into a per-user XML file under a
 * PuzzleState section keyed by the description, and LoadCurrentState finds that section again. For
 * that reason the puzzle must be loaded from its card set first, so it has a description to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GSystem;

namespace Game
{
    class GriddlerPuzzle
    {
        /// <summary>
        /// Sets the dimensions of the two clue tables below to 26 by 26.
        /// </summary>
        static readonly int MAX_GRID_SIZE = 25;
        public static String GRIDDLER_STATE_ROOT_PATH = "%data%/";
          
        /// <summary>
        /// Each member's value is the char stored for it in m_values, so the board can be saved and
        /// read back as row strings of these chars. Covered means not yet revealed, Uncovered means
        /// revealed correctly, and Mistake means revealed by a wrong move. Undefined is also what
        /// padding cells and out-of-range lookups give.
        /// </summary>
        public enum PuzzleCell
        {
            Undefined = 32,//' ',
            Covered_Empty = 120,// 'x',
            Uncovered_Empty = 88,//'X',
            Mistake_Empty = 89,// 'Y',
            Covered_Filled = 111,
            Uncovered_Filled = 79,//'O'
            Mistake_Filled = 85,//'U',

            Tutorial_Dontcare = 35,//35,	// '#',
            Tutorial_RowHilited = 45,//45,	// '-',
            Tutorial_ColumnHilited = 124,//124,	// '|'
            Tutorial_BothHilited = 43,//43,	// '+',
            Tutorial_Engaged = 69
        };
        /// <summary>
        /// Selects which cell test IsValue applies. The two tutorial members fall through its
        /// switch and yield false.
        /// </summary>
        private enum VALUETYPE
        {
            FILLED = 70,//'F',
            KNOWN = 75,//'K',
            UNCOVERED = 33,// '!',
            FILLED_UNCOVERED = 102,//'f',
            TUTORIAL_DONCARE = 35,//'#',
            TUTORIAL_ENGAGED = 69,//'E'
        };


        int[,] m_horzClueArray=new int[MAX_GRID_SIZE+1,MAX_GRID_SIZE+1];
        int[,] m_vertClueArray=new int[MAX_GRID_SIZE+1,MAX_GRID_SIZE+1];

        enum DIRECTION
        {
            HORIZONTAL = 72,//'H',
            VERTICAL = 86,//'V'
        }

        /// <summary>
        /// Number of cells each Hint call tries to reveal; the constructor sets it to 2.
        /// </summary>
        private int hintCells;

        private GPuzzleAnimationInfo m_pAnimationInfo;
        private String m_pDescription;
        /// <summary>
        /// Row-major: cell (x, y) is at y * m_width + x, and after loading the array holds exactly
        /// m_width * m_height chars.
        /// </summary>
        public char[] m_values;
        public int m_width;
        public int m_height;
        /// <summary>
        /// A hint limit of zero allows no hints, and a mistake limit of zero means there is no
        /// mistake limit.
        /// </summary>
        int m_iHintLimit;
        int m_iMistakeLimit;
        int m_mistakeCount;
        int m_hintCount;
        bool m_isLoaded;
        /// <summary>
        /// When set, MistakeLimitIsReached always returns false.
        /// </summary>
        bool m_ignoreErrors;
        public Boolean m_inProgress;

        public enum LOAD_MODE
        {
            FROM_CARDSET,
            FROM_CURRENT_STATE,
            BOARD_ONLY
        }

        /// <summary>
        /// Writes outside the board are ignored, so callers need no bounds checks. For width 5,
        /// cell (2, 1) lands at index 7.
        /// </summary>
        public void SetValue(int x, int y, PuzzleCell newValue)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
                m_values[y * m_width + x] = (char)newValue;
        }

        void DeleteDescription()
        {
            m_pDescription = null;
        }


        /// <summary>
        /// Reads outside the board, or on a board that is not loaded (width 0), return Undefined.
        /// </summary>
        public PuzzleCell GetValue(int x, int y)
        {
            if (x >= 0 && x < m_width && y >= 0 && y < m_height)
            {
                return (PuzzleCell)m_values[y * m_width + x];
            }
            return PuzzleCell.Undefined;
        }


        public Boolean IsFilledValue(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            return (pValue == PuzzleCell.Covered_Filled || pValue == PuzzleCell.Uncovered_Filled || pValue == PuzzleCell.Mistake_Filled);
        }


        public Boolean IsUncovered(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            return (pValue == PuzzleCell.Uncovered_Filled || pValue == PuzzleCell.Uncovered_Empty || pValue == PuzzleCell.Mistake_Empty || pValue == PuzzleCell.Mistake_Filled);
        }

        /// <summary>
        /// Undefined counts as known, so padding cells and off-board positions never look unsolved.
        /// </summary>
        public bool IsKnown(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            return (IsUncovered(x, y) || pValue == PuzzleCell.Undefined);
        }

        /// <summary>
        /// k replaces x for HORIZONTAL and y for VERTICAL, so a caller can walk a row or a column
        /// with one loop index.
        /// </summary>
        bool IsValue(int x, int y, int k, DIRECTION Direction, VALUETYPE valueType)
        {
            int pX = x;
            int pY = y;
            switch (Direction)
            {
                case DIRECTION.HORIZONTAL:
                    pX = k;
                    break;
                case DIRECTION.VERTICAL:
                    pY = k;
                    break;
            }
            switch (valueType)
            {
                case VALUETYPE.FILLED:
                    return IsFilledValue(pX, pY);
                case VALUETYPE.KNOWN:
                    return IsKnown(pX, pY);
                case VALUETYPE.UNCOVERED:
                    return IsUncovered(pX, pY);
                case VALUETYPE.FILLED_UNCOVERED:
                    return IsUncovered(pX, pY) && IsFilledValue(pX, pY);
            }
            return false;
        }


         /// <summary>
         /// Returns the lengths of the filled runs in row y from left to right; a negative length
         /// marks a run the player has finished. For the cells [Uncovered_Filled, Uncovered_Filled,
         /// Uncovered_Empty, Covered_Filled, Covered_Empty] the forward pass gives [-2, 1]. The
         /// first run is negated because every cell up to and including the uncovered empty cell
         /// after it is uncovered.
         /// </summary>
         public int[] BuildHorzClueArray(int y)
         {
            int pX;
            int cs = 0;
            // allU stays true while every cell scanned so far is uncovered; allU2 stays true while
            // every filled cell is uncovered.
            bool allU = true;
            bool allU2 = true;
            List<int> l = new List<int> ();
            for (pX = 0; pX < m_width; pX++)
            {
                Boolean isU=IsUncovered(pX, y);

                if (!isU)
                    allU=false;

                if (IsFilledValue(pX, y))
                {
                    if (!isU)
                        allU2 = false ;

                    cs++;
                    
                }
                else
                {
                    if (cs != 0)
                    {
                        // The cell that ends the run has already updated allU, so it must also be
                        // uncovered for the run to count as finished.
                        l.Add(allU ? -cs : cs);
                        cs = 0;
                    }
                }
            }

            if (cs != 0)
            {
                l.Add (allU?-cs:cs);
            }

            // When every filled cell is uncovered the whole row is done, and every run is negated.
            if (allU2)
            {
                for (int i = 0; i < l.Count; i++)
                    if (l[i] > 0)
                        l [i] = -l [i];
            }
            else
            {
                // Otherwise the scan walks back from the right edge over uncovered cells only and
                // stops at the first covered one. Each run closed on its left by an uncovered
                // non-filled cell is negated, with runs matched to l from the end through j.
                int j = l.Count-1;
                allU = true;

                cs = 0;
                for (pX = m_width- 1; pX >= 0; pX--)
                {
                    if (!IsUncovered(pX, y))
                        break;
                    if (IsFilledValue(pX, y))
                    {
                        cs++;
                    }
                    else if (cs != 0)
                    {
                        if (l [j] > 0)
                            l [j] = -l [j];
                        j--;
                        cs = 0;
                    }
                }
            }

            return l.ToArray();
         }

        /// <summary>
        /// Same algorithm as BuildHorzClueArray, applied to column x from top to bottom; the
        /// backward pass starts at the bottom edge.
        /// </summary>
        public int[] BuildVertClueArray(int x)
        {
            int pY;
            int cs = 0;
            bool allU = true; // all Uncovered
            bool allU2 = true; // all Uncovered
            List<int> l = new List<int>();

            for (pY = 0; pY < m_height; pY++)
            {
                Boolean isU = IsUncovered(x, pY);

                if (!isU)
                    allU = false;

                if (IsFilledValue(x, pY))
                {
                    if (!isU)
                        allU2 = false;
                    cs++;
                }
                else
                {
                    if (cs != 0)
                    {
                        l.Add(allU ? -cs : cs);
                        cs = 0;
                    }
                }
            }
            if (cs != 0)
            {
                l.Add(allU ? -cs : cs);
            }
            if (allU2)
            {
                for (int i = 0; i < l.Count; i++)
                    if (l[i] > 0)
                        l[i] = -l[i];
            }
            else
            {
                int j = l.Count - 1;
                allU = true;

                cs = 0;
                for (pY = m_height - 1; pY >= 0; pY--)
                {
                    if (!IsUncovered(x, pY))
                        break;
                    if (IsFilledValue(x, pY))
                    {
                        cs++;
                    }
                    else if (cs != 0)
                    {
                        if (l[j] > 0)
                            l[j] = -l[j];
                        j--;
                        cs = 0;
                    }
                }
            }
             return l.ToArray();
        }

        public GriddlerPuzzle()
        {
            m_pDescription = null;
            hintCells = 2;

            m_values = null;
            m_width = 0;
            m_height = 0;
            m_iHintLimit = 0;
            m_iMistakeLimit = 0;
            m_ignoreErrors = false;
            m_mistakeCount = 0;
            m_hintCount = 0;

            m_pAnimationInfo = new GPuzzleAnimationInfo();
            m_isLoaded = false;

            ResetClueArrays();
        }


        /// <summary>
        /// True only for filled cells the player has revealed, whether correctly or through a
        /// mistake.
        /// </summary>
        public Boolean IsFilledUncovered(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            return ((pValue == PuzzleCell.Uncovered_Filled) || (pValue == PuzzleCell.Mistake_Filled));
        }


        /// <summary>
        /// Builds a detached summary. uncoveredCount counts every uncovered cell including
        /// mistakes, while movesCount counts only the revealed filled ones. The animation info
        /// object is shared, not cloned.
        /// </summary>
        public GPuzzleInfo CreatePuzzleInfo()
        {
            GPuzzleInfo pPuzzleInfo = new GPuzzleInfo();

            pPuzzleInfo.SetHeight(GetHeight());
            pPuzzleInfo.SetWidth(GetWidth());
            pPuzzleInfo.SetHintsLimit(GetHintLimit());
            pPuzzleInfo.SetMistakesLimit(GetMistakeLimit());
            pPuzzleInfo.m_inProgress = m_inProgress;
            pPuzzleInfo.SetPuzzleName(m_pDescription==null?"":m_pDescription);

            
            int uncoveredCount = 0;
            int movesCount = 0;
            for (int j = 0; j < m_height; j++)
            {
                for (int i = 0; i < m_width; i++)
                {
                    if (IsUncovered(i, j))
                        uncoveredCount++;
                    if (IsFilledUncovered(i, j))
                        movesCount++;
                }
            }
            pPuzzleInfo.SetMovesCount(movesCount);
            pPuzzleInfo.SetUncoveredCount(uncoveredCount);
            pPuzzleInfo.SetAnimationInfo(m_pAnimationInfo);
            return pPuzzleInfo;
        }
        public void ResetClueArrays()
        {
        }
        /// <summary>
        /// Clears the board and counters but keeps the hint and mistake limits, the animation info
        /// and m_inProgress.
        /// </summary>
        public void Reset()
        {
            m_height = 0;
            m_width = 0;
            m_mistakeCount = 0;
            m_hintCount = 0;
            m_isLoaded = false;
            m_values = null;
            ResetClueArrays();
            DeleteDescription();
        }

        /// <summary>
        /// Reveals every row and every column that has no filled cell by setting all its cells to
        /// Uncovered_Empty, padding and tutorial cells included. The column pass is unaffected by
        /// the row pass because Uncovered_Empty is not a filled value. In a 3 by 2 board whose
        /// second row is all empty, that row becomes uncovered at once.
        /// </summary>
        void OnAfterPuzzleLoaded()
        {
            int i;
            for (int y = 0; y < m_height; y++)
            {
                int empty_cnt = 0;
                for (int x = 0; x < m_width; x++)
                {
                    if (!IsFilledValue(x, y))
                        empty_cnt++;
                }
                if (empty_cnt == m_width)
                {
                    for (i = 0; i < m_width; i++)
                        SetValue(i, y, PuzzleCell.Uncovered_Empty);
                }
            }

            for (int x = 0; x < m_width; x++)
            {
                int empty_cnt = 0;
                for (int y = 0; y < m_height; y++)
                {
                    if (!IsFilledValue(x, y))
                        empty_cnt++;
                }
                if (empty_cnt == m_height)
                {
                    for (i = 0; i < m_height; i++)
                        SetValue(x, i, PuzzleCell.Uncovered_Empty);
                }
            }
        }


        /// <summary>
        /// Order matters here. The sections are fetched first, then Reset clears the old board, and
        /// animation is read only in FROM_CARDSET mode so that a restored state keeps the card
        /// set's animation. BOARD_ONLY skips animation, limits, counters and the automatic reveal
        /// of empty lines.
        /// </summary>
        public void  InternalLoadPuzzle(GConfig pPuzzleConfig, LOAD_MODE loadMode=LOAD_MODE.FROM_CARDSET)
        {

            GConfig pBoard;
            GConfig pAnimation=null;
 
            pPuzzleConfig.GetSection("Board", out pBoard);
            if (loadMode != LOAD_MODE.BOARD_ONLY)
            {
                pPuzzleConfig.GetSection("animation", out pAnimation);
            }

            //Delete current values
            Reset();

            //Load animation
            if (loadMode == LOAD_MODE.FROM_CARDSET)
            {
                // A missing animation section gives null, which LoadFromXmlNode ignores.
                GetPuzzleAnimationInfo().LoadFromXmlNode(pAnimation);
            }

            //Load text decription
            pPuzzleConfig.GetString("description", out m_pDescription);

            //Load limits
            if (loadMode != LOAD_MODE.BOARD_ONLY)
            {
                // A default of 0 applies when a key is absent; with a HintLimit of 0, Hint does
                // nothing.
                pPuzzleConfig.GetInt("HintLimit", out m_iHintLimit, 0);
                pPuzzleConfig.GetInt("MistakeLimit", out m_iMistakeLimit, 0);
                pPuzzleConfig.GetInt("Hints", out m_hintCount, 0);
                pPuzzleConfig.GetInt("Mistakes", out m_mistakeCount, 0);
            }


            //Load board
            if (pBoard != null)
            {
                GConfig pRow;
                pBoard.GetSection("row", out pRow);
                // First pass: height is the number of row nodes and width is the longest row
                // string, so rows may differ in length.
                m_height = 0;

                // Determine the height
                while (pRow != null)
                {
                    GXmlNode pNode;
                    pRow.GetXmlNode(out pNode);
                    if (pNode != null)
                    {
                        String pValue=null;
                        pNode.GetValue(out pValue);
                        if (pValue != null)
                        {
                            Int32 len = pValue.Length;
                            if (m_width < len)
                            {
                                m_width = len;
                            }
                        }
                        m_height++;
                    }
                    pRow.NextSection(out pRow, true);
                }
 

                int size = m_height * m_width;

                // Every cell starts as a space, which is the Undefined code, so rows shorter than
                // m_width end in Undefined cells.
                m_values = new char[size];
                for (int i = 0; i < size; i++)
                {
                    m_values[i] = ' ';
                }

                // Second pass copies each row's chars as they are; j advances for every row
                // section.
                pRow = null;
                pBoard.GetSection("row", out pRow);
                int j = 0;
                while (pRow != null)
                {
                    GXmlNode pNode;
                    pRow.GetXmlNode(out pNode);
                    if (pNode != null)
                    {
                        String pValue;
                        pNode.GetValue(out pValue);
                        if (pValue!=null)
                        {
                            Int32 len = pValue.Length;
                            for (Int32 k = 0; k < len; k++)
                                m_values[j * m_width + k]=pValue[k];
                        }
                    }
                    j++;
                    pRow.NextSection(out pRow, true);
                }

            }
            // The puzzle is marked loaded even when there is no Board section, which leaves an
            // empty board.
            m_isLoaded = true;

            if (loadMode != LOAD_MODE.BOARD_ONLY)
            {
                OnAfterPuzzleLoaded();
            }
        }
        public Int32 GetWidth() { return m_width; }
        public Int32 GetHeight() { return m_height; }

        public bool IsTutorialEngaged(int x, int y)
        {
            PuzzleCell v = GetValue(x, y);
            return (v == PuzzleCell.Tutorial_Engaged);
        }

        /// <summary>
        /// True when any cell in row y carries the row or the both-directions highlight tutorial
        /// code.
        /// </summary>
        public bool IsTutorialRowNumbersHilited(int y)
        {
            for (int x = 0; x < m_width; x++)
            {
                PuzzleCell v = GetValue(x, y);
                if (v == PuzzleCell.Tutorial_RowHilited
                    || v == PuzzleCell.Tutorial_BothHilited)
                    return true;
            }
            return false;
        }

        public bool IsTutorialColumnNumbersHilited(int x)
        {
            for (int y = 0; y < m_height; y++)
            {
                PuzzleCell v = GetValue(x, y);
                if (v == PuzzleCell.Tutorial_ColumnHilited
                    || v == PuzzleCell.Tutorial_BothHilited)
                    return true;
            }
            return false;
        }
        public Boolean IsMistakeValue(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            return ((pValue == PuzzleCell.Mistake_Empty) || (pValue == PuzzleCell.Mistake_Filled));
        }
        /// <summary>
        /// False after any hint or mistake, or when any cell is uncovered. Because loading reveals
        /// empty lines, a board with an empty row or column is never in this state after a normal
        /// load.
        /// </summary>
        public Boolean IsInInitialState()
        {
            if ((m_hintCount > 0) || (m_mistakeCount > 0))
            {
                return false;
            }
            Boolean anyUncovered = false;
            for (int j = 0; j < m_height; j++)
            {
                for (int i = 0; i < m_width; i++)
                {
                    if (IsUncovered(i, j))
                    {
                        anyUncovered = true;
                    }
                }
            }
            return (!anyUncovered);
        }


        /// <summary>
        /// The player marks the cell filled. The return sign gives the cell's true content: 1 when
        /// it was covered and filled (now uncovered), -1 when it was covered and empty (now a
        /// counted mistake), and 0 when it was already revealed or holds another code.
        /// </summary>
        public Int32 Filled(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            if (pValue == PuzzleCell.Covered_Filled)
            {
                SetValue(x, y, PuzzleCell.Uncovered_Filled);
                return 1;
            }
            if (pValue == PuzzleCell.Covered_Empty)
            {
                SetValue(x, y, PuzzleCell.Mistake_Empty);
                m_mistakeCount++;
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The player marks the cell empty. As in Filled, 1 means the cell was filled (a counted
        /// mistake) and -1 means it was empty (now uncovered), so both methods report the cell's
        /// content rather than success.
        /// </summary>
        public Int32 Empty(int x, int y)
        {
            PuzzleCell pValue = GetValue(x, y);
            if (pValue == PuzzleCell.Covered_Empty)
            {
                SetValue(x, y, PuzzleCell.Uncovered_Empty);
                return -1;
            }
            if (pValue == PuzzleCell.Covered_Filled)
            {
                SetValue(x, y, PuzzleCell.Mistake_Filled);
                m_mistakeCount++;
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Reveals up to hintCells random cells that are not uncovered. When pHintCoords is given,
        /// their x and y pairs are written into it, so it needs room for 2 * hintCells values. One
        /// call uses one hint no matter how many cells it reveals, and nothing happens once the
        /// limit is reached or no unrevealed cell remains. Returns how many cells were picked.
        /// </summary>
        public Int32 Hint(Int32[] pHintCoords)
        {
            Int32 numOfHints = 0;

            if (m_hintCount < m_iHintLimit)
            {
                int size = m_width * m_height;
                int[] xArray = new int[size];
                int[] yArray = new int[size];

                int index = 0;
                // Collects candidates in row-major order. Undefined and tutorial cells also count
                // as not uncovered and can be picked, though only covered cells change.
                for (int y = 0; y < m_height; y++)
                {
                    for (int x = 0; x < m_width; x++)
                    {
                        if (!IsUncovered(x,y))
                        {
                            xArray[index] = x;
                            yArray[index] = y;
                            index++;
                        }
                    }
                }
                if (index != 0)
                {
                    int[] hint = new int[hintCells];
                    int realHintCount = Math.Min(index, hintCells);
                    int i = 0;
                    // Draws candidate indexes until realHintCount distinct ones are found; a
                    // repeated draw is discarded and drawn again.
                    while (i < realHintCount)
                    {
                        int r = GSystem.GSystem.GRandN(index);
                        bool found = false;
                        for (int j = 0; j < i; j++)
                        {
                            if (r == hint[j])
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            hint[i] = r;
                            i++;
                        }
                    }
                    for (i = 0; i < realHintCount; i++)
                    {
                        int idx = hint[i];
                        int x1 = xArray[idx];
                        int y1 = yArray[idx];
                        PuzzleCell v = GetValue(x1, y1);
                        if (v == PuzzleCell.Covered_Empty)
                        {
                            SetValue(x1, y1, PuzzleCell.Uncovered_Empty);
                        }
                        if (v == PuzzleCell.Covered_Filled)
                        {
                            SetValue(x1, y1, PuzzleCell.Uncovered_Filled);
                        }

                        if (pHintCoords != null)
                        {
                            pHintCoords[2 * i] = x1;
                            pHintCoords[2 * i + 1] = y1;
                        }
                    }
                    numOfHints = realHintCount;
                    m_hintCount++;
                }
            }
            return numOfHints;
        }
        public Int32 GetHintLimit()
        {
            return m_iHintLimit;
        }

        public Int32 GetMistakeLimit() 
        {
            return m_iMistakeLimit;
        }
        public Int32 GetMistakeCount() 
        { 
            return m_mistakeCount;
        }
        public Int32 GetHintCount() 
        { 
            return m_hintCount;
        }
        public void SetIgnoreErrors(Boolean ignore)
        {
            m_ignoreErrors = ignore;
        }
        /// <summary>
        /// A limit of 0 disables the check; with a limit of 3, the third mistake makes this true.
        /// </summary>
        public Boolean MistakeLimitIsReached()
        {
            return ((m_ignoreErrors == false) && (m_iMistakeLimit > 0) && (m_mistakeCount >= m_iMistakeLimit));
        }

        public Boolean IsLost()
        {

            return MistakeLimitIsReached();

        }
        /// <summary>
        /// Solved once every filled cell is uncovered; covered empty cells may remain.
        /// </summary>
        public Boolean IsSolved()
        {
            for (int j = 0; j < m_height; j++)
            {
                for (int i = 0; i < m_width; i++)
                {
                    if (IsFilledValue(i, j) && (!IsUncovered(i, j)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public Boolean IsLoaded() { return m_isLoaded; }

        /// <summary>
        /// Reveals every covered cell without touching the counters; mistake, Undefined and
        /// tutorial cells stay as they are.
        /// </summary>
        public void UncoverAll()
        {
            for (int y = 0; y < m_height; y++)
            {
                for (int x = 0; x < m_width; x++)
                {
                    PuzzleCell v = GetValue(x, y);
                    if (v == PuzzleCell.Covered_Filled)
                    {
                        SetValue(x, y, PuzzleCell.Uncovered_Filled);
                    }
                    if (v == PuzzleCell.Covered_Empty)
                    {
                        SetValue(x, y, PuzzleCell.Uncovered_Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing before a puzzle is loaded. Reuses the PuzzleState section whose Description
        /// matches this puzzle, or creates one, so each puzzle keeps a single saved state in the
        /// file; nPuzzles is written at the top level.
        /// </summary>
        public void SaveCurrentState(String userSignature, String cardId, Int32 nPuzzles, String currentVersion)
        {
            if (!IsLoaded())
                return;

            String pPath;
             GetPuzzlePath(userSignature, cardId, currentVersion, out pPath);

            GConfig pPuzzleState;
            GConfig.CreateConfig (pPath, out pPuzzleState, false, false);
			if (pPuzzleState!=null) 
			{
				pPuzzleState.WriteInt ("nPuzzles", nPuzzles, false);

				GConfig state=null;
				pPuzzleState.GetSection ("PuzzleState", out state, null, false, true);
				while (state != null) {
					String pDescription;
					state.GetString ("Description", out pDescription);
					if (pDescription != null && GSystem.GSystem.CompareStrings (pDescription, m_pDescription) == 0) {
						break;
					}
					state.NextSection (out state, true);
				}
				if (state == null) {
					pPuzzleState.CreateSection ("PuzzleState", out state);
				}

				if (state != null) {
					// The old Board is deleted before a new one is created, so rows are not
					// appended to a previous save.
					state.DeleteSection ("Board");
					state.WriteInt ("Mistakes", m_mistakeCount, false);
					state.WriteInt ("Hints", m_hintCount, false);
					state.WriteInt ("MistakeLimit", m_iMistakeLimit, false);
					state.WriteInt ("HintLimit", m_iHintLimit, false);
					state.WriteString ("Description", m_pDescription, false);

					GConfig board;
					state.CreateSection ("Board", out board);
					if (board != null) {
						// Each row is saved as a string of raw PuzzleCell chars, one entry per
						// row.
						for (int y = 0; y < m_height; y++) {
							char[] row=new char[m_width];
							for (int x = 0; x < m_width; x++) {
								row[x] = (char)GetValue (x, y);
							}
							board.AddString ("Row", new String(row));
						}
					}
				}


				pPuzzleState.Save(pPath, false);
			}
        }

        /// <summary>
        /// With version string A the folder is %data%/InAppProducts/A.data; with null it is the
        /// root itself.
        /// </summary>
        public static String GetPuzzleFolder(String currentVersion)
        {
            if (currentVersion != null)
            {
                return String.Format("{0}InAppProducts/{1}.data", GRIDDLER_STATE_ROOT_PATH, currentVersion);
            }
            return GRIDDLER_STATE_ROOT_PATH;
        }

        /// <summary>
        /// Always returns true. For user u, card c and version A the path is
        /// %data%/InAppProducts/A.data/u_c.xml.
        /// </summary>
        public static Boolean GetPuzzlePath(String userSignature, String cardId, String currentVersion, out String pDst)
        {

            pDst = String.Format("{0}/{1}_{2}.xml", GetPuzzleFolder(currentVersion), userSignature, cardId);


            return true;
        }


        /// <summary>
        /// Does nothing when CreateConfig does not return Ok for the file.
        /// </summary>
        public void LoadCurrentState(String userSignature, String cardId, String currentVersion)
        {
            String pPath;

            GetPuzzlePath(userSignature, cardId, currentVersion, out pPath);

            GConfig pPuzzleState;
            if (GConfig.CreateConfig(pPath, out pPuzzleState, true, false) == GResult.Ok)
            {
                LoadCurrentState(pPuzzleState);
            }
        }

        /// <summary>
        /// Matches saved sections by Description against the description loaded from the card set,
        /// so it must run after InternalLoadPuzzle. The first match replaces the board, limits and
        /// counters in FROM_CURRENT_STATE mode, keeps the animation, and sets m_inProgress. Without
        /// a match the puzzle is left unchanged.
        /// </summary>
        public void LoadCurrentState(GConfig pConfig)
        {

            Boolean fFind = false;
            GConfig v;

            //Open section <PuzzleState>
            if (pConfig.GetSection("PuzzleState", out v) == GResult.Ok)
            {


                do
                {
                    // Verify description
                    String pDescription;
                    v.GetString("Description", out pDescription);
                    if ((pDescription != null) && (GSystem.GSystem.CompareStrings(pDescription, m_pDescription) == 0))
                    {
                        InternalLoadPuzzle(v, LOAD_MODE.FROM_CURRENT_STATE);
                        m_inProgress = true;
                        fFind = true;
                    }
                } while (fFind == false && v.NextSection() == GResult.Ok);
            }
        }

        public GPuzzleAnimationInfo GetPuzzleAnimationInfo() 
        {
            return m_pAnimationInfo; 
        }

    }
}
