/*
 * Store tests: browsing categories and products, adding to the cart, changing quantities, promo
 * codes and checkout with or without a card. Sessions start as a student; cart and checkout tests
 * reach the cart through session.AddToCart. Settings.Cart holds the cart token, and
 * Stripe.StripeTokenService.ApproveCards decides whether a card is declined.
 */
using System.Linq;
using Platform;
using Xamarin.Forms;
using Xunit;

namespace TelveTia.Tests
{
    public class StoreTests
    {
        static string Text(Page page, string label) => Session.View<Label>(page, label).Text;

        static void Apply(Page cart, string code)
        {
            // The code is typed into the entry before the tap, so the tap applies that code.
            Session.View<Entry>(cart, "PromoCode").Text = code;
            Session.Tap(Session.View<Button>(cart, "ApplyPromo"));
        }

        [Fact]
        public void StoreListsTheSellableCategoriesThatHaveProducts()
        {
            var session = Session.Student();
            session.Choose("Store");
            var store = session.Wait<Views.Store>();
            Assert.Equal(new[] { "Backstage Pass", "Class Credits", "Apparel" }, Session.Rows(store, "ProductCategories", 3).Select(row => Phone.Texts(row)[0]));
        }

        [Fact]
        public void ProductsShowTheirPriceAndARecurringOnePerMonth()
        {
            var session = Session.Student();
            session.Choose("Store");
            var store = session.Wait<Views.Store>();
            Session.Select(store, "ProductCategories", row => Phone.Texts(row)[0] == "Class Credits");
            var credits = session.Wait<Views.ProductList>();
            Assert.Equal("Class Credits", credits.Title);
            // Each row's texts are joined, so the name and price must be separate texts in order.
            Assert.Equal(new[] { "Single Class Credit $25.00", "Four Class Credits $90.00" }, Session.Rows(credits, "Product", 2).Select(row => string.Join(" ", Phone.Texts(row))));

            // Selecting from the earlier store page opens a new product list, so the test waits
            // for the page to change before reading it.
            Session.Select(store, "ProductCategories", row => Phone.Texts(row)[0] == "Backstage Pass");
            Session.Until(() => session.Page != credits);
            // A recurring product shows its price per month.
            Assert.Equal("Backstage Pass $89.00/month", string.Join(" ", Phone.Texts(Session.Rows(session.Page, "Product")[0])));
        }

        [Fact]
        public void AddToCartMakesOneCartAndAsksWhereToGoNext()
        {
            var session = Session.Student();
            session.Choose("Store");
            Session.Select(session.Wait<Views.Store>(), "ProductCategories", row => Phone.Texts(row)[0] == "Class Credits");
            var products = session.Wait<Views.ProductList>();
            var add = Session.Find<Button>(Session.Rows(products, "Product")[0]);

            // Declining the question after adding keeps the product list open; the first add
            // creates the cart token.
            session.Answer = title => false;
            Session.Tap(add);
            Session.Until(() => session.Alerts.Count == 1);
            Assert.StartsWith("Success!: Successfully added to cart.", session.Alerts[0]);
            Assert.Same(products, session.Page);
            var token = Settings.Cart;
            Assert.NotNull(token);

            // Accepting opens the cart; the token stays the same, and the second add of the same
            // product raises its quantity to 2 on one line, 2 × $25.00 = $50.00.
            session.Answer = title => true;
            Session.Tap(add);
            var cart = session.Wait<Views.Cart>();
            Assert.Equal(token, Settings.Cart);
            var line = Session.Rows(cart, "CartItems").Single();
            Assert.Equal(new[] { "Single Class Credit", "$50.00" }, Phone.Texts(line));
            Assert.Equal("2", Session.Find<Entry>(line).Text);
        }

        [Fact]
        public void CartQuantitiesUpdateLinesAndTotalsAndZeroEmptiesTheCart()
        {
            var session = Session.Student();
            var cart = session.AddToCart("Class Credits", "Single Class Credit");
            // One credit at $25.00 gives that subtotal, no discount and the same total.
            Assert.Equal(new[] { "$25.00", "$0.00", "$25.00" }, new[] { Text(cart, "SubTotal"), Text(cart, "Discount"), Text(cart, "GrandTotal") });

            var quantity = Session.Find<Entry>(Session.Rows(cart, "CartItems")[0]);
            // The quantity is set between Focus and Unfocus, as typing would do; 3 × $25.00 =
            // $75.00 once the line updates.
            quantity.Focus();
            quantity.Text = "3";
            quantity.Unfocus();
            Session.Until(() => Phone.Texts(Session.Rows(cart, "CartItems")[0]).SequenceEqual(new[] { "Single Class Credit", "$75.00" }));
            Assert.Equal("$75.00", Text(cart, "GrandTotal"));

            // The entry is looked up again from the current first row before the second edit.
            quantity = Session.Find<Entry>(Session.Rows(cart, "CartItems")[0]);
            quantity.Focus();
            // A quantity of 0 removes the line, and both totals fall to $0.00.
            quantity.Text = "0";
            quantity.Unfocus();
            Session.Until(() => Phone.Rows(Session.View<ListView>(cart, "CartItems")).Count == 0);
            Assert.Equal(new[] { "$0.00", "$0.00" }, new[] { Text(cart, "SubTotal"), Text(cart, "GrandTotal") });
        }

        [Fact]
        public void APromoCodeLowersTheTotalUntilItIsRemoved()
        {
            var session = Session.Student();
            var cart = session.AddToCart("Class Credits", "Four Class Credits");
            Apply(cart, "NOPE");
            // The first alert is from adding to the cart, so the invalid code is the second alert.
            Session.Until(() => session.Alerts.Count == 2);
            Assert.StartsWith("Error: You have entered an invalid promo code.", session.Alerts[1]);

            Apply(cart, "WELCOME10");
            // WELCOME10 takes $10.00 off $90.00, giving $80.00, and the apply button hides while a
            // code is applied.
            Session.Until(() => Text(cart, "GrandTotal") == "$80.00");
            Assert.Equal(new[] { "Applied Promo: WELCOME10", "$10.00" }, new[] { Text(cart, "AppliedPromo"), Text(cart, "Discount") });
            Assert.True(Session.View<Label>(cart, "AppliedPromo").IsVisible);
            Assert.False(Session.View<Button>(cart, "ApplyPromo").IsVisible);

            // Removing the code brings the apply button back and restores the full total.
            Session.Tap(Session.View<Button>(cart, "RemovePromo"));
            Session.Until(() => Session.View<Button>(cart, "ApplyPromo").IsVisible);
            Assert.Equal(new[] { "$0.00", "$90.00" }, new[] { Text(cart, "Discount"), Text(cart, "GrandTotal") });
        }

        [Fact]
        public void AFreeOrderCompletesWithoutACard()
        {
            var session = Session.Student();
            var cart = session.AddToCart("Apparel", "Studio T-Shirt");
            Apply(cart, "FREESHIRT");
            // FREESHIRT brings the total to $0.00, so checkout asks for no card and the button
            // reads Complete Order.
            Session.Until(() => Text(cart, "GrandTotal") == "$0.00");
            Session.Tap(Session.View<Button>(cart, "Checkout"));
            var checkout = session.Wait<Views.Checkout>();
            Assert.Equal("Complete Order", Session.View<Button>(checkout, "PayButton").Text);
            Assert.False(Session.View<Entry>(checkout, "CardNumber").IsVisible);

            Session.Tap(Session.View<Button>(checkout, "PayButton"));
            session.Wait<Views.ClassList>();
            Assert.Equal("Success!: Your order has been successfully processed!", session.Alerts.Last());
            // A completed order clears the cart token.
            Assert.Null(Settings.Cart);
        }

        [Fact]
        public void ACardIsDeclinedUnlessTheTestApprovesItAndThenTheCreditsShow()
        {
            var session = Session.Student();
            Session.Tap(Session.View<Button>(session.AddToCart("Class Credits", "Four Class Credits"), "Checkout"));
            var checkout = session.Wait<Views.Checkout>();
            var pay = Session.View<Button>(checkout, "PayButton");
            // The button shows the amount due, $90.00 for four credits.
            Assert.Equal("Pay $90.00", pay.Text);
            Session.EnterCard(checkout);

            Session.Tap(pay);
            // The button is enabled again once the declined payment returns; the page stays on
            // checkout and the cart is kept for another try.
            Session.Until(() => pay.IsEnabled);
            Assert.Equal("Error: Something went wrong with your order. Please try again later.", session.Alerts.Last());
            Assert.Same(checkout, session.Page);
            Assert.NotNull(Settings.Cart);

            // This static flag makes the token service approve the card, so the next tap pays and
            // the credits show on the class list.
            Stripe.StripeTokenService.ApproveCards = true;
            Session.Tap(pay);
            var classes = session.Wait<Views.ClassList>();
            Assert.Equal("You have 4 weeks of credit remaining.", Text(classes, "UserCredits"));
        }
    }
}
