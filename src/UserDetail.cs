/*
 * The signed-in user's details, parsed by Settings.UserDetail from UserDetailString;
 * credits_remaining may be null.
 */
namespace TelveTia
{
    public class UserDetail
    {
        public int teacher { get; set; }
        public string email { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string expires { get; set; }
        public int? credits_remaining { get; set; }
    }
}
