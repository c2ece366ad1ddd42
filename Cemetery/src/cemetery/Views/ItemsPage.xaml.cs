/*
 * Lists items from an ItemsViewModel that the page creates and uses as its binding context. On
 * appearing it loads items only if the list is empty, then shows or hides the empty message.
 * Selecting an item or tapping add opens NewItemPage modally. Delete sends a "DeleteItem" message
 * carrying the item, and the view button opens the item's coordinates in the device map app.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Xamarin.Forms;
using Cemetery.Models;
using Cemetery.ViewModels;

namespace Cemetery.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class ItemsPage : ContentPage
    {
        /// <summary>
        /// The same instance as BindingContext, so every handler reads the list the XAML is bound
        /// to.
        /// </summary>
        ItemsViewModel viewModel;

        public ItemsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new ItemsViewModel();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Item;
            if (item == null)
                return;

            // The page is pushed without animation, with a detail view model wrapping the selected
            // item.
            await Navigation.PushModalAsync(new NavigationPage(new NewItemPage(new ItemDetailViewModel(item))), false);

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            // No detail view model is passed here, unlike OnItemSelected.
            await Navigation.PushModalAsync(new NavigationPage(new NewItemPage(null)), false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lblDebug.Text = "Items: " + viewModel.Items.Count.ToString() + "\r\n";

            // Loading only when empty keeps a return to this page from reloading the items;
            // lblDebug shows the count before and after.
            if (viewModel.Items.Count == 0)
                viewModel.LoadItemsCommand.Execute(null);

            CheckHasRecords();

            lblDebug.Text += "Items: " + viewModel.Items.Count.ToString() + "\r\n";

        }

        protected void OnDelete(object sender, EventArgs e)
        {
            // Throws InvalidCastException unless the sender is a MenuItem.
            var item = (Item)((MenuItem)sender).CommandParameter;

            if (item == null)
                return;

            MessagingCenter.Send(this, "DeleteItem", item);

            CheckHasRecords();

        }

        void CheckHasRecords()
        {
            if (viewModel.Items.Count == 0)
                EmptyMessage.IsVisible = true;
            else
                EmptyMessage.IsVisible = false;
        }

        async void ViewItem(object sender, EventArgs args)
        {
            var item = (Item)((Button)sender).CommandParameter;

            if (item == null)
                return;

            // Try double.Parse Method
            double latitude;
            // A stored value like "51.5" is read with a dot whatever the device's locale; the
            // locale's own form is tried after it.
            bool canConvertLat = double.TryParse(item.Lat, NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) || double.TryParse(item.Lat, out latitude);
            // When either coordinate fails to parse, the handler returns without opening the map
            // or telling the user.
            if (!canConvertLat)
                return;

            // Try double.Parse Method
            double longitude;
            bool canConvertLong = double.TryParse(item.Long, NumberStyles.Float, CultureInfo.InvariantCulture, out longitude) || double.TryParse(item.Long, out longitude);
            if (!canConvertLong)
                return;

            // NavigationMode.None shows the location without starting directions, and Name labels
            // the pin.
            await Xamarin.Essentials.Map.OpenAsync(latitude, longitude, new Xamarin.Essentials.MapLaunchOptions
            {
                Name = item.NameOnGrave,
                NavigationMode = Xamarin.Essentials.NavigationMode.None
            });


        }

        void RefreshData()
        {
            // Puts the list view into its refreshing state.
            ItemsListView.BeginRefresh();

            CheckHasRecords();


        }
    }
}
