/*
 * Shows the allotment site items in a list and handles the actions around them: editing an item,
 * deleting it, showing a site on a map, and uploading, downloading or resetting the stored data.
 * The view model owns the item list, and the page reloads it through LoadItemsCommand each time
 * the page appears or an App "RefreshGrid" message arrives. That subscription exists only while
 * the page is visible. The page does not delete items itself; it sends a "DeleteItem" message
 * carrying the item. After each change that can alter the item count, CheckHasRecords switches the
 * empty-list message and the filter picker on or off.
 */
using System;
using System.ComponentModel;
using System.IO;

using Xamarin.Forms;
using Xamarin.Essentials;
using Cemetery.Services;
using Cemetery.Models;
using Cemetery.ViewModels;
using Xamarin.Forms.Xaml;
using StorageManager;
using Plugin.Geolocator;

namespace Cemetery.Views
{
    [DesignTimeVisible(false)]
    public partial class AllotmentItemsPage : ContentPage
    {
        AllotmentItemsViewModel viewModel;
        /// <summary>
        /// Resolved once when the page is built; ResetData_Clicked resolves its own local of the
        /// same name, which hides this field.
        /// </summary>
        IStorage storage = DependencyService.Get<IStorage>();
        /// <summary>
        /// Resolved on every access; when no service is registered, each access creates a new
        /// AllotmentDataStore.
        /// </summary>
        IAllotmentDataStore<AllotmentItem> DataStore => DependencyService.Get<IAllotmentDataStore<AllotmentItem>>() ?? new AllotmentDataStore();

        public AllotmentItemsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new AllotmentItemsViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing keeps a hidden page from
            // reloading and stops subscriptions from piling up on repeated appearances.
            MessagingCenter.Subscribe<App>(this, "RefreshGrid", (sender) =>
            {
                RefreshGrid();
            });

            viewModel.LoadItemsCommand.Execute(null);

            // Appends a line on every appearance, so the debug text keeps growing.
            lblDebug.Text += $"Items: {viewModel.Items.Count}" + "\r\n";

            CheckHasRecords();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "RefreshGrid");
        }

        void RefreshGrid() {

            viewModel.LoadItemsCommand.Execute(null);
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as AllotmentItem;
            if (item == null)
                return;

            // Any active location listening is stopped before the detail page opens.
            if (CrossGeolocator.Current.IsListening) { 
                await CrossGeolocator.Current.StopListeningAsync();
            }

            var vm = new AllotmentItemDetailViewModel(item);

            // The modal page opens without animation. Once the push returns, the selection is
            // cleared so that tapping the same item again raises the event again.
            await Navigation.PushModalAsync(new NavigationPage(new AllotmentNewItemPage(vm)), false);

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }


        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new AllotmentNewItemPage()), false);
        }

        protected void OnDelete(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            var item = (AllotmentItem)mi.CommandParameter;

            if (item == null)
                return;

            // The count check runs straight after the message is sent, so it sees the list as the
            // subscribers leave it at that point.
            MessagingCenter.Send<AllotmentItemsPage, AllotmentItem>(this, "DeleteItem", item);

            CheckHasRecords();
        }

        void CheckHasRecords()
        {
            if (viewModel.Items.Count == 0)
            {
                EmptyMessage.IsVisible = true;
            }
            else
            {
                EmptyMessage.IsVisible = false;
            }

            // The picker shows only with three or more entries; with two entries it is hidden.
            FilterPicker.IsVisible = (FilterPicker.Items.Count > 2);

        }

        async void ViewItem(object sender, EventArgs args) {
            var b = ((Button)sender);
            var item = (AllotmentItem)b.CommandParameter;

            if (item == null)
                return;

            double latitude;
            // Lat and Long are stored as strings. If either fails to parse, the method returns
            // quietly and no map opens.
            if (!double.TryParse(item.Lat, out latitude))
                return;

            double longitude;
            if (!double.TryParse(item.Long, out longitude))
                return;

            await Map.OpenAsync(latitude,longitude,new MapLaunchOptions
            {
                Name = item.Name,
                NavigationMode = NavigationMode.None
            });

            return;
        }

        async void UploadData_Clicked(object sender, EventArgs e)
        {
            if (viewModel.Items.Count > 0)
            {
                if (!await DisplayAlert("Upload", "Upload Sites Data?", "Ok", "Cancel")) return;

                Webservice web = new Webservice();
                int result = 0;

                // The busy indicator stays up for the whole upload and is hidden before the result
                // is shown.
                ai.IsRunning = true;
                aiLayout.IsVisible = true;

                result = await web.AsyncUploadSites((int)StorageManager.Products.Allotments);

                aiLayout.IsVisible = false;
                ai.IsRunning = false;

                // Result codes: 0 is failure, and LastError is appended in brackets when it is not
                // empty. 1 is success, and LastError is put in front of the message, so "5" reads
                // "5 items uploaded…". Any other code shows LastError as the whole message.
                switch (result)
                {
                    case 0: // failure
                        await DisplayAlert("Upload Data", "An error occurred uploading data to the server." + (web.LastError != "" ? " (" + web.LastError + ")" : ""), "Ok");
                        break;
                    case 1: // success
                        await DisplayAlert("Upload Data", (web.LastError + " items uploaded to the server successfully"), "Ok");
                        RefreshGrid();
                        break;
                    default:
                        await DisplayAlert("Upload Data", (web.LastError), "Ok");
                        break;

                }


            }
            else await DisplayAlert("Upload", "There are no items to Upload", "Ok");

        }

        async void DownloadData_Clicked(object sender, EventArgs e)
        {
            string msg;
            msg = "Download latest sites data?";
            // The overwrite warning is added only when items already exist.
            if (viewModel.Items.Count > 0) msg += "  This will overwrite all your current data!";

            if (await DisplayAlert("Download", msg, "Ok", "Cancel"))
            {
                var web = new Webservice();

                switch (await web.AsyncDownloadSites((int)StorageManager.Products.Allotments))
                {
                    case 0: // failure
                        await DisplayAlert("Download", "Download unavailable, please try again later.", "Ok");
                        break;
                    case 1: // success
                        // The list is refreshed before the success alert is shown.
                        RefreshData();
                        await DisplayAlert("Download", "Sites data downloaded successfully", "Ok");
                        break;
                    default:
                        await DisplayAlert("Download", (web.LastError), "Ok");
                        break;

                }

            }
        }

        async void ResetData_Clicked(object sender, EventArgs e)
        {
            IStorage storage = DependencyService.Get<IStorage>();

            if (await DisplayAlert("Reset", "Reset Data?", "Ok", "Cancel"))
            {

                // Only .jpg files at the top level of the pictures directory are removed. Each
                // delete is tried on its own, so one failure does not stop the rest.
                string[] jpgFiles = Directory.GetFiles(storage.GetExternalPictureDirectory((int)StorageManager.Products.Allotments), "*.jpg",
                    SearchOption.TopDirectoryOnly);
                foreach (string jpgFile in jpgFiles)
                {
                    try
                    {
                        File.Delete(jpgFile);
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }


                // The storage file is deleted first, then the data store is reset, then the list
                // is refreshed.
                var storageFile = storage.StorageFile((int)StorageManager.Products.Allotments);

                try
                {
                    File.Delete(storageFile);
                }
                catch (Exception)
                {
                    // do nothing
                }


                await DataStore.ResetData();

                RefreshData();
            }

        }

        void RefreshData()
        {
            // This puts the list view into its refreshing state; CheckHasRecords runs right away
            // and uses the count held at that moment.
            ItemsListView.BeginRefresh();
            CheckHasRecords();
        }
    }
}
