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
            Assert.Equal(new[] { "Home", "Store" }, session.Menu);
        }

        [Fact]
        public void SignedOutStartShowsTheServersOpenLocationsInTheMenu()
        {
            var session = new Session();
            Session.Until(() => session.Menu.Count == 6);
            Assert.Equal(new[] { "Home", "Store", "Downtown Studio", "Riverside Hall", "View Cart", "Log Out" }, session.Menu);
        }
    }
}
