/*
 * Declares the touch event handler signature and the kinds of touch action it reports.
 */
namespace TouchTracking
{
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public enum TouchActionType
    {
        Entered = 0,
        Pressed = 1,
        Moved = 2,
        Released = 3,
        Exited = 4,
        Cancelled = 5,
    }
}
