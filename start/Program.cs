// The start: does a phone's part on this machine. It points the app at the server given as its
// argument, loads the app on the stand-in platform and prints what the phone shows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Platform;
using TelveTia;
using Xamarin.Forms;

Settings.Url = (args.Length > 0 ? args[0] : "http://127.0.0.1:5000").TrimEnd('/') + "/";
Phone.Init();
var app = new App();
Phone.Load(app);

var main = (MasterDetailPage)app.MainPage;
var menu = main.FindByName<ListView>("NavigationDrawerList");
List<string> Titles() => Phone.Rows(menu).Select(row => Phone.Texts(row).First()).ToList();
var rows = Titles();
// The locations, View Cart and Log Out join the menu once the server has answered.
for (var clock = Stopwatch.StartNew(); rows.Last() != "Log Out" && clock.Elapsed.TotalSeconds < 5; Thread.Sleep(100))
    rows = Titles();

var page = ((NavigationPage)main.Detail).CurrentPage;
Console.WriteLine($"Page: {page.GetType().Name} \"{page.Title}\"");
Console.WriteLine("Menu: " + string.Join(", ", rows));
