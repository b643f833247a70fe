/*
 * Plain snapshot of a puzzle's size, limits, progress counts and animation settings, filled by
 * GriddlerPuzzle.CreatePuzzleInfo. Several getters are private, so outside code can read width,
 * height and limits only through the public fields.
 */
using System;

namespace Game
{
    class GPuzzleInfo
    {
        public String m_puzzleName;
        public Int32 m_width;
        public Int32 m_height;
        public Int32 m_iHints;
        public Int32 m_iMistakes;
        Int32 m_iTag;
        public Int32 m_iUncoveredCount;
        public Int32 m_iMovesCount;
        public Boolean m_inProgress;



        /// <summary>
        /// Holds the same object the puzzle owns, not a separate copy.
        /// </summary>
        GPuzzleAnimationInfo m_pAnimationInfo;

        public GPuzzleInfo()
        {
            m_iUncoveredCount = 0;
            m_iMovesCount = 0;
            m_puzzleName = "";
            m_pAnimationInfo = null;

        }
        /// <summary>
        /// Counts every uncovered cell, including empty ones and mistakes. A 5 by 5 puzzle
        /// therefore reports solved only at 25, which is stricter than GriddlerPuzzle.IsSolved,
        /// where only the filled cells must be uncovered.
        /// </summary>
        public Boolean IsSolved()
        {
            return GetUncoveredCount() == GetWidth() * GetHeight();
        }

        public void SetAnimationInfo(GPuzzleAnimationInfo pAnimationInfo) { m_pAnimationInfo = pAnimationInfo; }
        public GPuzzleAnimationInfo GetAnimationInfo() { return m_pAnimationInfo; }

        public String GetPuzzleName() { return m_puzzleName; }
        Int32 GetWidth() { return m_width; }
        Int32 GetHeight() { return m_height; }
        Int32 GetHintsLimit() { return m_iHints; }
        Int32 GetMistakesLimit() { return m_iMistakes; }
        Int32 GetTag() { return m_iTag; }
        Int32 GetUncoveredCount() { return m_iUncoveredCount; }
        public void SetUncoveredCount(Int32 uncoveredCount) { m_iUncoveredCount = uncoveredCount; }
        public void SetMovesCount(Int32 movesCount) { m_iMovesCount = movesCount; }
        public Int32 GetMovesCount() { return m_iMovesCount; }
        public void SetPuzzleName(String puzzleName) { m_puzzleName = puzzleName; }
        public void SetWidth(Int32 newWidth) { m_width = newWidth; }
        public void SetHeight(Int32 newHeight) { m_height = newHeight; }
        public void SetHintsLimit(Int32 newHintLimit) { m_iHints = newHintLimit; }
        public void SetMistakesLimit(Int32 newMistakeLimit) { m_iMistakes = newMistakeLimit; }
        public void SetTag(Int32 newTag) { m_iTag = newTag; }

    };
}
