/*
 * Handles sign-in: posts the email and password as a form body, stores the returned user id, admin
 * flag and detail string in Settings, then picks the detail pane of the master-detail page by
 * role. A rejection reply, an exception or a reply that cannot be parsed all fall through to the
 * shared error message and re-enable the Submit button.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
        }

        void OnSignUpButtonClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Register());
        }


        async void OnLoginButtonClicked(object sender, EventArgs e)
        {

            // Stays disabled for the whole request so repeated taps cannot start parallel logins;
            // only the failure path below turns it back on.
            Button button = this.Content.FindByName<Button>("Submit");
            button.IsEnabled = false;
            try
            {
                // Empty fields are sent as empty strings, and escaping keeps characters such as &
                // or = in a password from splitting the form body.
                string content = await Web.MakePostRequest(Settings.Url + "Account/SubmitLogin", "email=" + Uri.EscapeDataString(Email.Text ?? "") + "&password=" + Uri.EscapeDataString(Password.Text ?? ""));

                // The server reports rejection with this text, not a status, so any other reply is
                // parsed as user JSON.
                if (!content.Contains("Email or Password are incorrect."))
                {
                    UserPassword user = JsonConvert.DeserializeObject<UserPassword>(content);

                    Settings.UserId = user.id;
                    Settings.Admin = user.admin;
                    Settings.UserDetailString = await Web.GetUserDetail(user.id);
                    (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new Home());
               
                    // An id of -1 sends the user back to Login, a teacher flag of 1 opens Teacher,
                    // and every other case, including a missing user detail, opens ClassList.
                    if (user.id == -1)
                        (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new Login());
                    else if (Settings.UserDetail == null)
                    {
                        (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new ClassList());
                    }
                    else if (Settings.UserDetail?.teacher == 1)
                        (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new Teacher());
                    else (Application.Current.MainPage as MasterDetailPage).Detail = new NavigationPage(new ClassList()); // Admins and Parent should see the ClassList
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // Reached on rejection or exception, because the success path returns above.
            Label message = this.Content.FindByName<Label>("Message");
            message.Text = "Failed to log in. Please check your email and password and try again.";
            button.IsEnabled = true;


        }
    }
}
