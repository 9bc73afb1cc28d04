/*
 * Start-up tests: what the app shows before anyone logs in, with and without a server, and how
 * pages behave when the network drops. They share no state and each starts its own Session.
 */
using Platform;
using Xamarin.Forms;
using Xunit;

namespace TelveTia.Tests
{
    public class StartTests
    {
        [Fact]
        public void SignedOutStartWithoutServerShowsLoginAndHomeAndStore()
        {
            var session = new Session(withServer: false);
            Assert.IsType<Views.Login>(session.Page);
            // With no server only Home and Store are in the menu and the login page shows.
            Assert.Equal(new[] { "Home", "Store" }, session.Menu);
        }

        [Fact]
        public void SignedOutStartShowsTheServersOpenLocationsInTheMenu()
        {
            var session = new Session();
            // The locations and the other entries arrive after start-up, so the test waits until
            // the menu holds all six.
            Session.Until(() => session.Menu.Count == 6);
            Assert.Equal(new[] { "Home", "Store", "Downtown Studio", "Riverside Hall", "View Cart", "Log Out" }, session.Menu);
        }

        [Fact]
        public void PagesOpenedWithoutNetworkStayEmptyAndTheAppGoesOn()
        {
            var session = new Session();
            session.LogIn("tomas@example.com", "teach123");
            session.Wait<Views.Teacher>();
            // Each page opened offline still loads and navigation goes on.
            session.Network(false);
            session.Choose("Store");
            var store = session.Wait<Views.Store>();
            session.Choose("Downtown Studio");
            session.Wait<Views.ClassList>();
            session.Choose("Home");
            session.Wait<Views.Teacher>();

            session.Network(true);
            session.Choose("Store");
            // The store opened online lists its three categories, while the store page opened
            // offline keeps an empty list.
            Session.Rows(session.Wait<Views.Store>(), "ProductCategories", 3);
            Assert.Empty(Phone.Rows(Session.View<ListView>(store, "ProductCategories")));
        }
    }
}
