/*
 * Shows one class's details and its weeks as a list of rows that the user ticks to choose which
 * weeks to attend, then posts those choices to the server. The constructor fills the header labels
 * and builds the rows: an "All Weeks" row with ClassWeekId -1 comes first, then one row per week.
 * Checkbox, button and icon handlers defined in the XAML find rows by matching ClassWeekId against
 * the sender's Key or ClassId. SignUpOnClicked turns the ticked rows into comma-separated id
 * lists, sends them through SubmitSignUp, and picks an alert by matching the reply's text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.InputKit.Shared.Controls;
using CheckBox = Plugin.InputKit.Shared.Controls.CheckBox;
using TelveTia.MenuItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClassDetail
	{
	    /// <summary>
	    /// Kept so the Roster and Material pages can be opened with the whole class after
	    /// construction.
	    /// </summary>
	    private readonly ClassItem classItem;
	    /// <summary>
	    /// Row source for ClassWeeks; index 0 is always the "All Weeks" row, which the handlers
	    /// recognise by its id of -1.
	    /// </summary>
	    readonly ObservableCollection<DetailItem> items = new ObservableCollection<DetailItem>();
	    const string SignUpFailed = "Something went wrong with your sign-up. Please try again later.";

		public ClassDetail(ClassItem classItem)
		{
			InitializeComponent();
			// Clears the selection on every tap, so rows act only through their own checkbox,
			// button or icon and never stay highlighted.
			ClassWeeks.ItemSelected += delegate(object sender, SelectedItemChangedEventArgs e)
			{
				((ListView)sender).SelectedItem = null;
			};
			TeacherName.Text = classItem.TeacherName;
			TeacherPhoto.Source = Settings.Url + classItem.TeacherPhoto;
			Title = classItem.LevelName;
            ClassDate.Text = classItem.DateRange;
			ClassTime.Text = classItem.Time;
			ClassDuration.Text = classItem.Duration + " minutes";
			ClassDescription.Text = classItem.Description;

            // Admins get the teacher view as well; a null UserDetail makes the first test false
            // rather than throwing.
            var isTeacher = Settings.UserDetail?.teacher == 1 || Settings.Admin == 1;
           
		    if (isTeacher)
		    {
		        KioskLayout.IsVisible = true;
                var locationId = classItem.LocationId;
                // With pins loaded but none for this location the label reads "Kiosk PIN: " with
                // nothing after it; with no pins loaded it is blank.
                if (Settings.KioskPins != null && Settings.KioskPins.Count > 0)
                {
                    var locationKioskPin = Settings.KioskPins.FirstOrDefault(p => p.location_id == locationId);
                    this.KioskPin.Text = $"Kiosk PIN: {locationKioskPin?.token ?? string.Empty}";
                }
                else
                {
                    this.KioskPin.Text = "";
                }
            }

	        // Id -1 makes this row's checkbox toggle every week in OnCheckChanged.
	        var all = new DetailItem
	        {
	            Date = "All Weeks",
	            ClassId = classItem.ClassId,
	            ClassWeekId = -1,
                HasMaterials = false,
                Teacher = isTeacher
	        };
	        items.Add(all);
            var index = 1;
			// Weeks are numbered by date order, so the earliest week is "Week 1" whatever order
			// ClassItem holds them in.
			foreach (var week in classItem.Weeks.OrderBy(w => w.Date))
			{
                // Statuses 1, 2 and 5 count as attending; materials are offered only for weeks the
                // user attends, even if the week has materials.
                var item = new DetailItem
                {
					Date = $"Week {index}: {week.DateString}",
					ClassId = week.ClassId,
					ClassWeekId = week.ClassWeekId,
					HasMaterials = week.HasMaterials && (week.StudentStatus == 1 || week.StudentStatus == 2 || week.StudentStatus == 5),
					Teacher = isTeacher,
					Attending = week.StudentStatus == 1 || week.StudentStatus == 2 || week.StudentStatus == 5
				};
                items.Add(item);
                index++;
			}
		    ClassWeeks.ItemsSource = items;
			this.classItem = classItem;
		}

	    /// <summary>
	    /// A checkbox's Key is its row's ClassWeekId, so ticking week 12 changes only that row,
	    /// while Key -1 sets every row, the "All Weeks" row included, to the new state.
	    /// </summary>
	    void OnCheckChanged(object sender, EventArgs e)
	    {
	        var checkBox = (CheckBox) sender;
	        var isChecked = checkBox.IsChecked;

	        foreach (DetailItem cell in ClassWeeks.ItemsSource)
	        {
	            if (cell.ClassWeekId == checkBox.Key || checkBox.Key == -1)
	            {
	                cell.Attending = isChecked;
	            }
	        }
	        // Setting ItemsSource to null and then back to items makes the ListView rebuild its
	        // cells, so the changed Attending values show on screen.
	        ClassWeeks.ItemsSource = null;
	        ClassWeeks.ItemsSource = items;
	    }

        async void SignUpOnClicked(object sender, EventArgs e)
	    {
	        // Ticked rows with ids -1, 12 and 15 give "-1,12,15,"; the trailing comma is cut
	        // below, then the -1 of the "All Weeks" row is removed.
	        var attending = ((IEnumerable<DetailItem>)ClassWeeks.ItemsSource).Where(cell => cell.Attending).Aggregate(string.Empty, (current, cell) => current + cell.ClassWeekId + ",");
			if (attending.EndsWith(","))
			{
				attending = attending.Substring(0, attending.Length - 1);
			}
		    attending = attending.Replace("-1","").Replace(",,",",");

	        var notAttending = ((IEnumerable<DetailItem>)ClassWeeks.ItemsSource).Where(cell => !cell.Attending).Aggregate(string.Empty, (current, cell) => current + cell.ClassWeekId + ",");
			if (notAttending.EndsWith(","))
			{
				notAttending = notAttending.Substring(0, notAttending.Length - 1);
			}
            notAttending = notAttending.Replace("-1", "").Replace(",,", ",");

			var reply = await SubmitSignUp(
                    attending,
                    notAttending, 
                    Settings.UserId);
		    
            // The reply is matched on its text, so these prefixes and substrings must stay in step
            // with the server's wording. Order matters: a failed request (null) is checked first,
            // and the pass prompt before the generic success and error branches.
            if (reply == null)
            {
                await DisplayAlert("Error", SignUpFailed, "Ok");
            }
            else if (reply.StartsWith("If approved, your existing"))
            {
                var useExisting = await DisplayAlert("You have an unused Backstage Pass", reply, "Yes, I approve!", "No, cancel please!");
                if (useExisting)
                {
                    try
                    {
                        // Yes keeps the sign-up and fetches a confirmation text for the attending
                        // ids; this call is not wrapped by SubmitSignUp, so its errors are caught
                        // here.
                        var successText = await GetClassText(attending);
                        await DisplayAlert("Success!", successText, "Ok");
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        await DisplayAlert("Error", SignUpFailed, "Ok");
                    }
                }
                else
                {
                    // No resends the request with nothing attending and the chosen weeks listed as
                    // not attending, cancelling the sign-up.
                    reply = await SubmitSignUp(
                        string.Empty,
                        attending, 
                        Settings.UserId);
                    await DisplayAlert(reply == null ? "Error" : "Success!", reply ?? SignUpFailed, "Ok");
                }
            }
            else if(reply == "Subscription error")
            {
                await DisplayAlert("No credits available", "Please go to our store to purchase a Backstage Pass or Class Credits in order to attend this class.", "Ok");
            }
            else if (reply.Contains("Exclusive error"))
            {
                await DisplayAlert("Error", "This class is exclusive to Backstage Pass holders. Visit our store if you'd like to join our ranks!", "Ok");
            }
            else if (reply.Contains("You are no longer attending"))
            {
                await DisplayAlert("Success", reply, "Ok");
            }
            else if (string.IsNullOrEmpty(reply))
            {
                await DisplayAlert("Success", "You are already signed up for this class!", "Ok");
            }
            else
            {
                await DisplayAlert(reply.Contains("You have successfully signed up for the") ? "Success" : "Error", reply, "Ok");
            }
        }

        void ViewStudentsOnClicked(object sender, EventArgs e)
        {
            // The button's ClassId holds the row's ClassWeekId as text, so the lookup compares
            // strings; a page is pushed for each matching row.
            var classId = ((Button)sender).ClassId;
            foreach (DetailItem cell in ClassWeeks.ItemsSource)
            {
                if (cell.ClassWeekId.ToString() == classId)
                {
                    Navigation.PushAsync(new Roster(classItem, cell));
                }
            }
        }

	    void ViewMaterialsTapped(object sender, EventArgs e)
	    {
            // Works like ViewStudentsOnClicked but opens the materials page for the matching week.
            var classId = ((Icon) sender).ClassId;
            foreach (DetailItem cell in ClassWeeks.ItemsSource)
            {
                if (cell.ClassWeekId.ToString() == classId)
                {
                    Navigation.PushAsync(new Material(classItem, cell));
                }
            }
        }

		/// <summary>
		/// Any exception from the request becomes null, which SignUpOnClicked reports with
		/// SignUpFailed.
		/// </summary>
		async Task<string> SubmitSignUp(string attending, string notAttending, int userId)
		{
			try
			{
				// The ids go into the form body as they are, and productId and class are fixed
				// values.
				var postData = $"attendingIds={attending}&notAttendingIds={notAttending}&productId=1&userId={userId}&class=0";
                return await Web.MakePostRequest(Settings.Url + "Class/SignUp", postData);
			}
			catch (Exception)
			{
				return null;
			}
		}

        /// <summary>
        /// Unlike SubmitSignUp this does not catch exceptions, so a failed request reaches the
        /// caller's catch block.
        /// </summary>
        async Task<string> GetClassText(string attending)
        {
            var postData = "attendingIds=" + attending + "&class=0";
            return await Web.MakePostRequest(Settings.Url + "Class/GetClassText", postData);
        }
    }
}
