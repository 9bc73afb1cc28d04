/*
 * Signs out when opened: it sets the user id to -1, the value Login also routes back to Login, and
 * replaces the detail pane with Login.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Logout : ContentPage
    {
        public Logout()
        {
            InitializeComponent();
            Settings.UserId = -1;

            (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new Login());

        }
    }
}
