/*
 * Location record; Settings.Locations parses a list of these from LocationString.
 */
namespace TelveTia
{
    public class Location
    {
        public int id { get; set; }
        public string name { get; set; }
        public string picture { get; set; }
        public int obsolete { get; set; }
    }
}
