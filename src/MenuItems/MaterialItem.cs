/*
 * Pairs a material's display name with its address, both held as strings.
 */
namespace TelveTia.MenuItems
{
    public class MaterialItem
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
