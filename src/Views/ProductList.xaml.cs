/*
 * Shows the products of one category and lets the user add one to a cart. The constructor starts
 * LoadData, which fetches all products, keeps those whose product_category_id matches the category
 * and binds display items to Product. Each add-to-cart tap first makes sure Settings holds a cart
 * token, creating the cart on the server once, then posts the product with quantity one.
 */
using TelveTia.MenuItems;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelveTia.Views
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ProductList : ContentPage
    {
        ObservableCollection<ProductItem> productList;

        public ProductList( ProductCategoryItem item )
        {
            InitializeComponent();

            // LoadData is async void and not awaited, so the constructor goes on at LoadData's
            // first await and Title is set before the list is filled.
            LoadData( item.Id );
            Title = item.Description;
        }

        private async void LoadData(int id)
        {
            var response    = await Web.GetProducts();
            var allProducts = JsonConvert.DeserializeObject<List<Product>>(response);
            var productData = allProducts.Where(p => p.product_category_id == id);

            productList = new ObservableCollection <ProductItem>( );
            foreach( var p in productData )
            {
                // Recurring products get a suffix; for example, base_price 9.5 with recurring 1
                // shows as "$9.50/month" under an en-US culture.
                var price     = ( p.recurring == 1 ) ? "/month" : "";
                var prod      = new ProductItem()
                {
                    Id           = p.id,
                    Description  = p.description,
                    BasePrice    = $"{p.base_price:C}" + price,
                    Name         = p.name,
                    Picture      = p.picture
                };
                productList.Add(prod);
            }
            Product.ItemsSource = productList;
        }

        private async void AddToCartOnClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.Cart))
            {
                // The token is the ASCII text of user id, current time and a random number,
                // Base64-encoded; it is stored before CreateCart is posted, so later taps reuse
                // it.
                Settings.Cart = Convert.ToBase64String(Encoding.ASCII.GetBytes(Settings.UserId.ToString() + DateTime.Now + NextSecureRandom()));
                var parameters = $"cartToken={Settings.Cart}&userId={Settings.UserId}";
                await Web.MakePostRequest(Settings.Url + "Store/CreateCart", parameters);
            }

            Button button = (Button)sender;
            
            var post      = $"cartToken={Settings.Cart}&userId={Settings.UserId}&productId={button.ClassId}&quantity={1}&classWeeksId=-1&promo=" ;
            var result    = await Web.MakePostRequest(Settings.Url + "Store/AddToCart", post);

            // Only the exact reply "True" counts as success; any other reply shows nothing.
            if (result == "True")
            {
                var response = await DisplayAlert("Success!", "Successfully added to cart. Would you like to view your cart or continue shopping?", "View Cart", "Continue Shopping");
                if (response == true)
                {
                    await Navigation.PushAsync(new Cart());
                }
            }
        }

        private static int NextSecureRandom()
        {
            var bytes = new byte[4];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            // Masking the sign bit keeps the result non-negative, e.g. 0xFFFFFFFB (-5) becomes
            // 2147483643.
            return BitConverter.ToInt32(bytes, 0) & int.MaxValue;
        }
        
        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this event again with null, which this check ends.
            if (e.SelectedItem == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }
    }
}
