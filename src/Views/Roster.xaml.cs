/*
 * Shows the roster for one class week and lets a teacher mark attendance. The constructor fills
 * the header labels from the class item and then starts loading the students from the server.
 * Students whose status is 1 or 2 are listed, and those with status 2 count as signed in. Tapping
 * a row or toggling its checkbox flips the student's Attending flag and redraws the list. SignIn
 * then updates the shared signedIn/signedUp counters and posts the new status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using TelveTia.MenuItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Roster : ContentPage
    {
        /// <summary>
        /// Bound to RosterList once loading finishes; both handlers look up and change items here.
        /// </summary>
        private readonly ObservableCollection<StudentItem> studentList = new ObservableCollection<StudentItem>();
        private readonly int classWeekId;
        /// <summary>
        /// Number of listed students with status 2, changed locally by each SignIn call.
        /// </summary>
        private int signedIn;
        /// <summary>
        /// Number of listed students with status 1 or 2, set only while loading.
        /// </summary>
        private int signedUp;

        public Roster(ClassItem classItem, DetailItem week)
        {
            try
            {
                InitializeComponent();

                classWeekId = week.ClassWeekId;
                TeacherName.Text = classItem.TeacherName;
                TeacherPhoto.Source = Settings.Url + classItem.TeacherPhoto;
                Title = classItem.LevelName;

                ClassDate.Text = classItem.DateRange;
                ClassTime.Text = classItem.Time;
                ClassDuration.Text = classItem.Duration + " minutes";

                // Not awaited, so the page appears before the roster arrives, and errors from the
                // load do not reach the catch below.
                LoadStudents(week.ClassWeekId);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, and this check
            // ignores that second call.
            if (e.SelectedItem == null) return;
            var item = (StudentItem)e.SelectedItem;
            item.Attending = !item.Attending;
            ((ListView) sender).SelectedItem = null;

            // Setting ItemsSource to null and back forces the ListView to rebind and redraw the
            // changed Attending value.
            RosterList.ItemsSource = null;
            RosterList.ItemsSource = studentList;

            SignIn(item.UserId, item.Attending);
        }

        private async void LoadStudents(int id)
        {
            var json = await Web.GetString(Settings.Url + "Admin/GetStudentsByWeek?classWeeksId=" + id);
            var students = JsonConvert.DeserializeObject<List<ClassStudent>>(json);

            foreach (var student in students)
            {
                // Students with any other status are neither listed nor counted.
                if (student.student_status_id != 1 && student.student_status_id != 2) continue;
                signedUp++;
                if (student.student_status_id == 2) signedIn++;
                // "-01" is appended to expires so a year-month value parses as a date, which is
                // then shown as month/year.
                var item = new StudentItem
                {
                    Attending = student.student_status_id == 2,
                    Expires = string.IsNullOrEmpty(student.expires) ? string.Empty : "Expires: " + string.Format("{0:MM/yyyy}", DateTime.Parse(student.expires + "-01")),
                    Name = student.first_name + " " + student.last_name,
                    Picture = Settings.Url + student.picture,
                    Product = student.product,
                    UserId = student.user_id
                };
                studentList.Add(item);
            }

            TotalStudents.Text = signedIn + " of " + signedUp + " students signed in";
            RosterList.ItemsSource = studentList;
        }

        private void OnCheckChanged(object sender, EventArgs e)
        {
            var cb = (Plugin.InputKit.Shared.Controls.CheckBox)sender;
            // The checkbox Key carries the student's UserId, which is matched against the list.
            var id = cb.Key;
            foreach (var item in studentList)
            {
                if (item.UserId != id) continue;
                item.Attending = cb.IsChecked;

                RosterList.ItemsSource = null;
                RosterList.ItemsSource = studentList;

                SignIn(item.UserId, item.Attending);
                return;
            }
        }

        private async void SignIn(int id, bool there)
        {
            // The counter changes before the post and is not rolled back if the post fails; for
            // example, 3 of 10 becomes 4 of 10 when a student is marked present.
            if (there) signedIn++;
            else signedIn--;
            TotalStudents.Text = signedIn + " of " + signedUp + " students signed in";
            // Status 2 means present and 1 means absent, the same values LoadStudents reads.
            var body = "userId=" + id + "&classWeeksId=" + classWeekId + "&statusId=" + (there ? 2 : 1) + "&unpaid=0";
            await Web.MakePostRequest(Settings.Url + "Class/UpdateStudentStatus", body);
        }
    }
}
