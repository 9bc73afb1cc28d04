/*
 * Plain record of one cart line: product name, unit price, quantity, promo number.
 */
namespace TelveTia
{
    public class CartLine
    {
        public int id { get; set; }
        public string product { get; set; }
        public double price { get; set; }
        public int quantity { get; set; }
        public int promo_code { get; set; }
    }
}
