using Xamarin.Forms;

namespace GApp
{
    /// <summary>
    /// The page that shows the current window; its assembly holds the embedded skin.
    /// </summary>
    public class MainPage : ContentPage
    {
    }
}
