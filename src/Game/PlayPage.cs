/*
 * Holds typed references to the play window's controls. Connect looks up each field's control by
 * its ID in Id and casts it to a custom control, a button or a label. The puzzle board is a
 * GCustomControl, while the hint and mistake counters are labels.
 */
using GSystem;

namespace Game
{
    public class PlayPage : IGControlManager
    {
        // IDs for controls.
        public enum Id
        {
            Puzzle = 201,
            Back = 200,
            Filled = 300,
            Empty = 301,
            Clear = 302,
            Hint = 303,
            Restart = 590,
            /// <summary>
            /// The lower-case hints and mistakes IDs name labels, not the Hint button, whose ID is
            /// 303.
            /// </summary>
            hints = 5001,
            mistakes = 5002,
            TutorialButtonOK = 10001,
            PrevPainting = 1200,
            NextPainting = 1202,
            Exit = 1203,
            Settings = 1204,
            /// <summary>
            /// AdTime and BestContradict have IDs but no field, and Connect does not look them up.
            /// </summary>
            AdTime = 5003,
            /// <summary>
            /// The solver and contradiction IDs form the 9000 block; each of them except
            /// BestContradict is bound to a button field.
            /// </summary>
            SolveNext = 9000,
            SolveAll = 9001,
            StepContradict = 9002,
            SolveContradict = 9003,
            NextContradict = 9004,
            BestContradict = 9005,
            ZoomOut = 321,
            ZoomIn = 320,
            ShowVert = 322,
            ShowHorz = 323,
        };

        // Objects representing controls.
        public GCustomControl m_Puzzle;
        public GButton m_Back;
        public GButton m_Filled;
        public GButton m_Empty;
        public GButton m_Clear;
        public GButton m_Hint;
        public GButton m_Restart;
        public GLabel m_hints;
        public GLabel m_mistakes;
        public GButton m_TutorialButtonOK;
        public GButton m_PrevPainting;
        public GButton m_NextPainting;
        public GButton m_Exit;
        public GButton m_Settings;

        public GButton m_SolveNext;
        public GButton m_SolveAll;
        public GButton m_StepContradict;
        public GButton m_SolveContradict;
        public GButton m_NextContradict;
        public GButton m_ZoomOut;
        public GButton m_ZoomIn;

        public GButton m_ShowVert;
        public GButton m_ShowHorz;

        public void Connect(GWindow pWindow)
        {
            // Only m_Puzzle is cast to GCustomControl; a control of another type under ID 201
            // leaves it null.
            m_Puzzle = pWindow.FindControl((int)Id.Puzzle) as GCustomControl;
            m_Back = pWindow.FindControl((int)Id.Back) as GButton;
            m_Filled = pWindow.FindControl((int)Id.Filled) as GButton;
            m_Empty = pWindow.FindControl((int)Id.Empty) as GButton;
            m_Clear = pWindow.FindControl((int)Id.Clear) as GButton;
            m_Hint = pWindow.FindControl((int)Id.Hint) as GButton;

            m_Restart = pWindow.FindControl((int)Id.Restart) as GButton;
            m_TutorialButtonOK = pWindow.FindControl((int)Id.TutorialButtonOK) as GButton;
            m_PrevPainting = pWindow.FindControl((int)Id.PrevPainting) as GButton;
            m_NextPainting = pWindow.FindControl((int)Id.NextPainting) as GButton;
            m_Exit = pWindow.FindControl((int)Id.Exit) as GButton;
            m_Settings = pWindow.FindControl((int)Id.Settings) as GButton;
            m_SolveNext = pWindow.FindControl((int)Id.SolveNext) as GButton;
            m_SolveAll = pWindow.FindControl((int)Id.SolveAll) as GButton;
            m_StepContradict = pWindow.FindControl((int)Id.StepContradict) as GButton;
            m_SolveContradict = pWindow.FindControl((int)Id.SolveContradict) as GButton;
            m_NextContradict = pWindow.FindControl((int)Id.NextContradict) as GButton;
            m_ZoomOut = pWindow.FindControl((int)Id.ZoomOut) as GButton;
            m_ZoomIn = pWindow.FindControl((int)Id.ZoomIn) as GButton;

            m_ShowVert = pWindow.FindControl((int)Id.ShowVert) as GButton;
            m_ShowHorz = pWindow.FindControl((int)Id.ShowHorz) as GButton;
            // The two labels are bound last; their fields stay null when the window has no control
            // with those IDs.
            m_hints = pWindow.FindControl((int)Id.hints) as GLabel;
            m_mistakes = pWindow.FindControl((int)Id.mistakes) as GLabel;
        }
    }
}
