/*
 * Holds a product category as a numeric id plus its description text.
 */
namespace TelveTia.MenuItems
{
    public class ProductCategoryItem
    {
        public int Id { get; set; }
        public string Description { get; set; }
    }
}
