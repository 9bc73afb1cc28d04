/*
 * Builds the navigation drawer menu and picks the detail page shown beside it. The constructor
 * binds a menu holding Home and Store, then on the main thread fetches locations and appends one
 * entry per non-obsolete location, followed by View Cart and Log Out. A Settings.UserId of -1
 * means nobody is logged in. Selecting an entry copies its location and class ids into Settings,
 * then shows its page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using TelveTia.MenuItems;
using Plugin.Toasts;
using Acr.UserDialogs;
using Exrin.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Main : MasterDetailPage
    {
        /// <summary>
        /// Bound as the drawer's ItemsSource, so entries added later appear without rebinding.
        /// </summary>
        private ObservableCollection<MasterPageItem> MenuList { get; }

        public Main()
        {
            InitializeComponent();

			MenuList = new ObservableCollection<MasterPageItem>
			{
				new MasterPageItem
				{
					Title = "Home",
					Icon = "home.png",
					LocationId = -1,
					ClassId = -1,
					TargetType = typeof(Views.Home)
				},
				new MasterPageItem
				{
					Title = "Store",
					Icon = "store.png",
					LocationId = -1,
					ClassId = -1,
					TargetType = typeof(Views.Store)
				}
			};

			NavigationDrawerList.ItemsSource = MenuList;

			var userId = Settings.UserId;
			if (userId != -1)
			{
				// Captures the current synchronization context so that RunOnUIThread can post the
				// user-detail fetch back to this thread.
				ThreadHelper.Init(SynchronizationContext.Current);

				ThreadHelper.RunOnUIThread(async () =>
				{
					await GetUserDetail(userId);
				});
				if (Settings.Admin == 1 || Settings.UserDetail?.teacher == 1)
				{
					// The pin fetch runs on an unawaited thread-pool task, so the constructor can
					// finish before KioskPinString is set.
					Task.Run(async () =>
					{
						Settings.KioskPinString = await Web.GetString(Settings.Url + "Admin/GetKioskPins?userId=" + userId);
					});
				}
			}

			// Location items are added after Home and Store, on the UI thread that the menu is bound
			// on. Cart and Log Out are added only after the locations load, so if anything here
			// throws, the menu keeps just Home and Store.
			Device.BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await GetLocations();
					foreach (var l in Settings.Locations)
					{
						// A location whose obsolete is not 0 gets no entry; a kept one opens
						// ClassList with its id as LocationId and Settings.Url plus its picture as
						// icon.
						if (l.obsolete == 0)
						{
							MenuList.Add(new MasterPageItem
							{
								Title = l.name,
								TargetType = typeof(Views.ClassList),
								Icon = Settings.Url + l.picture,
								ClassId = -1,
								LocationId = l.id,
							});
						}
					}

					MenuList.Add(new MasterPageItem
					{
						Title = "View Cart",
						Icon = "cart.png",
						LocationId = -1,
						ClassId = -1,
						TargetType = typeof(Views.Cart)
					});
					MenuList.Add(new MasterPageItem
					{
						Title = "Log Out",
						Icon = "logout.png",
						LocationId = -1,
						ClassId = -1,
						TargetType = typeof(Views.Logout)
					});
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
				}
			});

			try
			{
				Settings.CurrentLocation = -1;

				// A logged-in teacher (UserDetail present, teacher 1) starts on Teacher, any other
				// logged-in user on ClassList, and UserId -1 on Login.
				var startPage = userId != -1
					? (Settings.UserDetail != null && Settings.UserDetail?.teacher == 1 ? new NavigationPage((Page)Activator.CreateInstance(typeof(Views.Teacher))) { BarBackgroundColor = Color.FromHex("#6c1500") } : new NavigationPage((Page)Activator.CreateInstance(typeof(Views.ClassList))) { BarBackgroundColor = Color.FromHex("#6c1500") })
					: new NavigationPage((Page)Activator.CreateInstance(typeof(Views.Login))) { BarBackgroundColor = Color.FromHex("#6c1500") };

				Detail = startPage;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				// Rethrowing makes a failure to build the start page abort construction of Main.
				throw;
			}
		}

		private void ClassSignIn(INotificationResult notification)
		{
			UserDialogs.Instance.Alert(notification.Id.ToString());
		}

		private async Task<string> GetLocations()
		{
			// Strips the wrapper so only the array is stored: {"data":[{"id":1}]} loses its prefix
			// to give [{"id":1}]}, and "}]}" then becomes "}]", leaving [{"id":1}].
			Settings.LocationString = (await Web.GetString(Settings.Url + "Admin/LoadLocations")).Replace("{\"data\":", "").Replace("}]}", "}]");
			return "Ok";
		}

        async Task GetUserDetail(int id)
        {
			Settings.UserDetailString = await Web.GetUserDetail(id);
        }

        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var userId = Settings.UserId;
			// A logged-out user gets Login whatever was tapped, and CurrentLocation and
			// CurrentClass are left unchanged.
			if (userId == -1)
			{
				Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(Views.Login)))
				{
					BarBackgroundColor = Color.FromHex("#6c1500")
				};
			}
			else
			{
				var item = (MasterPageItem)e.SelectedItem;
				var type = item.TargetType;

				// Set before the page is created. Home, Store, Cart and Log Out pass -1 for both.
				Settings.CurrentLocation = item.LocationId;
				Settings.CurrentClass = item.ClassId;

				if (type == typeof(Views.Logout))
				{
					// Resetting UserId to -1 is the logged-out marker that both the constructor
					// and this handler test.
					Settings.UserId = -1;
					((MasterDetailPage)Application.Current.MainPage).Detail = new NavigationPage((Page)Activator.CreateInstance(typeof(Views.Login)))
					{
						BarBackgroundColor = Color.FromHex("#6c1500")
					};
				}
				else if (type == typeof(Views.Home))
				{
					var mainPage = ((MasterDetailPage)Application.Current.MainPage);
					// Home rebuilds the constructor's start page instead of opening Views.Home.
					mainPage.Detail = userId != -1 ? (Settings.UserDetail != null && Settings.UserDetail?.teacher == 1
						? new NavigationPage((Page)Activator.CreateInstance(typeof(Views.Teacher))) { BarBackgroundColor = Color.FromHex("#6c1500") }
						: new NavigationPage((Page)Activator.CreateInstance(typeof(Views.ClassList))) { BarBackgroundColor = Color.FromHex("#6c1500") })
						: new NavigationPage((Page)Activator.CreateInstance(typeof(Views.Login))) { BarBackgroundColor = Color.FromHex("#6c1500") };
				}
				else
				{
					try
					{
						// Activator.CreateInstance(Type) needs a public parameterless constructor
						// on each target page type.
						var navPage = new NavigationPage((Page)Activator.CreateInstance(type))
						{
							BarBackgroundColor = Color.FromHex("#6c1500")
						};
						((MasterDetailPage)Application.Current.MainPage).Detail = navPage;
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex);
						throw;
					}
				}
			}

			// Closes the drawer after every selection, including the logged-out redirect.
			IsPresented = false;
		}

		/// <summary>
		/// Repeats the constructor's location, cart and log-out steps, so calling it once those
		/// entries exist adds them again.
		/// </summary>
		private async Task LoadMenuItems()
		{
			try
            {
                await GetLocations();
				foreach (var l in Settings.Locations)
				{
					if (l.obsolete == 0)
					{
						MenuList.Add(new MasterPageItem
						{
							Title = l.name,
							TargetType = typeof(Views.ClassList),
							Icon = Settings.Url + l.picture,
							ClassId = -1,
							LocationId = l.id,
						});
					}
			   }
				MenuList.Add(new MasterPageItem
				{
					Title = "View Cart",
					Icon = "cart.png",
					LocationId = -1,
					ClassId = -1,
					TargetType = typeof(Views.Cart)
				});
				MenuList.Add(new MasterPageItem
				{
					Title = "Log Out",
					Icon = "logout.png",
					LocationId = -1,
					ClassId = -1,
					TargetType = typeof(Views.Logout)
				});
			}
			catch (Exception e)
			{
                Console.WriteLine(e);
			}
		}
	}
}
