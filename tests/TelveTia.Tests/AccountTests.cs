/*
 * Drives whole account flows through the app with xUnit. Each test builds a Session, acts as a
 * user would (logging in, registering, choosing menu items, restarting) and then checks the page
 * shown and the values left in Settings. Session.Wait and Session.Until hold the test until an
 * asynchronous change lands, and Session.View finds a named control on a page. The theories pass
 * withServer as false to run a case with no server.
 */
using Xamarin.Forms;
using Xunit;

namespace TelveTia.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Polls through Session.Until until the Message label has text, so the caller reads the
        /// reply that arrives asynchronously rather than an empty label.
        /// </summary>
        static string Message(Page page)
        {
            var message = Session.View<Label>(page, "Message");
            Session.Until(() => message.Text != null);
            return message.Text;
        }

        [Fact]
        public void StudentLogsInToTheirUpcomingClasses()
        {
            var session = new Session();
            session.LogIn("sam@example.com", "salsa123");
            Assert.Equal("My Upcoming Classes", session.Wait<Views.ClassList>().Title);
            // The login must have stored id 4, the id this account receives.
            Assert.Equal(4, Settings.UserId);
        }

        [Fact]
        public void TeacherLogsInToTheirClassesAndHomeLeadsBackThere()
        {
            var session = new Session();
            session.LogIn("tomas@example.com", "teach123");
            session.Wait<Views.Teacher>();
            // Choosing Home from another page must return a teacher to the Teacher page rather
            // than to a class list.
            session.Choose("Store");
            session.Wait<Views.Store>();
            session.Choose("Home");
            session.Wait<Views.Teacher>();
        }

        /// <summary>
        /// The rows are a wrong password, no credentials at all, and correct credentials with no
        /// server; each must fail the same way.
        /// </summary>
        [Theory]
        [InlineData("sam@example.com", "salsa12", true)]
        [InlineData(null, null, true)]
        [InlineData("sam@example.com", "salsa123", false)]
        public void FailedLogInStaysOnLoginWithAMessage(string email, string password, bool withServer)
        {
            var session = new Session(withServer);
            session.LogIn(email, password);
            var login = session.Page;
            Assert.StartsWith("Failed to log in.", Message(login));
            Assert.Same(login, session.Page);
            // -1 is what UserId reads when the key is absent, so the failed attempt stored
            // nothing.
            Assert.Equal(-1, Settings.UserId);
        }

        /// <summary>
        /// Opens Register from the login page's first toolbar item, fills every field, taps Submit
        /// and returns the register page so callers can read its message. The third argument goes
        /// to ConfirmPassword, so a test can make the two passwords differ.
        /// </summary>
        static Page SignUp(Session session, string email, string password, string repeat)
        {
            var login = session.Wait<Views.Login>();
            ((IMenuItemController)login.ToolbarItems[0]).Activate();
            var register = session.Wait<Views.Register>();
            Session.View<Entry>(register, "Email").Text = email;
            Session.View<Entry>(register, "Password").Text = password;
            Session.View<Entry>(register, "ConfirmPassword").Text = repeat;
            Session.View<Entry>(register, "FirstName").Text = "Rosa";
            Session.View<Entry>(register, "LastName").Text = "Diaz";
            Session.Tap(Session.View<Button>(register, "Submit"));
            return register;
        }

        [Fact]
        public void NewStudentSignsUpAndLogsInAgainWithAPasswordOfSigns()
        {
            var session = new Session();
            // The password holds &, + and %, which change meaning in a form body unless encoded;
            // logging in again with it checks that it arrived intact.
            SignUp(session, "rosa@example.com", "p&ss+w%rd=1", "p&ss+w%rd=1");
            session.Wait<Views.Home>();
            // 6 is the new account's id; reading the same id after the second login shows that the
            // login found the registered account.
            Assert.Equal(6, Settings.UserId);

            session.Choose("Log Out");
            session.LogIn("rosa@example.com", "p&ss+w%rd=1");
            session.Wait<Views.ClassList>();
            Assert.Equal(6, Settings.UserId);
        }

        [Fact]
        public void SignUpWithPasswordsThatDifferSendsNothing()
        {
            var session = new Session();
            var register = SignUp(session, "rosa@example.com", "secret1", "secret2");
            Assert.Equal("Passwords don't match, please try again", Message(register));
            // Submit must be enabled again after the mismatch. The restart and failed login below
            // then show that no account was created with the first password.
            Assert.True(Session.View<Button>(register, "Submit").IsEnabled);
            session.Restart();
            session.LogIn("rosa@example.com", "secret1");
            Assert.StartsWith("Failed to log in.", Message(session.Page));
        }

        /// <summary>
        /// A registered email must fail with the server up, and a new email must fail with no
        /// server.
        /// </summary>
        [Theory]
        [InlineData("sam@example.com", true)]
        [InlineData("rosa@example.com", false)]
        public void SignUpWithAnEmailInUseOrWithoutServerFails(string email, bool withServer)
        {
            var session = new Session(withServer);
            var register = SignUp(session, email, "secret1", "secret1");
            Assert.StartsWith("Failed to register.", Message(register));
            Assert.Same(register, session.Page);
            Assert.Equal(-1, Settings.UserId);
        }

        [Fact]
        public void SignedOutEveryMenuItemOpensLoginAndClosesTheDrawer()
        {
            var session = new Session();
            var first = session.Page;
            // The drawer is opened first so the test can check that choosing an item closes it.
            session.Main.IsPresented = true;
            // While signed out, even a location item must lead to a new Login page instead of that
            // location.
            session.Choose("Riverside Hall");
            Assert.IsType<Views.Login>(session.Page);
            Assert.NotSame(first, session.Page);
            Assert.False(session.Main.IsPresented);
        }

        [Fact]
        public void SignedInMenuOpensLocationsStoreAndCart()
        {
            var session = new Session();
            session.LogIn("sam@example.com", "salsa123");
            session.Wait<Views.ClassList>();
            session.Main.IsPresented = true;
            session.Choose("Riverside Hall");
            Assert.Equal("Riverside Hall", session.Wait<Views.ClassList>().Title);
            // Choosing the location stores its id, 2 for Riverside Hall.
            Assert.Equal(2, Settings.CurrentLocation);
            Assert.False(session.Main.IsPresented);
            session.Choose("Home");
            Assert.Equal("My Upcoming Classes", session.Wait<Views.ClassList>().Title);
            // Home also greets the user by the first name from the stored details.
            Assert.Equal("Welcome Sam!", Session.View<Label>(session.Page, "UserName").Text);
            session.Choose("Store");
            session.Wait<Views.Store>();
            session.Choose("View Cart");
            session.Wait<Views.Cart>();
        }

        [Fact]
        public void RestartKeepsATeacherSignedInAndFetchesKioskPins()
        {
            var session = new Session();
            session.LogIn("tomas@example.com", "teach123");
            session.Wait<Views.Teacher>();
            // The test expects no kiosk pins right after login, and expects them to arrive after
            // the restart below.
            Assert.Null(Settings.KioskPins);

            session.Restart();
            // After the restart, the stored sign-in alone must open the Teacher page without a new
            // login.
            Assert.IsType<Views.Teacher>(session.Page);
            Session.Until(() => Settings.KioskPins != null);
            Assert.Equal("7306", Settings.KioskPins.Find(pin => pin.location_id == 2).token);
        }

        [Fact]
        public void RestartWithAStudentsIdButNotTheirDetailsOpensTheirClasses()
        {
            // Removing UserDetailString from the saved properties leaves the user id stored but
            // not the details, so the restart must open the classes from the id alone.
            var session = Session.Student();
            lock (Platform.Phone.SavedProperties)
                Platform.Phone.SavedProperties.Remove("UserDetailString");
            session.Restart();
            var classes = session.Wait<Views.ClassList>();
            Assert.Equal("My Upcoming Classes", classes.Title);
            // Picks the class row whose first text is the given title; the class detail page must
            // open for it.
            Session.Select(classes, "LocationClasses", row => Platform.Phone.Texts(row)[0] == "Salsa Beginners @ Downtown Studio");
            session.Wait<Views.ClassDetail>();
        }

        [Fact]
        public void LogOutShowsLoginNowAndAfterARestart()
        {
            var session = new Session();
            session.LogIn("sam@example.com", "salsa123");
            session.Wait<Views.ClassList>();
            session.Choose("Log Out");
            Assert.IsType<Views.Login>(session.Page);
            // Logging out resets the stored id to -1 at once, and the restart below must still
            // show Login, so the signed-out state persisted.
            Assert.Equal(-1, Settings.UserId);

            session.Restart();
            Assert.IsType<Views.Login>(session.Page);
        }
    }
}
