/*
 * Shows the product categories in a list and opens a product list for the tapped one. The
 * constructor starts LoadData without awaiting it. LoadData fetches category JSON, keeps the
 * usable categories and binds them to the ProductCategories list. Tapping a row pushes ProductList
 * for that category and clears the selection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using TelveTia.MenuItems;
using System.Collections.ObjectModel;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;

namespace TelveTia.Views
{
	public partial class Store : ContentPage
	{
        private ObservableCollection<ProductCategoryItem> categoryList;

        public Store()
		{
			InitializeComponent();
            // Not awaited, so the title is set and the page can show before the categories arrive.
            LoadData();
            Title = "Store";

        }

        /// <summary>
        /// async void, because it is started from the constructor, which cannot await; exceptions
        /// here are not returned to the caller, so a failed request is caught and logged here.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                string content = await Web.GetProductCategories();

                // Unwraps the array from its data wrapper by text replacement, e.g.
                // {"data":[{...}]} becomes [{...}], so it deserializes as a plain list.
                string strippedContent = content.Replace("{\"data\":", "").Replace("}]}", "}]");

                var everything = JsonConvert.DeserializeObject<List<ProductCategory>>(strippedContent);

                var validCats = everything.Where(p => p.obsolete == 0 && p.is_sellable == 1 && p.ProductCount>0);

                categoryList = new ObservableCollection<ProductCategoryItem>();
                foreach (var thisCategory in validCats)
                {
                    ProductCategoryItem p = new ProductCategoryItem()
                    {
                        Id = thisCategory.id,
                        Description = thisCategory.name
                    };
                    categoryList.Add(p);
                }

                ProductCategories.ItemsSource = categoryList;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item, which returns
            // here.
            if (e.SelectedItem == null)
                return;

            var item = (ProductCategoryItem)e.SelectedItem;
            this.Navigation.PushAsync(new ProductList(item));

            ((ListView)sender).SelectedItem = null; // de-select the row
        }

    }
}
