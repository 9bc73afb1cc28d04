/*
 * Carries one cart line's product, quantity, promo code and a price kept as text.
 */
namespace TelveTia.MenuItems
{
    public class CartItem
    {
        public int ProductId { get; set; }
        public string Product { get; set; }
        public int Quantity { get; set; }
        public string Price { get; set; }
        public int PromoCode { get; set; }
    }
}
