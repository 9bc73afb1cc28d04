/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML; it adds no behaviour
 * of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InputKit.Shared.Controls;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Account : ContentPage
    {
        public Account()
        {
            // Builds the XAML-declared controls, so any code touching named elements must come
            // after this call.
            InitializeComponent();
        }
    }
}
