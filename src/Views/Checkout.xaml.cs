/*
 * Checkout page that charges a given total for the stored cart. The constructor labels the pay
 * button and, for a zero total, hides every non-button child of the grid. A tap turns the card
 * fields into a Stripe token when the total is positive, posts it with the cart and user details
 * to Store/Pay, and on success clears the cart, reloads the user detail and shows the class list.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Stripe;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Checkout : ContentPage
    {
        private readonly double total;

       public Checkout(double amount)
        {
            total = amount;
            InitializeComponent();
            Title = "Checkout";
            PayButton.Text = total > 0 ? string.Format("Pay {0:C}", total) : "Complete Order";

            // The tolerance treats tiny floating-point residue as zero; a negative total is not
            // hidden here but still gets "Complete Order" and an empty token.
            var isFree = Math.Abs(total) < 0.000000001;
            if (isFree) 
            { 
                foreach (var child in Grid.Children)
                {
                    // Buttons stay visible so the pay button remains usable once the card fields
                    // are hidden.
                    if (child.GetType() == typeof(Button)) continue;
                    child.IsVisible = false;
                }
            }


        }
               
        async void PayButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Disabled while the request runs so repeated taps don't start a second one; every
                // path re-enables it at the end.
                PayButton.IsEnabled = false;
                var cardToken = total > 0 ? CreateStripeToken() : "";
                // Invariant culture keeps the decimal point, so 12.5 is sent as "12.5" whatever
                // the device locale.
                var data = "cartToken=" + Settings.Cart + "&token=" + cardToken + "&attending=-1&email=" + Uri.EscapeDataString(Settings.UserDetail.email) + "&cardholderName=" + Uri.EscapeDataString(Settings.UserDetail.first_name + " " + Settings.UserDetail.last_name) + "&total=" + total.ToString(CultureInfo.InvariantCulture) + "&comments=";

                var response = await Web.MakePostRequest(Settings.Url + "Store/Pay", data);

                // Success is judged only by the response text containing an id key.
                if (response.Contains("id\":"))
                {
                    Settings.Cart = null;

                    Settings.UserDetailString = await Web.GetUserDetail(Settings.UserId);

                    await DisplayAlert("Success!", "Your order has been successfully processed!", "Ok");
                    ((MasterDetailPage)Application.Current.MainPage).Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(ClassList)))
                    {
                        BarBackgroundColor = Color.FromHex("#6c1500")
                    };
                }
                else await DisplayAlert("Error", "Something went wrong with your order. Please try again later.", "Ok");

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // A cart that is still there was not paid for.
                if (Settings.Cart != null)
                    await DisplayAlert("Error", "Something went wrong with your order. Please try again later.", "Ok");
            }

            PayButton.IsEnabled = true;

        }

       

        private string CreateStripeToken() {

            StripeConfiguration.SetApiKey(Settings.StripePublicKey);
            // For "08/27", index 3 onward gives "27" and the first two characters give "08",
            // parsed to 27 and 8; other layouts throw, and the click handler catches that.
            var year = Expiration.Text.Substring(3);
            var month = Expiration.Text.Substring(0, 2);
            var options = new StripeTokenCreateOptions
            {
                Card = new StripeCreditCardOptions
                {
                    Number = CardNumber.Text,
                    ExpirationYear = Int32.Parse(year),
                    ExpirationMonth = Int32.Parse(month),
                    Cvc = Cvc.Text
                }
            };

            var tokenService = new StripeTokenService();
            var stripeToken = tokenService.Create(options);

            return stripeToken.Id;
        }

    }
}
