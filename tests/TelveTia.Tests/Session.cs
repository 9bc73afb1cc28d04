using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Platform;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TelveTia.Tests
{
    /// <summary>
    /// The app on the stand-in phone with a clean app storage, as the start program loads it,
    /// against a fresh stubs/Server of its own (or an address where no server listens). The
    /// servers run on until the tests end, so that no page still loading loses its server.
    /// </summary>
    public sealed class Session
    {
        readonly WebApplication server;

        public List<string> Alerts { get; } = new List<string>();
        /// <summary>Answers each alert by its title: true taps accept.</summary>
        public Func<string, bool> Answer { get; set; } = title => true;
        public App App { get; private set; }

        public Session(bool withServer = true)
        {
            if (withServer)
                server = Server.Program.Start("http://127.0.0.1:0");
            Settings.Url = (server?.Urls.First() ?? NoServer()) + "/";
            Phone.Init();
            Phone.SavedProperties.Clear();
            Phone.Opened.Clear();
            Stripe.StripeTokenService.ApproveCards = false;
            Phone.AnswerAlert = alert =>
            {
                Alerts.Add(alert.Title + ": " + alert.Message);
                return Answer(alert.Title);
            };
            Restart();
        }

        static string NoServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            listener.Stop();
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Restart()
        {
            App = new App();
            Phone.Load(App);
            // The menu loads in the background: the test goes on once it has added Log Out, its last item.
            if (server != null)
                Until(() => ((IList<MenuItems.MasterPageItem>)View<ListView>(Main, "NavigationDrawerList").ItemsSource).LastOrDefault()?.Title == "Log Out");
        }

        /// <summary>The phone loses its network, so the server answers no more, or gets it back.</summary>
        public void Network(bool on) => Settings.Url = (on ? server.Urls.First() : NoServer()) + "/";

        public MasterDetailPage Main => (MasterDetailPage)App.MainPage;
        public Page Page => ((NavigationPage)Main.Detail).CurrentPage;
        public List<string> Menu => Phone.Rows(Main.FindByName<ListView>("NavigationDrawerList")).Select(row => Phone.Texts(row)[0]).ToList();

        /// <summary>
        /// Waits for what the app loads in the background. It fills the page on another thread
        /// while the test reads it, so a read that fails meanwhile is tried again.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            for (var clock = Stopwatch.StartNew(); ; Thread.Sleep(20))
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (Exception) when (clock.Elapsed.TotalSeconds < 10)
                {
                }
                if (clock.Elapsed.TotalSeconds > 10)
                    throw new TimeoutException();
            }
        }

        public T Wait<T>() where T : Page
        {
            Until(() => Page is T);
            return (T)Page;
        }

        public static T View<T>(Element page, string name) where T : Element => page.FindByName<T>(name);

        /// <summary>The rows of a list once it has loaded.</summary>
        public static List<Cell> Rows(Element page, string list, int atLeast = 1)
        {
            var view = View<ListView>(page, list);
            Until(() => Phone.Rows(view).Count >= atLeast);
            return Phone.Rows(view);
        }

        public static T Find<T>(Cell row) where T : Element => ((ViewCell)row).View.Descendants().OfType<T>().First();

        public static void Tap(Button button) => ((IButtonController)button).SendClicked();

        public static void Tap(View view) => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

        /// <summary>The first row of a list that matches, once the list shows it.</summary>
        public static Cell Row(Element page, string list, Func<Cell, bool> match)
        {
            Cell row = null;
            Until(() => (row = Phone.Rows(View<ListView>(page, list)).FirstOrDefault(match)) != null);
            return row;
        }

        public static void Select(Element page, string list, Func<Cell, bool> row) =>
            View<ListView>(page, list).SelectedItem = Row(page, list, row).BindingContext;

        public void Choose(string menuItem) => Select(Main, "NavigationDrawerList", row => Phone.Texts(row)[0] == menuItem);

        /// <summary>Puts the product in the cart from the store and opens the cart.</summary>
        public Views.Cart AddToCart(string category, string product)
        {
            Choose("Store");
            var store = Wait<Views.Store>();
            Select(store, "ProductCategories", row => Phone.Texts(row)[0] == category);
            var products = Wait<Views.ProductList>();
            Tap(Find<Button>(Row(products, "Product", row => Phone.Texts(row)[0] == product)));
            var cart = Wait<Views.Cart>();
            Until(() => View<Label>(cart, "GrandTotal").Text != null);
            return cart;
        }

        /// <summary>Checks the cart out, paying by a card that the test's own call approves.</summary>
        public void Buy(string category, string product)
        {
            Tap(View<Button>(AddToCart(category, product), "Checkout"));
            var checkout = Wait<Views.Checkout>();
            EnterCard(checkout);
            Stripe.StripeTokenService.ApproveCards = true;
            Tap(View<Button>(checkout, "PayButton"));
            Wait<Views.ClassList>();
        }

        /// <summary>A session where the student Sam has logged in.</summary>
        public static Session Student()
        {
            var session = new Session();
            session.LogIn("sam@example.com", "salsa123");
            session.Wait<Views.ClassList>();
            return session;
        }

        public static void EnterCard(Page checkout)
        {
            View<Entry>(checkout, "CardNumber").Text = "4242424242424242";
            View<Entry>(checkout, "Expiration").Text = "0727";
            View<Entry>(checkout, "Cvc").Text = "123";
        }

        public void LogIn(string email, string password)
        {
            var login = Wait<Views.Login>();
            View<Entry>(login, "Email").Text = email;
            View<Entry>(login, "Password").Text = password;
            Tap(View<Button>(login, "Submit"));
        }
    }
}
