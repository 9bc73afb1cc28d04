/*
 * Location id paired with a token; Settings.KioskPins parses a list of these.
 */
namespace TelveTia
{
    public class KioskPin
    {
        public int location_id { get; set; }
        public string token { get; set; }
    }
}
