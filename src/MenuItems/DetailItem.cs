/*
 * Plain data for one class week: a text date, two ids, and flags for materials, teacher and
 * attendance.
 */
namespace TelveTia.MenuItems
{
    public class DetailItem
    {
        public string Date { get; set; }
        public bool HasMaterials { get; set; }
        public int ClassWeekId { get; set; }
        public int ClassId { get; set; }
        public bool Teacher { get; set; }
        public bool Attending { get; set; }
    }
}
