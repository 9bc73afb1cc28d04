/*
 * Blank page built only from its compiled XAML; Login shows it first after a successful sign-in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Home : ContentPage
    {
        public Home()
        {
            InitializeComponent();
        }
    }
}
