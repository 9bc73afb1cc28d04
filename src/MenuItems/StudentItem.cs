/*
 * Describes one student row: name, picture, user id, an attendance flag, and product and expiry
 * both held as text.
 */
namespace TelveTia.MenuItems
{
    public class StudentItem
    {
        public string Name { get; set; }
        public bool Attending { get; set; }
        public string Picture { get; set; }
        public string Product { get; set; }
        public string Expires { get; set; }
        public int UserId { get; set; }
    }
}
