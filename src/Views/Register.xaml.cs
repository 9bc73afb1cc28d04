/*
 * Registers a user: checks that the passwords match, posts the URL-encoded form fields to the
 * server, and on a "Success" reply carrying an id, stores the id and the fetched user details in
 * Settings and shows Home as the detail page. Otherwise it shows a failure message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Register : ContentPage
    {
        public Register()
        {
            InitializeComponent();
        }

        void OnLogInButtonClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Login());            
        }

        async void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            var message = Content.FindByName<Label>("Message");
            if(Password.Text != ConfirmPassword.Text)
            {
                message.Text = "Passwords don't match, please try again";
                return;
            }

            var submit = Content.FindByName<Button>("Submit");
            // Disabled during the request to block duplicate submissions, and re-enabled only on
            // failure.
            submit.IsEnabled = false;

            // Null fields become empty values.
            string postString = "email=" + Uri.EscapeDataString(Email.Text ?? "") + "&password=" + Uri.EscapeDataString(Password.Text ?? "") + "&first_name=" + Uri.EscapeDataString(FirstName.Text ?? "") + "&last_name=" + Uri.EscapeDataString(LastName.Text ?? "");
            
            try
            {
                var response = await Web.MakePostRequest(Settings.Url + "Account/SubmitRegister", postString);
                if (response.Contains("Success"))
                {               
                    int id;
                    // Parses the text after the first colon, so "Success: 42" gives 42; without a
                    // colon the whole reply is parsed and fails.
                    if (int.TryParse(response.Substring(response.IndexOf(":") + 1).Trim(), out id))
                    {
                        Settings.UserId = id;
                        Settings.UserDetailString = await Web.GetUserDetail(id);
                        ((MasterDetailPage)Application.Current.MainPage).Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(Home)));
                        return;
                    }                
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // Reached on exceptions, replies without "Success", or an id that won't parse.
            message.Text = "Failed to register. Please check your information and try again.";
            submit.IsEnabled = true;
        }
    }
}
