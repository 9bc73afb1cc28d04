/*
 * Holds a product's id, name, description, picture and base price, with the price stored as text.
 */
namespace TelveTia.MenuItems
{
    public class ProductItem
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public string BasePrice { get; set; }
        public string Name { get; set; }
        public string Picture { get; set; }
    }
}
