/*
 * Defines the GSystem enums for fonts, in-app errors and flags, licensing, results, text layout,
 * touch, windows and game objects, plus small classes that rename some of their values.
 * GInAppFlags, GameObjectFlag and GameSpriteFlags hold distinct powers of two, so their members
 * can be combined with bitwise OR and tested with AND. GameObjectFlags, GObject.Flags and
 * GPath.Type copy values from GameObjectFlag and GameSpriteFlags, so renumbering those two enums
 * changes the copies as well.
 */
namespace GSystem
{
    public enum GFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        /// <summary>
        /// BoldItalic is Bold | Italic: 1 | 2 = 3.
        /// </summary>
        BoldItalic = 3,
    }

    public enum GInAppErrors
    {
        /// <summary>
        /// None sits at -1, below the error codes that run from 0 to 19, and stands for no error.
        /// </summary>
        None = -1,
        Iap_BillingUnavailable = 0,
        DeveloperError = 1,
        ItemUnavailable = 2,
        GeneralError = 3,
        UserCancelled = 4,
        AppStoreUnavailable = 5,
        PaymentNotAllowed = 6,
        PaymentInvalid = 7,
        InvalidProduct = 8,
        ProductRequestFailed = 9,
        RestoreFailed = 10,
        ServiceUnavailable = 11,
        AlreadyOwned = 12,
        NotOwned = 13,
        Unknown = 14,
        NullReturned = 15,
        UnknownException = 16,
        NetworkError = 17,
        ServerError = 18,
        PaymentPending = 19,
    }

    public enum GInAppFlags
    {
        Unused = 1,
        Zoo = 2,
        Test = 4,
        Jurassic = 8,
        Free = 16,
        FreeMessage = 32,
        PaidMessage = 64,
    }

    internal enum GInAppStatus
    {
        /// <summary>
        /// None is 0 with no bits set; Owned, Allow and Deny are the single bits 1, 2 and 4.
        /// </summary>
        None = 0,
        Owned = 1,
        Allow = 2,
        Deny = 4,
    }

    internal enum GInputDevice
    {
        Touch = 0,
        Mouse = 1,
        Pen = 2,
    }

    internal enum GLicenseDownload
    {
        Check = 0,
        Register = 1,
    }

    public enum GLicenseResult
    {
        Error = -1,
        NotLicensed = 0,
        Licensed = 1,
        Check = 2,
    }

    public enum GResult
    {
        Ok = 0,
        False = 1,
        /// <summary>
        /// Ok (0) and False (1) are the only non-negative results; every other member is negative,
        /// from Fail at -1 to Busy at -5.
        /// </summary>
        Fail = -1,
        NoObject = -2,
        InvalidArg = -3,
        Cancelled = -4,
        Busy = -5,
    }

    public enum GTextFlags
    {
        /// <summary>
        /// AlignHorz (15) masks the low four bits that hold the horizontal alignment; WordWrap (16)
        /// lies above the mask, so AlignRight | WordWrap = 18 and 18 &amp; AlignHorz = 2, which is
        /// AlignRight.
        /// </summary>
        AlignHorz = 15,
        AlignLeft = 0,
        AlignCenter = 1,
        AlignRight = 2,
        WordWrap = 16,
    }

    public enum GTouchAction
    {
        Down = 0,
        Up = 1,
        Move = 2,
    }

    public enum GWindowType
    {
        TopLevel = 0,
        TableCell = 1,
        Contents = 2,
        /// <summary>
        /// Count (3) equals the number of window types listed before it.
        /// </summary>
        Count = 3,
    }

    internal enum GameEngineState
    {
        Run = 0,
        Suspend = 1,
        Suspended = 2,
    }

    public enum GameObjectEventType
    {
        AnimationComplete = 0,
        Timer = 1,
        ImageCycled = 2,
        TouchBegin = 3,
        TouchEnd = 4,
        Moved = 5,
    }

    internal enum GameObjectFlag
    {
        Selectable = 1,
        Moveable = 2,
        ShowSelected = 4,
        Dragable = 8,
        Reposition = 16,
        IsButton = 32,
        Hide = 64,
    }

    // The object flag bits of GameObjectFlag under the names the engine and the game read them by.
    internal static class GameObjectFlags
    {
        public const uint Selectable = (uint)GameObjectFlag.Selectable;
        /// <summary>
        /// ShowRect takes the ShowSelected bit (4) and DragCopy takes the Dragable bit (8).
        /// </summary>
        public const uint ShowRect = (uint)GameObjectFlag.ShowSelected;
        public const uint DragCopy = (uint)GameObjectFlag.Dragable;
        public const uint Hidden = (uint)GameObjectFlag.Hide;
    }

    internal static class GObject
    {
        public enum Flags
        {
            Selectable = (int)GameObjectFlag.Selectable,
            /// <summary>
            /// Enabled shares bit 2 with GameObjectFlag.Moveable, and NoScale (128) lies above the
            /// largest GameObjectFlag bit, Hide at 64.
            /// </summary>
            Enabled = (int)GameObjectFlag.Moveable,
            NoScale = 128,
        }
    }

    // Sprite path flags (GameSpriteFlags) as SetPath takes them.
    internal static class GPath
    {
        public enum Type
        {
            None = 0,
            Stay = (int)GameSpriteFlags.Repeat,
        }
    }

    public enum GameObjectType
    {
        Unknown = 0,
        Sprite = 1,
        Text = 2,
        Group = 3,
    }

    public enum GamePaint
    {
        Background = 1,
        Objects = 2,
        All = 3,
    }

    internal enum GameSpriteFlags
    {
        Repeat = 1,
        Jump = 2,
        CopyPath = 4,
        Hide = 8,
    }

    internal enum GameTextFlags
    {
        ParseWords = 1,
    }

    internal struct VelocitySample
    {
        public GPoint m_org;
        public float m_time;
    }
}
