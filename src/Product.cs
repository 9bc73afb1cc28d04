/*
 * Plain record of a store product: name, description, base price, picture and category id, with
 * recurring held as an int.
 */
namespace TelveTia
{
    public class Product
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public double base_price { get; set; }
        public string picture { get; set; }
        public int recurring { get; set; }
        public int product_category_id { get; set; }
    }
}
