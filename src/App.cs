using Xamarin.Forms;

namespace TelveTia
{
    /// <summary>
    /// The application that each platform loads; Settings.Url must be set before it is created.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new Main();
        }
    }
}
