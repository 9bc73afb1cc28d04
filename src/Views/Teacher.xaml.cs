/*
 * Builds the signed-in teacher's list of upcoming classes from four web requests: current-month
 * classes, current-month history for this user, then the same two for next month. Each JSON reply
 * is deserialized and passed to AddClassesToList, which filters the rows and folds them by class
 * id into ClassesList. Each class entry carries a Weeks list of per-session items. The page sorts
 * the list by date, binds it, and opens a ClassDetail page when a row is tapped.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelveTia.MenuItems;
using Newtonsoft.Json;

namespace TelveTia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Teacher : ContentPage
	{
        /// <summary>
        /// Holds one entry per class id; LoadClasses replaces it and AddClassesToList mutates it.
        /// </summary>
        ObservableCollection<ClassItem> ClassesList { get; set; }

		public Teacher()
		{
			InitializeComponent();
            // Set here so the collection is never null, though LoadClasses swaps in a new one
            // before filling it.
            ClassesList = new ObservableCollection<ClassItem>();
			Title = "My Upcoming Classes";
			// LoadClasses is async void, so the constructor returns before any data arrives and
			// the list fills in later.
			LoadClasses();
		}

		private async void LoadClasses()
		{
			try
			{
				// The month is sent as a "yyyy-MM" key built from the device's current date.
				var jsonResult = await Web.GetString(Settings.Url + "Class/GetClassesByMonth?month=" + string.Format("{0:yyyy-MM}", DateTime.Now));

				var rawClassesByMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(jsonResult);

				// A fresh collection means calling LoadClasses again starts empty instead of
				// merging into old entries.
				ClassesList = new ObservableCollection<ClassItem>();
				if (rawClassesByMonth != null)
				{
					AddClassesToList(rawClassesByMonth, false);
				}

				// History rows go in with isHistory true, so they skip the teacher-id filter in
				// AddClassesToList.
				jsonResult = await Web.GetString(Settings.Url + "Class/GetClassHistory?month=" + string.Format("{0:yyyy-MM}", DateTime.Now) + "&userId=" + Settings.UserId);

				rawClassesByMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(jsonResult);
				if (rawClassesByMonth != null)
				{
					AddClassesToList(rawClassesByMonth, true);
				}

				// AddMonths(1) fetches the following month, so classes that span the month
				// boundary merge into the same entries.
				jsonResult = await Web.GetString(Settings.Url + "Class/GetClassesByMonth?month=" + string.Format("{0:yyyy-MM}", DateTime.Now.AddMonths(1)));

				rawClassesByMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(jsonResult);

				if (rawClassesByMonth != null)
				{
					AddClassesToList(rawClassesByMonth, false);
				}

				jsonResult = await Web.GetString(Settings.Url + "Class/GetClassHistory?month=" + string.Format("{0:yyyy-MM}", DateTime.Now.AddMonths(1)) + "&userId=" + Settings.UserId);

				rawClassesByMonth = JsonConvert.DeserializeObject<List<ClassesByMonth>>(jsonResult);
				if (rawClassesByMonth != null)
				{
					AddClassesToList(rawClassesByMonth, true);
				}

				// The ListView gets the sorted sequence by start date rather than the
				// ObservableCollection itself.
				LocationClasses.ItemsSource = ClassesList.OrderBy(c => c.Date);
			}
			catch (Exception e)
			{
				// On any failure the error only goes to the console and ItemsSource stays unset,
				// so the list shows nothing.
				Console.WriteLine(e);
			}
		}

		/// <summary>
		/// Each row must belong to this teacher or come from history. History rows with status 3 or
		/// 4 are dropped. A matching class id merges into the existing entry; otherwise a new entry
		/// is made if the row is dated today or later.
		/// </summary>
		private void AddClassesToList(IEnumerable<ClassesByMonth> classes, bool isHistory)
		{
			foreach (var c in classes)
			{
                if(c.teacher_user_id == Settings.UserId || isHistory) { 
                    if (!((c.student_status_id == 3 || c.student_status_id == 4) && isHistory))
                    {
                        var isAlreadyInList = false;
                        // Linear scan of all entries for each row, so a class id is matched
                        // against the whole list every time.
                        foreach (var classItem in ClassesList)
                        {
                            if (classItem.ClassId == c.class_id)
                            {
                                isAlreadyInList = true;
                                // Widens the entry's range. Because of the else-if, a row earlier
                                // than Date never also moves EndDate.
                                if (c.date < classItem.Date)
                                {
                                    classItem.Date = c.date;
                                }
                                else if (c.date > classItem.EndDate)
                                {
                                    classItem.EndDate = c.date;
                                }

                                // The first non-null status seen for a class is kept, so later
                                // rows cannot overwrite it.
                                if (!classItem.StudentStatus.HasValue && c.student_status_id.HasValue)
                                {
                                    classItem.StudentStatus = c.student_status_id;
                                }

                                var isInWeeks = false;
                                // Weeks are keyed by class_weeks_id. A repeated week only gets a
                                // missing status filled in and never a second item.
                                foreach (var cWeeks in classItem.Weeks)
                                {
                                    if (cWeeks.ClassWeekId == c.class_weeks_id)
                                    {
                                        isInWeeks = true;
                                        if (!cWeeks.StudentStatus.HasValue && c.student_status_id.HasValue)
                                        {
                                            cWeeks.StudentStatus = c.student_status_id;
                                        }
                                    }
                                }

                                if (!isInWeeks)
                                {
                                    // Time shows start and end in the current culture's format.
                                    // For example, time 18:30 with duration 90 gives "6:30 PM -
                                    // 8:00 PM".
                                    var insertItem = new ClassItem
                                    {
                                        LevelName = c.level_name + " @ " + c.location_name,
                                        TeacherName = c.first_name,
                                        DateString = string.Format("{0:M/dd/yy}", c.date),
                                        Date = c.date,
                                        EndDate = c.date,
                                        TeacherPhoto = c.picture,
                                        Duration = c.duration,
                                        DayOfWeek = string.Format("{0:dddd}", c.date),
                                        ClassId = c.class_id,
                                        ClassWeekId = c.class_weeks_id,
                                        HasMaterials = c.has_materials == 1,
                                        Description = c.level_comments,
                                        LevelId = c.level_id,
                                        StudentStatus = c.student_status_id,
                                        TeacherUserId = c.teacher_user_id,
                                        LocationId = c.location_id,
                                        Time = string.Format("{0:h:mm tt}", DateTime.Today.Add(c.time)) + " - " + string.Format("{0:h:mm tt}", DateTime.Today.Add(c.time).AddMinutes(c.duration))
                                    };

                                    classItem.Weeks.Add(insertItem);
                                }
                            }
                        }

                        if (!isAlreadyInList)
                        {
                            // Past-dated rows never create an entry, but they can still merge into
                            // one that already exists.
                            if (c.date.Date >= DateTime.Today)
                            {
                                var addedItem = new ClassItem
                                {
                                    LevelName = c.level_name + " @ " + c.location_name,
                                    TeacherName = c.first_name,
                                    TeacherPhoto = c.picture,
                                    DateString = string.Format("{0:M/dd/yy}", c.date),
                                    Date = c.date,
                                    Duration = c.duration,
                                    EndDate = c.date,
                                    DayOfWeek = string.Format("{0:dddd}", c.date),
                                    ClassId = c.class_id,
                                    ClassWeekId = c.class_weeks_id,
                                    HasMaterials = c.has_materials == 1,
                                    Description = c.level_comments,
                                    LevelId = c.level_id,
                                    StudentStatus = c.student_status_id,
                                    TeacherUserId = c.teacher_user_id,
                                    LocationId = c.location_id,
                                    Time = string.Format("{0:h:mm tt}", DateTime.Today.Add(c.time)) + " - " + string.Format("{0:h:mm tt}", DateTime.Today.Add(c.time).AddMinutes(c.duration))
                                };

                                ClassesList.Add(addedItem);
                                // The entry's first week is a copy of it, so the merges that widen
                                // the entry's dates leave that week's own date and status alone.
                                addedItem.Weeks = new List<ClassItem>() { addedItem.Copy() };
                            }
                        }
                    }
                }
			}
		}

		private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Setting SelectedItem to null below raises this event again with a null item, which
			// this guard ignores.
			if (e.SelectedItem == null)
				return;

			var menuItem = (ClassItem)e.SelectedItem;
			// Clearing the selection afterwards lets the same row be tapped again to reopen its
			// details.
			Navigation.PushAsync(new ClassDetail(menuItem));
            ((ListView)sender).SelectedItem = null;
		}
	}
}
