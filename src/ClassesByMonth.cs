/*
 * Plain record of one class meeting in a month's listing: ids, date and start time, duration,
 * level, location, teacher name and picture, a materials flag, and a student status that stays
 * null when no status is attached.
 */
using System;

namespace TelveTia
{
    public class ClassesByMonth
    {
        public int class_id { get; set; }
        public int class_weeks_id { get; set; }
        public DateTime date { get; set; }
        public TimeSpan time { get; set; }
        public int duration { get; set; }
        public string level_name { get; set; }
        public string location_name { get; set; }
        public string first_name { get; set; }
        public string picture { get; set; }
        public int has_materials { get; set; }
        public string level_comments { get; set; }
        public int level_id { get; set; }
        public int? student_status_id { get; set; }
        public int teacher_user_id { get; set; }
        public int location_id { get; set; }
    }
}
