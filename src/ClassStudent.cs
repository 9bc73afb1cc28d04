/*
 * Plain record of one student's entry: status id, expiry text, name, picture, product and user id.
 */
namespace TelveTia
{
    public class ClassStudent
    {
        public int student_status_id { get; set; }
        public string expires { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string picture { get; set; }
        public string product { get; set; }
        public int user_id { get; set; }
    }
}
