/*
 * Shows the shopping cart page. It loads the cart lines and any applied promo from the web layer,
 * fills the item list, and sets the subtotal, discount and grand-total labels. The field subTotal
 * keeps the undiscounted sum so that removing a promo can restore it, while total carries any
 * discount and is the amount handed to Checkout. Quantity edits record the old text on focus and,
 * on unfocus, post an update or a removal, reloading the whole page when the server answers "0".
 * The apply-promo and remove-promo buttons switch between two groups of controls through
 * ShowPromoControls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using TelveTia.MenuItems;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Cart : ContentPage
    {
        private ObservableCollection<CartItem> itemList;
        private string oldQuantity;
	    private double total;
	    private double subTotal;

        public Cart()
        {
            InitializeComponent();
            LoadData();
            Title = "Cart";
        }

	    private async void LoadData()
	    {
		    var json = await Web.GetCartProducts();
		    // The response wraps the array in a data object, and these replacements strip that
		    // wrapper so the list deserializes directly: {"data":[{...}]} becomes [{...}], and
		    // {"data":[]} becomes [].
		    json = json.Replace("{\"data\":", "").Replace("}]}", "}]").Replace("[]}", "[]");
		    var products = JsonConvert.DeserializeObject<List<CartLine>>(json);
		    itemList = new ObservableCollection<CartItem>();
		    // Reset on every load, so a reload after a quantity change recomputes the sum from
		    // scratch instead of adding to the old one.
		    total = 0;
		    foreach (var product in products)
			    {
				    var p = new CartItem
					{
						Price = string.Format("{0:C}", product.price * product.quantity),
						Product = product.product,
						ProductId = product.id,
						PromoCode = product.promo_code,
						Quantity = product.quantity
				    };
				    itemList.Add(p);
				    // Each line counts unit price times quantity, so 2.50 × 3 adds 7.50 here and
				    // shows $7.50 in that row.
				    total += product.price * product.quantity;
			    }
		    subTotal = total;
		    SubTotal.Text = string.Format("{0:C}", subTotal);

			var promo = await Web.GetCartPromo();
			// Promo text is read as "CODE::amount": the part after "::" is parsed as the discount,
			// and the part before the first ":" as the code name. For example, "SAVE::5" gives
			// code SAVE and a discount of 5.00, while any other shape shows $0.00.
			if (promo.Contains("::"))
			    {
				    if (double.TryParse(promo.Substring(promo.IndexOf("::") + 2), out var discount))
					    {
						    Discount.Text = string.Format("{0:C}", discount);
						    total -= discount;
						    AppliedPromo.Text = "Applied Promo: " + promo.Substring(0, promo.IndexOf(":"));
						    ShowPromoControls(true);
					    }
				    else
				    {
					    Discount.Text = "$0.00";
					    ShowPromoControls(false);
				    }
			    }
		    else
		    {
			    Discount.Text = "$0.00";
				ShowPromoControls(false);
		    }
		    GrandTotal.Text = string.Format("{0:C}", total);
		    CartItems.ItemsSource = itemList;
	    }

	    private async void Quantity_OnUnfocused(object sender, EventArgs e)
	    {
		    var txt = ((Entry) sender).Text;
		    // Skips the request when the text is unchanged since focus, as recorded by
		    // Quantity_OnFocused.
		    if (oldQuantity == txt)
			    return;
		    // Exactly "0" removes the product instead of updating it, and the entry's ClassId
		    // carries the product id.
		    if (txt == "0")
		    {
			    var postData = @"cartToken=" + Settings.Cart + "&productId=" + ((Element)sender).ClassId;
			    var response = await Web.MakePostRequest(Settings.Url+"Store/RemoveProduct", postData);
			    if (response == "0")
			    {
				    LoadData();
			    }
		    }
		    else
		    {
			    var postData = @"cartToken=" + Settings.Cart + "&quantity=" + txt + "&productId=" + ((Element)sender).ClassId;
			    var response = await Web.MakePostRequest(Settings.Url + "Store/UpdateCart", postData);
			    if (response == "0")
				    LoadData();
		    }
	    }

	    private void Quantity_OnFocused(object sender, EventArgs e)
	    {
		    oldQuantity = ((Entry)sender).Text;
	    }

	    private void Checkout_OnClicked(object sender, EventArgs e)
	    {
			// total already has any applied promo discount subtracted.
			Navigation.PushAsync(new Checkout(total));
	    }

	    private async void ApplyPromo_OnClicked(object sender, EventArgs e)
	    {
		    var result = await Web.ApplyPromo(PromoCode.Text);
		    if(result == "Invalid")
				await DisplayAlert("Error", "You have entered an invalid promo code. Please check the code and try again.", "Ok");
		    else
		    {
			    if (result.Contains("::"))
			    {
				    if (double.TryParse(result.Substring(result.IndexOf("::") + 2), out var discount))
				    {
					    Discount.Text = string.Format("{0:C}", discount);
					    AppliedPromo.Text = "Applied Promo: " + result.Substring(0, result.IndexOf(":"));
						ShowPromoControls(true);
						total -= discount;
				    }
					else
					{
						Discount.Text = "$0.00";
						ShowPromoControls(false);
					}
			    }
				else
				{
					Discount.Text = "$0.00";
					ShowPromoControls(false);
				}
			    GrandTotal.Text = string.Format("{0:C}", total);
		    }
	    }

	    private async void RemovePromo_OnClicked(object sender, EventArgs e)
	    {
		    await Web.RemovePromo();
		    // Restores the undiscounted sum stored by LoadData.
		    total = subTotal;
		    GrandTotal.Text = string.Format("{0:C}", total);
		    Discount.Text = string.Format("{0:C}", 0);
			ShowPromoControls(false);
		}

	    /// <summary>
	    /// True shows the applied code and its remove button, and false shows the label, entry and
	    /// button for entering a code.
	    /// </summary>
	    private void ShowPromoControls(bool promoApplied)
	    {
		    AppliedPromo.IsVisible = promoApplied;
			RemovePromo.IsVisible = promoApplied;
		    PromoLabel.IsVisible = !promoApplied;
			ApplyPromo.IsVisible = !promoApplied;
		    PromoCode.IsVisible = !promoApplied;
	    }
    }
}
