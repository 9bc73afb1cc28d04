// Stand-in for the Acr.UserDialogs package, which no registry here serves: shows the message as
// an alert of the application's main page.
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public void Alert(string message)
        {
            Application.Current?.MainPage?.DisplayAlert(null, message, "OK");
        }
    }
}
