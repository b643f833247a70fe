using Xamarin.Forms;

namespace GApp
{
    /// <summary>
    /// The application: starts the game and shows each of its windows on the main page.
    /// </summary>
    public class App : Application
    {
        // The screen width in pixels; touch tolerances are scaled by it.
        public static int m_deviceWidth;

        Game.Game m_game;

        public App()
        {
            MainPage = new MainPage();
            m_game = new Game.Game();
            m_game.Start(new GSystem.GApplication(this));
        }

        public void SetWindow(GSystem.GWindow pWindow)
        {
            ((MainPage)MainPage).Content = pWindow.m_contentPage;
        }

        protected override void OnSleep()
        {
            m_game.PauseGame();
        }

        protected override void OnResume()
        {
            m_game.ResumeGame();
        }
    }
}
