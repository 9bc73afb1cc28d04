/*
 * Shows the materials for one class week and opens the chosen one outside the app. The constructor
 * copies the level and class ids, then starts a load that fetches JSON from the server, turns each
 * record into a MaterialItem in the shared collection and binds it to the list. Selecting a row
 * clears the selection, rebinds the list and passes the item to ViewMaterial, which builds the
 * final address.
 */
using TelveTia.MenuItems;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ListView = Xamarin.Forms.ListView;

namespace TelveTia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Material : ContentPage
    {
        readonly ObservableCollection<MaterialItem> materialList = new ObservableCollection<MaterialItem>();
        readonly int levelId;
        readonly int classId;

        public Material(ClassItem classItem, DetailItem week)
        {
            try
            {
                InitializeComponent();
                Title = classItem.LevelName;
                levelId = classItem.LevelId;
                classId = classItem.ClassId;
                // The load is not awaited, so the page appears before the list fills; levelId and
                // classId must already be set because the request uses them.
                LoadMaterials(week.ClassWeekId);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
        
        void OnMenuItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection below raises this event again with a null item, and this
            // check ends that second call.
            if (e.SelectedItem == null)
                return;
            var material = (MaterialItem)e.SelectedItem;
            ((ListView)sender).SelectedItem = null;
            MaterialList.ItemsSource = null;
            MaterialList.ItemsSource = materialList;
            ViewMaterial(material);
        }
        
        static void ViewMaterial(MaterialItem material)
        {
            try
            {
                if (material.Url.IndexOf("docs.google.com", StringComparison.Ordinal) > -1 && material.Url.IndexOf("/edit", StringComparison.Ordinal) > -1)
                {
                    // For ".../document/d/ABC/edit#x", temp is ".../document/d/ABC" and id becomes
                    // "ABC".
                    var temp = material.Url.Substring(0, material.Url.IndexOf("/edit", StringComparison.Ordinal));
                    var id = temp.Substring(temp.LastIndexOf("/", StringComparison.Ordinal) + 1);
                    // The item keeps the rewritten export link, which has no "/edit", so selecting
                    // it again skips this branch.
                    material.Url = $"https://docs.google.com/document/export?format=pdf&id={id}";
                }
                // Any address with no "http" in it is treated as relative and prefixed with the
                // server URL; a malformed Uri throws into the catch below.
                Device.OpenUri(new Uri(material.Url.IndexOf("http", StringComparison.CurrentCultureIgnoreCase) == -1 ? Settings.Url + material.Url : material.Url));
            }
            catch
            {
                //ignored
            }
        }

        async void LoadMaterials(int id)
        {
            var response = await Web.GetString($"{Settings.Url}Class/GetClassMaterials?classWeeksId={id}&classId={classId}&levelId={levelId}");
            var materials = JsonConvert.DeserializeObject<List<ClassMaterial>>(response);
            foreach (var item in materials)
            {
                var mItem = new MaterialItem { Url = item.filepath, Name = item.description };
                materialList.Add(mItem);
            }
            MaterialList.ItemsSource = materialList;
        }
    }
}
