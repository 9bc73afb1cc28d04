/*
 * Plain record pairing a user id with an admin flag.
 */
namespace TelveTia
{
    public class UserPassword
    {
        public int id { get; set; }
        public int admin { get; set; }
    }
}
