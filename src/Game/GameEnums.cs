/*
 * Defines the game's enums: dialog message ids, paint modes and cell states, painting and trigger
 * modes, window ids, and Ids, the single table of control, message, timer and event ids. Ids
 * copies its values from MessageId, TimerId, PainterEvent and the page Id enums, so renumbering a
 * source renumbers the Ids member, and any two sources that share a number give equal Ids members.
 * Three members, PlayBack (901), PlayPrompt (1401) and OptionsPrompt (1402), are plain literals
 * instead.
 */
namespace Game
{
    internal enum MessageId
    {
        Error = 0,
        CreateUser = 1,
        RunTutorial = 2,
        Restart = 3,
        AskToRegister = 4,
        DeleteUser = 5,
        OptionsBack = 6,
        DontShowScrollMsg = 7,
        CancelDownload = 8,
        RefreshMsg = 9,
        DeleteGame = 10,
        DisplayImage = 11,
        UnlockPuzzle = 12,
        SetPhoneMode = 13,
    }

    internal enum PaintMode
    {
        Normal = 0,
        Brush = 1,
        Hammer = 2,
    }

    internal enum PaintState
    {
        /// <summary>
        /// Error (-1) lies outside the cell states 0 to 2.
        /// </summary>
        Error = -1,
        Clear = 0,
        Marked = 1,
        Temp = 2,
    }

    public enum PainterEvent
    {
        /// <summary>
        /// Ids.OversizeMessage reuses this 5000 value.
        /// </summary>
        Scrolling = 5000,
    }

    internal enum PaintingMode
    {
        None = 0,
        Game = 1,
        Solved = 2,
        Painting = 3,
        Loading = 4,
    }

    internal enum TimerId
    {
        /// <summary>
        /// Ids.Timer reuses this 1000 value.
        /// </summary>
        Animation = 1000,
    }

    internal enum TriggerType
    {
        None = 0,
        Click = 1,
        ButtonClick = 2,
        Select = 3,
        Revealed = 4,
        Solved = 5,
    }

    public enum WindowId
    {
        /// <summary>
        /// Invalid (-1) and Unknown (0) come before the real windows, numbered 1 to 17.
        /// </summary>
        Invalid = -1,
        Unknown = 0,
        Main = 1,
        MainSnapped = 2,
        Play = 3,
        SelectPuzzle = 4,
        ChoosePlayer = 5,
        Painting = 6,
        Phone = 7,
        CreateFirstPlayer = 8,
        Register = 9,
        Options = 10,
        Help = 11,
        PlayAnimate = 12,
        ChooseSize = 13,
        DownloadSkin = 14,
        MyGames = 15,
        Map = 16,
        Language = 17,
    }

    // Control, message, timer and event ids of the game; a control id is the number of the page
    // Id enum member of the same name, but for Exit and OptionsBack: Exit's handler saves the puzzle
    // and leaves the tutorial, so it is the puzzle's Back, and OptionsBack (to the Map in a map set,
    // else Main) is the painting's Exit. No control carries PlayBack.
    internal enum Ids
    {
        /// <summary>
        /// Message ids under new names: ChangeSizeConfirm carries MessageId.OptionsBack (6),
        /// OversizeNoShowAgain carries MessageId.DontShowScrollMsg (7) and DownloadQuery carries
        /// MessageId.CancelDownload (8).
        /// </summary>
        TutorialRun = (int)MessageId.RunTutorial,
        RestartConfirm = (int)MessageId.Restart,
        ChangeSizeConfirm = (int)MessageId.OptionsBack,
        OversizeNoShowAgain = (int)MessageId.DontShowScrollMsg,
        DownloadQuery = (int)MessageId.CancelDownload,
        ImageMessage = (int)MessageId.DisplayImage,
        TogglePhone = (int)MessageId.SetPhoneMode,
        Play = (int)MainPage.Id.Play,
        Help = (int)MainPage.Id.Help,
        Register = (int)MainPage.Id.Register,
        Options = (int)MainPage.Id.Options,
        ChoosePlayer = (int)MainPage.Id.ChoosePlayer,
        MyGames = (int)MainPage.Id.MyGames,
        PlayBack = 901,
        PlayPuzzle = (int)PlayPage.Id.Puzzle,
        /// <summary>
        /// Brush and Hammer take the play page's Filled and Empty buttons; they match
        /// PaintMode.Brush and PaintMode.Hammer by name only, not by number.
        /// </summary>
        Brush = (int)PlayPage.Id.Filled,
        Hammer = (int)PlayPage.Id.Empty,
        Clear = (int)PlayPage.Id.Clear,
        Hint = (int)PlayPage.Id.Hint,
        ZoomIn = (int)PlayPage.Id.ZoomIn,
        ZoomOut = (int)PlayPage.Id.ZoomOut,
        ShowVert = (int)PlayPage.Id.ShowVert,
        ShowHorz = (int)PlayPage.Id.ShowHorz,
        Restart = (int)PlayPage.Id.Restart,
        PrevPainting = (int)PlayPage.Id.PrevPainting,
        NextPainting = (int)PlayPage.Id.NextPainting,
        Exit = (int)PlayPage.Id.Back,
        OptionsPlay = (int)PlayPage.Id.Settings,
        PlayerListTable = (int)ChoosePlayerPage.Id.PlayerList,
        UserName = (int)ChoosePlayerPage.Id.UserNameEdit,
        OkChoosePlayer = (int)ChoosePlayerPage.Id.CreateUser,
        DeleteUser = (int)ChoosePlayerPage.Id.DeleteUser,
        CreateFirstPlayer = (int)CreateFirstPlayPage.Id.CreateUser,
        RegisterBack = (int)RegisterPage.Id.Back,
        RegisterProcess = (int)RegisterPage.Id.Register,
        OptionsDone = (int)OptionsPage.Id.Back,
        OptionsBack = (int)PlayPage.Id.Exit,
        OptionsRestart = (int)OptionsPage.Id.Tutorial,
        SoundSlider = (int)OptionsPage.Id.Sound,
        IgnoreErrors = (int)OptionsPage.Id.IgnoreErrors,
        Use5x5 = (int)OptionsPage.Id.Use5x5,
        Use10x10 = (int)OptionsPage.Id.Use10x10,
        Use15x15 = (int)OptionsPage.Id.Use15x15,
        Use20x20 = (int)OptionsPage.Id.Use20x20,
        Use25x25 = (int)OptionsPage.Id.Use25x25,
        Phone = (int)OptionsPage.Id.Phone,
        LargeFont = (int)OptionsPage.Id.LargeFont,
        HelpBack = (int)HelpPage.Id.Back,
        HelpClose = (int)HelpPage.Id.Close,
        Map = (int)MapPage.Id.Map,
        OptionsBackMap = (int)MapPage.Id.Exit,
        OptionsMap = (int)MapPage.Id.Settings,
        /// <summary>
        /// Ids names four choose-size buttons, 5x5 to 20x20, while it names five options-page
        /// sizes, up to 25x25.
        /// </summary>
        Use5x5Restart = (int)ChooseSizePage.Id.Use5x5,
        Use10x10Restart = (int)ChooseSizePage.Id.Use10x10,
        Use15x15Restart = (int)ChooseSizePage.Id.Use15x15,
        Use20x20Restart = (int)ChooseSizePage.Id.Use20x20,
        Timer = (int)TimerId.Animation,
        PlayPrompt = 1401,
        OptionsPrompt = 1402,
        /// <summary>
        /// OversizeMessage is PainterEvent.Scrolling (5000), while OversizeNoShowAgain above is the
        /// message id 7.
        /// </summary>
        OversizeMessage = (int)PainterEvent.Scrolling,
    }
}
