/*
 * Reflects over Item to build an entry for each string property except Id and a switch for each
 * bool property, skipping every other type. The page is its own binding context, so each field
 * binds through its Item property. Save broadcasts that item with the "AddItem" message before
 * popping the modal page, so listeners get the edits first; Cancel only pops.
 */
using System;
using Cemetery.Models;
using Cemetery.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Cemetery.Views
{
    /// <summary>
    /// Adds or edits a cemetery item: one field per property of Item, bound to a copy of it that
    /// only Save sends to the store.
    /// </summary>
    public class NewItemPage : ContentPage
    {
        public Item Item { get; set; }

        public NewItemPage(ItemDetailViewModel viewModel)
        {
            // The JSON round trip yields a separate object, so typing into the fields leaves the
            // view model's item unchanged until Save; a new item gets an empty Id and the current
            // time for both dates.
            Item = viewModel?.Item != null ? JsonConvert.DeserializeObject<Item>(JsonConvert.SerializeObject(viewModel.Item)) : new Item { Id = "", CreatedDate = DateTime.Now, InspectionDate = DateTime.Now };
            Title = "Item";

            var fields = new StackLayout { Padding = 15 };
            foreach (var property in typeof(Item).GetProperties())
            {
                View field;
                if (property.PropertyType == typeof(string) && property.Name != "Id")
                    field = new Entry { AutomationId = property.Name, Placeholder = property.Name };
                else if (property.PropertyType == typeof(bool))
                    field = new Switch { AutomationId = property.Name };
                else
                    continue;
                // Paths begin with "Item." because BindingContext is set to the page itself at the
                // end of the constructor.
                field.SetBinding(property.PropertyType == typeof(bool) ? Switch.IsToggledProperty : Entry.TextProperty, "Item." + property.Name);
                fields.Children.Add(new Label { Text = property.Name });
                fields.Children.Add(field);
            }
            Content = new ScrollView { Content = fields };

            ToolbarItems.Add(new ToolbarItem("Cancel", null, Cancel_Clicked));
            ToolbarItems.Add(new ToolbarItem("Save", null, Save_Clicked));
            BindingContext = this;
        }

        async void Save_Clicked()
        {
            MessagingCenter.Send(this, "AddItem", Item);
            await Navigation.PopModalAsync();
        }

        async void Cancel_Clicked()
        {
            await Navigation.PopModalAsync();
        }
    }
}
