namespace GSystem
{
    /// <summary>
    /// Hands out each value in 0..count-1 at most once, picked through GRandN, until all are used.
    /// </summary>
    class GPermutation
    {
        public GPermutation()
        {
            m_pTable = null;
            m_nUsed = 0;
        }
        /// <summary>
        /// Must run before Generate or Remove because m_pTable is null until then. A count of 0
        /// makes Generate return -1 at once.
        /// </summary>
        public void SetCount(int nPermutations)
        {
            //  Reset the list to all zeroes
            m_pTable = new bool[nPermutations];
            m_nUsed = 0;
            for (int i = 0; i < nPermutations; ++i)
            {
                m_pTable[i] = false; //  Not used
            }
        }
        /// <summary>
        /// Out-of-range values are ignored, and a value already used is counted only once. This
        /// keeps m_nUsed equal to the number of true entries.
        /// </summary>
        void Remove(int value)
        {
            //  Check that he passed a valid value
            if (value >= 0 && value < m_pTable.Length)
            {
                //  Only mark unmarked entries
                if (!m_pTable[value])
                {
                    m_pTable[value] = true; //  Used
                    m_nUsed++;
                }
            }
        }
        public int Generate()
        {
            //  Find the next not-in-use number
            //  Get a random number in the range to avoid in-use range
            if (m_nUsed < m_pTable.Length)
            {
                int i;
                int rand = GSystem.GRandN(m_pTable.Length - m_nUsed);
                for (i = 0; i < m_pTable.Length; ++i)
                {
                    if (!m_pTable[i])
                    {
                        // rand counts down over free slots only. With free slots 0, 2 and 4 and
                        // rand 1, slot 2 is returned.
                        if (--rand < 0)
                        {
                            //  Success, generating the value
                            m_pTable[i] = true; //  Used
                            m_nUsed++;
                            return i;
                        }
                    }
                }
            }
            return -1;  //  All executed
        }

        bool[] m_pTable;    //  This holds an entry for each of the possible values
                            //  FALSE indicates a slot that has NOT been used
        int m_nUsed;        //  Total useage
        //  so we can avoid indicies which have already been used
    }
}
