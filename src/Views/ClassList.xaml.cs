/*
 * Shows a page of classes for the current and following month, either for the selected location or
 * for the signed-in user's own schedule. The constructor picks the mode from
 * Settings.CurrentLocation, fills the page header, then starts LoadClasses without awaiting it.
 * LoadClasses downloads JSON rows for each month and passes each batch to AddClassesToList.
 * AddClassesToList folds the rows into one ClassItem per class id, each with its own Weeks list.
 * The list view is then bound to those items sorted by start date, and tapping an item opens
 * ClassDetail for it.
 */
using Newtonsoft.Json;
using TelveTia.MenuItems;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClassList : ContentPage
	{
		/// <summary>
		/// Replaced at the start of LoadClasses and filled by AddClassesToList. The list view
		/// receives a sorted sequence built from it, not the collection itself.
		/// </summary>
		private ObservableCollection<ClassItem> ClassesList { get; set; }

		public ClassList()
		{
			InitializeComponent();

			ClassesList = new ObservableCollection<ClassItem>();

			// A value above -1 is read as a location id; -1 or lower selects the user's own
			// schedule.
			int id = Settings.CurrentLocation;

			if (id > -1)
			{
				var currentlocation = Settings.Locations.FirstOrDefault(l => l.id == id);

				if (currentlocation != null)
					Title = currentlocation.name;

				// The user card is only relevant to the personal schedule, so it is hidden in
				// location mode.
				UserInfo.IsVisible = false;
			}
			else
			{
				Title = "My Upcoming Classes";

				UserInfo.IsVisible = true;

				UserName.Text = $"Welcome {Settings.UserDetail?.first_name}!";

				// The pass line appears only when an expiry exists and falls on today or later;
				// otherwise the label is hidden.
				if (Settings.UserDetail?.expires != null)
				{
					DateTime ExpDate = DateTime.Parse(Settings.UserDetail.expires);

					if (ExpDate >= DateTime.Today)
						UserSub.Text = $"Your Backstage Pass is valid through the end of {ExpDate:MMMM yyyy}.";
					else
						UserSub.IsVisible = false;
				}
				else
					UserSub.IsVisible = false;

				// A null or zero credit count hides the label rather than showing zero weeks.
				if (Settings.UserDetail?.credits_remaining != null && Settings.UserDetail.credits_remaining > 0)
					UserCredits.Text = $"You have {Settings.UserDetail.credits_remaining} weeks of credit remaining.";
				else
					UserCredits.IsVisible = false;
			}

			// LoadClasses is async void, so the constructor returns at once and the list stays
			// empty until the downloads finish.
			LoadClasses(id);
		}

		/// <summary>
		/// The requests run one after another. A failure in any request or parse skips the rest and
		/// the ItemsSource assignment, so the list stays empty and the error is only written to the
		/// console.
		/// </summary>
		private async void LoadClasses(int id)
		{
			try
			{
				List<ClassesByMonth> classesThisMonth;

				if (id == -1)
					classesThisMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(await Web.GetString($"{Settings.Url}Class/GetClassHistory?month={DateTime.Now:yyyy-MM}&userId={Settings.UserId}"));
				else
					classesThisMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(await Web.GetString($"{Settings.Url}Class/GetClassesByMonth?month={DateTime.Now:yyyy-MM}"));

				ClassesList = new ObservableCollection<ClassItem>();

				if (classesThisMonth != null)
					AddClassesToList(id, classesThisMonth);

				// In location mode the user's own history is merged in after the location's
				// schedule. Classes already listed pick up the user's StudentStatus, and new
				// entries still have to be at this location.
				if (id > -1)
				{
					classesThisMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(await Web.GetString($"{Settings.Url}Class/GetClassHistory?month={DateTime.Now:yyyy-MM}&userId={Settings.UserId}"));

					if (classesThisMonth != null)
						AddClassesToList(id, classesThisMonth);
				}

				// AddMonths(1) rolls December over into January of the next year.
				List<ClassesByMonth> classesNextMonth;

				if (id == -1)
					classesNextMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(await Web.GetString($"{Settings.Url}Class/GetClassHistory?month={DateTime.Now.AddMonths(1):yyyy-MM}&userId={Settings.UserId}"));
				else
					classesNextMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(await Web.GetString($"{Settings.Url}Class/GetClassesByMonth?month={DateTime.Now.AddMonths(1):yyyy-MM}"));

				if (classesNextMonth != null)
					AddClassesToList(id, classesNextMonth);

				if (id > -1)
				{
					classesNextMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(await Web.GetString($"{Settings.Url}Class/GetClassHistory?month={DateTime.Now.AddMonths(1):yyyy-MM}&userId={Settings.UserId}"));

					if (classesNextMonth != null)
						AddClassesToList(id, classesNextMonth);
				}

				LocationClasses.ItemsSource = ClassesList.OrderBy(c => c.Date);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
        }

        private void AddClassesToList(int id, IEnumerable<ClassesByMonth> classes)
        {
            foreach (ClassesByMonth sc in classes)
            {
                // A location id admits only matching rows; any id of -1 or lower admits every row.
                if (sc.location_id == id || id <= -1)
                {
                    // Rows with status 3 or 4 are skipped entirely, both for the class and for its
                    // weeks.
                    if (sc.student_status_id != 3 && sc.student_status_id != 4)
                    {
                        bool exists = false;

                        // Each row scans every class entry, so the work grows with rows times
                        // classes.
                        foreach (ClassItem scl in ClassesList)
                        {
                            if (scl.ClassId == sc.class_id)
                            {
                                exists = true;

                                // Date and EndDate widen to cover every week seen. Date never
                                // exceeds EndDate, so an earlier date can never also be later, and
                                // the else is safe.
                                if (sc.date < scl.Date)
                                    scl.Date = sc.date;
                                else if (sc.date > scl.EndDate)
                                    scl.EndDate = sc.date;

                                // The first non-null status wins; later rows never overwrite it.
                                if (scl.StudentStatus == null && sc.student_status_id != null)
                                    scl.StudentStatus = sc.student_status_id;

                                bool foundDate = false;

                                // A week already present only gains a status it lacked, so
                                // duplicate rows add nothing new.
                                foreach (ClassItem ew in scl.Weeks)
                                {
                                    if (ew.ClassWeekId == sc.class_weeks_id)
                                    {
                                        foundDate = true;

                                        if (ew.StudentStatus == null && sc.student_status_id != null)
                                            ew.StudentStatus = sc.student_status_id;
                                    }
                                }

                                // An unseen class_weeks_id becomes a new child week, even when it
                                // falls before today.
                                if (!foundDate)
                                {
                                    // Time is the start plus the duration, so a start of 18:30
                                    // with a duration of 90 shows "6:30 PM - 8:00 PM".
                                    ClassItem c = new ClassItem
                                    {
                                        LevelName = sc.level_name + (id == -1 ? " @ " + sc.location_name : ""),
                                        TeacherName = sc.first_name,
                                        DateString = string.Format("{0:M/dd/yy}", sc.date),
                                        Date = sc.date,
                                        EndDate = sc.date,
                                        TeacherPhoto = sc.picture,
                                        Duration = sc.duration,
                                        Time = string.Format("{0:h:mm tt}", DateTime.Today.Add(sc.time)) + " - " + string.Format("{0:h:mm tt}", DateTime.Today.Add(sc.time).AddMinutes(sc.duration)),
                                        DayOfWeek = string.Format("{0:dddd}", sc.date),
										ClassId = sc.class_id,
                                        ClassWeekId = sc.class_weeks_id,
                                        HasMaterials = sc.has_materials == 1,
                                        Description = sc.level_comments,
                                        LevelId = sc.level_id,
                                        StudentStatus = sc.student_status_id,
                                        TeacherUserId = sc.teacher_user_id,
                                        LocationId = sc.location_id
                                    };

                                    scl.Weeks.Add(c);
                                }
                            }
                        }

                        // Only a row dated today or later can create a class entry. A past row for
                        // a class not yet listed is dropped, so batch and row order decide whether
                        // past weeks appear.
                        if (!exists && sc.date >= DateTime.Today)
                        {
                            ClassItem s = new ClassItem
                            {
                                LevelName = sc.level_name + (id == -1 ? " @ " + sc.location_name : ""),
                                TeacherName = sc.first_name,
                                TeacherPhoto = sc.picture,
                                DateString = string.Format("{0:M/dd/yy}", sc.date),
                                Date = sc.date,
                                Duration = sc.duration,
                                Time = string.Format("{0:h:mm tt}", DateTime.Today.Add(sc.time)) + " - " + string.Format("{0:h:mm tt}", DateTime.Today.Add(sc.time).AddMinutes(sc.duration)),
                                EndDate = sc.date,
                                DayOfWeek = string.Format("{0:dddd}", sc.date),
								ClassId = sc.class_id,
                                ClassWeekId = sc.class_weeks_id,
                                HasMaterials = sc.has_materials == 1,
                                Description = sc.level_comments,
                                LevelId = sc.level_id,
                                StudentStatus = sc.student_status_id,
                                TeacherUserId = sc.teacher_user_id,
                                LocationId = sc.location_id
                            };

                            ClassesList.Add(s);

                            // The new class starts with one week, built from this same row through
                            // Copy.
                            s.Weeks = new List<ClassItem> { s.Copy() };
                        }
                    }
                }
            }
        }

        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing SelectedItem below raises this event again with null, and this return
			// ignores that call.
			if (e.SelectedItem == null)
				return;

			ClassItem classInfo = (ClassItem)e.SelectedItem;

			// The push is not awaited. The selection is cleared straight away so the same row can
			// be tapped again.
			Navigation.PushAsync(new ClassDetail(classInfo));

            ((ListView)sender).SelectedItem = null;
		}
	}
}
