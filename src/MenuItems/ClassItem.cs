/*
 * Carries one class or class week with teacher, level and location data, start and end dates, and
 * a list of nested weeks of the same type.
 */
using System;
using System.Collections.Generic;

namespace TelveTia.MenuItems
{
    public class ClassItem
    {
        public string TeacherName { get; set; }
        public string TeacherPhoto { get; set; }
        public string Description { get; set; }
        public int ClassId { get; set; }
        public string LevelName { get; set; }
        public DateTime Date { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Built from EndDate's abbreviated weekday, then DateString as stored, then EndDate as
        /// month/day/two-digit year; the day name and the slash both follow the current culture.
        /// </summary>
        public string DateRange => $"{EndDate:ddd} {DateString} - {EndDate:M/dd/yy}";
        public string DateString { get; set; }
        public string DayOfWeek { get; set; }
        public string Time { get; set; }
        public int Duration { get; set; }
        public string Day { get; set; }
        public int ClassWeekId { get; set; }
        public bool HasMaterials { get; set; }
        /// <summary>
        /// Copy makes a shallow clone, so a copied entry shares this same list instance with its
        /// source.
        /// </summary>
        public List<ClassItem> Weeks { get; set; }
        public int LevelId { get; set; }
        public int? StudentStatus { get; set; }
        public int TeacherUserId { get; set; }
        public int LocationId { get; set; }

        /// <summary>
        /// A week of its own with the same values, for a class's first session.
        /// </summary>
        public ClassItem Copy() => (ClassItem)MemberwiseClone();
    }
}
