/*
 * UI tests that drive the app through Session: log in as a student or teacher, pick a menu entry,
 * open a class, tick weeks and tap Sign Up, then check labels, list rows, alerts and server state.
 * Open, Week, Tick and Ticked find rows by their first text, so they depend on how the pages word
 * their rows: "Class @ Location" on Home, the bare class name at a location, and "Week n: date" in
 * a class. SignUp reads alerts by position, counting from how many were shown before the tap. Some
 * checks read static state that the app fills in the background, such as Settings and
 * Phone.Opened, and wait for it with Session.Until.
 */
using System;
using System.Linq;
using Platform;
using Xamarin.Forms;
using Xunit;
using CheckBox = Plugin.InputKit.Shared.Controls.CheckBox;

namespace TelveTia.Tests
{
    public class ClassTests
    {
        /// <summary>
        /// Gives the date the way week rows end after ": ", with the month unpadded, a two-digit
        /// day and a two-digit year, so that Week can match it with EndsWith.
        /// </summary>
        static string Day(int fromToday) => DateTime.Today.AddDays(fromToday).ToString("M/dd/yy");

        static Page Open(Session session, string level)
        {
            // StartsWith lets one helper serve both lists: Home rows read "Salsa Beginners @
            // Downtown Studio" and location rows read "Salsa Beginners", and both start with the
            // level.
            Session.Select(session.Page, "LocationClasses", row => Phone.Texts(row)[0].StartsWith(level));
            return session.Wait<Views.ClassDetail>();
        }

        /// <summary>
        /// First throws if no week row ends with that date, so a test fails here when the class has
        /// no week on that day; the "All Weeks" row never matches.
        /// </summary>
        static Cell Week(Page detail, string date) =>
            Session.Rows(detail, "ClassWeeks").First(row => Phone.Texts(row)[0].EndsWith(": " + date));

        /// <summary>Opens the class at Downtown Studio and ticks its week on that day.</summary>
        static Page TickAtDowntown(Session session, string level, int fromToday)
        {
            // The location is chosen first so that the class is opened from that location's list,
            // which includes unbooked weeks such as today.
            session.Choose("Downtown Studio");
            var detail = Open(session, level);
            Tick(detail, Day(fromToday));
            return detail;
        }

        static bool Ticked(Cell row) => Session.Find<CheckBox>(row).IsChecked;

        /// <summary>
        /// Tapping flips the box, so calling this twice on the same date unticks it again, as the
        /// credit test does to drop a week.
        /// </summary>
        static void Tick(Page detail, string date) => Session.Tap(Session.Find<CheckBox>(Week(detail, date)));

        /// <summary>Taps Sign Up and returns the alerts it brings, the first by default.</summary>
        static string SignUp(Session session, Page detail, int alert = 0)
        {
            // The count before the tap makes the index independent of earlier alerts; with alert
            // 1, for example, and two alerts already shown, it waits for a fourth alert and
            // returns Alerts[3], skipping the question asked before the result.
            var before = session.Alerts.Count;
            Session.Tap(Session.View<Button>(detail, "SignUp"));
            Session.Until(() => session.Alerts.Count > before + alert);
            return session.Alerts[before + alert];
        }

        [Fact]
        public void StudentSeesTheirOwnComingClassesOnceEach()
        {
            var page = Session.Student().Page;
            // The student's booked weeks span several dates, yet Home shows their class once; with
            // no pass and no credits the subscription and credit lines stay hidden.
            Assert.Equal(new[] { "Salsa Beginners @ Downtown Studio" }, Session.Rows(page, "LocationClasses").Select(row => Phone.Texts(row)[0]));
            Assert.Equal("Welcome Sam!", Session.View<Label>(page, "UserName").Text);
            Assert.False(Session.View<Label>(page, "UserSub").IsVisible);
            Assert.False(Session.View<Label>(page, "UserCredits").IsVisible);
        }

        [Fact]
        public void LocationListsItsClassesByDateWithoutTheUserLines()
        {
            var session = Session.Student();
            session.Choose("Downtown Studio");
            var page = session.Page;
            Assert.Equal("Downtown Studio", page.Title);
            // A location page hides the user block that Home shows.
            Assert.False(Session.View<StackLayout>(page, "UserInfo").IsVisible);
            Assert.Equal(new[] { "Salsa Beginners", "Performance Team" }, Session.Rows(page, "LocationClasses", 2).Select(row => Phone.Texts(row)[0]));
        }

        [Fact]
        public void TeacherSeesTheClassesTheyTeach()
        {
            var session = new Session();
            session.LogIn("tomas@example.com", "teach123");
            // A teacher's login lands on the Teacher page, which lists every class they teach
            // across locations.
            var page = session.Wait<Views.Teacher>();
            Assert.Equal(new[] { "Salsa Beginners @ Downtown Studio", "Bachata Intermediate @ Riverside Hall" },
                Session.Rows(page, "LocationClasses", 2).Select(row => Phone.Texts(row)[0]));
        }

        [Fact]
        public void ClassDetailListsTheWeeksInDateOrderWithTheBookedOnesTicked()
        {
            var session = Session.Student();
            session.Choose("Downtown Studio");
            var detail = Open(session, "Salsa Beginners");
            Assert.Equal("Tomas", Session.View<Label>(detail, "TeacherName").Text);
            Assert.Equal("6:00 PM - 7:00 PM", Session.View<Label>(detail, "ClassTime").Text);
            Assert.Equal("60 minutes", Session.View<Label>(detail, "ClassDuration").Text);
            Assert.StartsWith("Basic steps", Session.View<Label>(detail, "ClassDescription").Text);
            Assert.False(Session.View<StackLayout>(detail, "KioskLayout").IsVisible);

            var rows = Session.Rows(detail, "ClassWeeks");
            // Row 0 is the "All Weeks" toggle; the week rows follow it, each reading "Week n:
            // date".
            Assert.Equal("All Weeks", Phone.Texts(rows[0])[0]);
            var weeks = rows.Skip(1).Select(row => Phone.Texts(row)[0]).ToList();
            // The date is the part after ": " and is parsed back so that order and membership can
            // be checked as dates, not as text.
            var dates = weeks.Select(week => DateTime.Parse(week.Split(": ")[1])).ToList();
            Assert.Equal(dates.OrderBy(date => date), dates);
            // Rebuilds "Week n:" from the first two words, so numbering must start at 1 and follow
            // row order with no gaps.
            Assert.Equal(Enumerable.Range(1, weeks.Count).Select(n => $"Week {n}:"), weeks.Select(week => week.Split(' ')[0] + " " + week.Split(' ')[1]));
            Assert.Contains(DateTime.Today, dates);
            // The student's booked weeks are a week ago, next week and the week after; every other
            // row, today included, must be unticked.
            var booked = new[] { -7, 7, 14 }.Select(days => DateTime.Today.AddDays(days)).ToList();
            Assert.Equal(dates.Select(booked.Contains), rows.Skip(1).Select(Ticked));
            // The roster button in a week row is hidden for a student.
            Assert.False(Session.Find<Button>(rows[1]).IsVisible);

            // Ticking "All Weeks" ticks every row, itself included.
            Session.Tap(Session.Find<CheckBox>(rows[0]));
            Assert.All(Session.Rows(detail, "ClassWeeks"), row => Assert.True(Ticked(row)));
        }

        [Fact]
        public void TeacherAfterARestartSeesTheKioskPinAndStudentsButtons()
        {
            var session = new Session();
            session.LogIn("tomas@example.com", "teach123");
            session.Wait<Views.Teacher>();
            // After a restart the kiosk PINs load in the background, so the test waits for them
            // and for the class rows before opening the detail.
            session.Restart();
            Session.Until(() => Settings.KioskPins != null);
            Session.Rows(session.Page, "LocationClasses", 2);
            var detail = Open(session, "Salsa Beginners");
            Assert.Equal("Kiosk PIN: 4821", Session.View<Label>(detail, "KioskPin").Text);
            // For the teacher every row, "All Weeks" included, shows the roster button.
            Assert.All(Session.Rows(detail, "ClassWeeks"), row => Assert.True(Session.Find<Button>(row).IsVisible));
        }

        [Fact]
        public void WithoutCreditsOrAPassASignUpPointsToTheStore()
        {
            var session = Session.Student();
            var detail = TickAtDowntown(session, "Salsa Beginners", 0);
            Assert.StartsWith("No credits available: Please go to our store", SignUp(session, detail));
            // With the network off the same sign-up gives the generic error instead of the store
            // prompt.
            session.Network(false);
            Assert.Equal("Error: Something went wrong with your sign-up. Please try again later.", SignUp(session, detail));
        }

        [Fact]
        public void CreditsPayForWeeksWhileTheyLastAndComeBackWhenAWeekIsDropped()
        {
            var session = Session.Student();
            // One credit covers one week: ticking today and 21 days ahead asks for two, so the
            // sign-up is refused.
            session.Buy("Class Credits", "Single Class Credit");
            var detail = TickAtDowntown(session, "Salsa Beginners", 0);
            Tick(detail, Day(21));
            Assert.StartsWith("No credits available:", SignUp(session, detail));

            // Unticking the second week leaves one week, which the single credit pays for, leaving
            // 0.
            Tick(detail, Day(21));
            Assert.Equal($"Success: You have successfully signed up for the Salsa Beginners class: {Day(0)}.", SignUp(session, detail));
            Assert.Equal(0, Credits());

            // Today is now booked, so unticking it and signing up drops that week and the credit
            // returns to 1.
            Tick(detail, Day(0));
            Assert.Equal("Success: You are no longer attending 1 week(s) of Salsa Beginners.", SignUp(session, detail));
            Assert.Equal(1, Credits());
        }

        /// <summary>
        /// Reads the balance straight from the server by blocking on the request's Result, so it
        /// checks what was stored and not what the page shows.
        /// </summary>
        static int? Credits() => Newtonsoft.Json.JsonConvert.DeserializeObject<UserDetail>(Web.GetUserDetail(Settings.UserId).Result).credits_remaining;

        [Fact]
        public void SigningUpAgainForBookedWeeksSaysSo()
        {
            var session = Session.Student();
            var detail = Open(session, "Salsa Beginners");
            // Nothing new is ticked, since the booked weeks already show as ticked, so Sign Up
            // answers that the student is already signed up.
            Assert.Equal("Success: You are already signed up for this class!", SignUp(session, detail));
        }

        [Fact]
        public void AnExclusiveClassNeedsABackstagePass()
        {
            var session = Session.Student();
            // Performance Team has a week two days ahead; without a pass the sign-up is refused.
            var detail = TickAtDowntown(session, "Performance Team", 2);
            Assert.Equal("7:30 PM - 9:00 PM", Session.View<Label>(detail, "ClassTime").Text);
            Assert.StartsWith("Error: This class is exclusive to Backstage Pass holders.", SignUp(session, detail));
        }

        [Fact]
        public void AnApprovedUnusedPassSignsUpAndThenShowsOnHomeAndInTheRoster()
        {
            var session = Session.Student();
            session.Buy("Backstage Pass", "Backstage Pass");
            var detail = TickAtDowntown(session, "Performance Team", 2);
            // The pass question comes first, so the result is the second alert and the question is
            // the one before last.
            Assert.Equal($"Success!: You have successfully signed up for the Performance Team class: {Day(2)}.", SignUp(session, detail, 1));
            Assert.StartsWith("You have an unused Backstage Pass: If approved, your existing Backstage Pass", session.Alerts[^2]);

            session.Restart();
            // After the restart the user detail is loaded in the background; once its expiry is
            // set, Home shows the pass as valid through the end of next month.
            Session.Until(() => Settings.UserDetail.expires != null);
            session.Choose("Home");
            Assert.Equal($"Your Backstage Pass is valid through the end of {DateTime.Today.AddMonths(1):MMMM yyyy}.", Session.View<Label>(session.Page, "UserSub").Text);

            session.Choose("Log Out");
            // A second teacher account logs in to open the Performance Team roster for the booked
            // day.
            session.LogIn("lena@example.com", "teach456");
            session.Wait<Views.Teacher>();
            Session.Tap(Session.Find<Button>(Week(Open(session, "Performance Team"), Day(2))));
            var roster = session.Wait<Views.Roster>();
            Assert.Equal("7:30 PM - 9:00 PM", Session.View<Label>(roster, "ClassTime").Text);
            // The first roster row gives the student's name, the pass and its expiry as month and
            // year.
            Assert.Equal(new[] { "Sam Okafor", "Backstage Pass", $"Expires: {DateTime.Today.AddMonths(1):MM/yyyy}" }, Phone.Texts(Session.Rows(roster, "RosterList")[0]));
        }

        [Fact]
        public void ADeclinedUnusedPassDropsOnlyTheWeekItBookedAndAsksAgain()
        {
            var session = Session.Student();
            session.Buy("Backstage Pass", "Backstage Pass");
            var detail = TickAtDowntown(session, "Salsa Beginners", 0);
            // Answer returns false for the unused pass question and true for any other prompt.
            session.Answer = title => title != "You have an unused Backstage Pass";
            // Declining the pass drops only the week it booked, today.
            Assert.Equal("Success!: You are no longer attending 1 week(s) of Salsa Beginners.", SignUp(session, detail, 1));

            session.Choose("Home");
            detail = TickAtDowntown(session, "Salsa Beginners", 0);
            // Next week is still ticked, so only the week the pass booked was dropped.
            Assert.True(Ticked(Week(detail, Day(7))));
            // This time answering turns the network off before declining, so the request fails
            // with the generic error while the pass question is still the alert before it.
            session.Answer = title => { session.Network(false); return false; };
            Assert.Equal("Error: Something went wrong with your sign-up. Please try again later.", SignUp(session, detail, 1));
            Assert.StartsWith("You have an unused Backstage Pass: If approved", session.Alerts[^2]);
        }

        [Fact]
        public void APassApprovedWithoutNetworkSaysSoButTheWeekStaysBooked()
        {
            var session = Session.Student();
            session.Buy("Backstage Pass", "Backstage Pass");
            var detail = TickAtDowntown(session, "Performance Team", 2);
            // The pass is approved but the network is cut first; the error shows, yet once the
            // network is back Home lists the class, so the week stayed booked.
            session.Answer = title => { session.Network(false); return true; };
            Assert.Equal("Error: Something went wrong with your sign-up. Please try again later.", SignUp(session, detail, 1));

            session.Network(true);
            session.Choose("Home");
            Assert.Contains("Performance Team @ Downtown Studio", Session.Rows(session.Wait<Views.ClassList>(), "LocationClasses", 2).Select(row => Phone.Texts(row)[0]));
        }

        [Fact]
        public void MaterialsOfABookedWeekOpenThroughThePhone()
        {
            var session = Session.Student();
            var detail = Open(session, "Salsa Beginners");
            // Opened from Home, the detail lists only the weeks 7 and 14 days ahead, not today or
            // last week.
            Assert.Equal(new[] { "All Weeks", $"Week 1: {Day(7)}", $"Week 2: {Day(14)}" }, Session.Rows(detail, "ClassWeeks").Select(row => Phone.Texts(row)[0]));
            // Next week has a materials icon and the week after does not.
            Assert.False(Session.Find<Icon>(Week(detail, Day(14))).IsVisible);
            Session.Tap(Session.Find<Icon>(Week(detail, Day(7))));
            var material = session.Wait<Views.Material>();
            Assert.Equal(new[] { "Salsa basics handout", "Practice music list" }, Session.Rows(material, "MaterialList", 2).Select(row => Phone.Texts(row)[0]));

            Session.Select(material, "MaterialList", row => Phone.Texts(row)[0] == "Salsa basics handout");
            Session.Select(material, "MaterialList", row => Phone.Texts(row)[0] == "Practice music list");
            // Phone.Opened keeps the URIs in the order they were opened; the second is built on
            // Settings.Url.
            Assert.Equal(new[] { "https://docs.google.com/document/export?format=pdf&id=1SalsaBasicsHandout", Settings.Url + "materials/practice-music.pdf" },
                Phone.Opened.Select(uri => uri.ToString()));
        }

        [Fact]
        public void RosterCountsWhoSignedInAndTheServerKeepsIt()
        {
            var session = new Session();
            session.LogIn("tomas@example.com", "teach123");
            session.Wait<Views.Teacher>();
            var detail = Open(session, "Salsa Beginners");
            Session.Tap(Session.Find<Button>(Week(detail, Day(7))));
            var roster = session.Wait<Views.Roster>();
            var total = Session.View<Label>(roster, "TotalStudents");
            // The count is filled in after the roster loads, so the test waits for it before
            // reading.
            Session.Until(() => total.Text != null);
            Assert.Equal("1 of 2 students signed in", total.Text);
            // At first only the second student is signed in.
            Assert.Equal(new[] { false, true }, Session.Rows(roster, "RosterList").Select(Ticked));

            Session.Tap(Session.Find<CheckBox>(Session.Rows(roster, "RosterList")[0]));
            Assert.Equal("2 of 2 students signed in", total.Text);
            // Selecting the second row unticks that student, taking the count back to 1 of 2.
            Session.Select(roster, "RosterList", row => Phone.Texts(row)[0] == "Nina Kowalski");
            Assert.Equal("1 of 2 students signed in", total.Text);

            // The statuses are posted in the background: open the roster again until it has them.
            Session.Until(() =>
            {
                // Tapping the week's button again opens a fresh roster, read from session.Page.
                Session.Tap(Session.Find<Button>(Week(detail, Day(7))));
                return Session.Rows(session.Page, "RosterList", 2).Select(Ticked).SequenceEqual(new[] { true, false });
            });
            // The reopened roster shows the same count as before.
            Assert.Equal("1 of 2 students signed in", Session.View<Label>(session.Page, "TotalStudents").Text);
        }
    }
}
