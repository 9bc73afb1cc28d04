/*
 * Plain record of a class material: its file path and description.
 */
namespace TelveTia
{
    public class ClassMaterial
    {
        public string filepath { get; set; }
        public string description { get; set; }
    }
}
