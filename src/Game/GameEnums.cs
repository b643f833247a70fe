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
        Error = -1,
        Clear = 0,
        Marked = 1,
        Temp = 2,
    }

    public enum PainterEvent
    {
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
}
