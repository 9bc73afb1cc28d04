/*
 * Plain record of a product category, with int flags and a product count.
 */
namespace TelveTia
{
    public class ProductCategory
    {
        public int id { get; set; }
        public string name { get; set; }
        public int obsolete { get; set; }
        public int is_sellable { get; set; }
        public int ProductCount { get; set; }
    }
}
