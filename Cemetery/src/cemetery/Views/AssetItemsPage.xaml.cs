/*
 * Shows the asset items held by AssetItemsViewModel and connects the page's controls to editing,
 * map display, deletion and the upload, download and reset of the asset-management data.
 * OnAppearing loads the items and subscribes to "RefreshGrid" from App, so another part of the app
 * can ask this page to reload, and OnDisappearing removes that subscription. Deletion happens
 * elsewhere: the page only sends "DeleteItem" with the chosen item through MessagingCenter. Upload
 * and download go through Webservice, and its integer result decides which message is shown. Reset
 * deletes the stored pictures and the storage file, then clears DataStore.
 */
using Xamarin.Forms;
using Cemetery.Models;
using System;
using System.ComponentModel;
using Cemetery.ViewModels;
using Xamarin.Essentials;
using System.IO;
using Cemetery.Services;
using Plugin.Geolocator;
using Xamarin.Forms.Xaml;

namespace Cemetery.Views
{
	[DesignTimeVisible(false)]
	public partial class AssetItemsPage : ContentPage
    {
        AssetItemsViewModel viewModel;
        /// <summary>
        /// Resolved again on each access, falling back to a new AssetDataStore when no
        /// implementation is registered with DependencyService.
        /// </summary>
        private IAssetDataStore<AssetItem> DataStore => DependencyService.Get<IAssetDataStore<AssetItem>>() ?? new AssetDataStore();
        /// <summary>
        /// Resolved once, when the page is constructed.
        /// </summary>
        StorageManager.IStorage storage = DependencyService.Get<StorageManager.IStorage>();

        public AssetItemsPage()
        {
            InitializeComponent();

            // The same instance is the binding context and the source of Items for every handler
            // below, so the checks here read what the list shows.
            BindingContext = viewModel = new AssetItemsViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed on every appearance and unsubscribed in OnDisappearing, so a page shown
            // again receives "RefreshGrid" once per message.
            MessagingCenter.Subscribe<App>(this, "RefreshGrid", (sender) => { RefreshGrid(); });

            viewModel.LoadItemsCommand.Execute(null);

            // Appended rather than replaced, so the label gains one line per appearance.
            lblDebug.Text += "Items: " + viewModel.Items.Count.ToString() + "\r\n";


            // Run after loading so the empty message and the filter picker match the current
            // items.
            CheckHasRecords();
        }

   

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<App>(this, "RefreshGrid");
        }

        void RefreshGrid()
        {
            viewModel.LoadItemsCommand.Execute(null);
        }

       

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as AssetItem;
            if (item == null)
                return;

            if (Plugin.Geolocator.CrossGeolocator.Current.IsListening)
                await CrossGeolocator.Current.StopListeningAsync();

            // The tapped item is wrapped in an AssetItemDetailViewModel and opened modally inside
            // a NavigationPage, without animation; clearing SelectedItem afterwards lets the same
            // row be tapped again.
            await Navigation.PushModalAsync(new NavigationPage(new AssetNewItemPage(new AssetItemDetailViewModel(item))),false);

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            // The same page as for editing, but with null in place of a detail view model.
            await Navigation.PushModalAsync(new NavigationPage(new AssetNewItemPage(null)),false);
        }

        protected void OnDelete(object sender, EventArgs e)
        {
            // get the MenuItem that was clicked
            var _item = (AssetItem)((MenuItem)sender).CommandParameter;

            if (_item == null)
                return;

            // The item is not removed here; whatever subscribes to "DeleteItem" from
            // AssetItemsPage does the removal.
            MessagingCenter.Send<AssetItemsPage, AssetItem>(this, "DeleteItem", _item);
            CheckHasRecords();
        }

        void CheckHasRecords()
        {
            // The empty message shows only when Items has no entries. The filter picker needs more
            // than two entries to be shown, so a picker with 2 entries stays hidden and one with 3
            // appears.
            if (viewModel.Items.Count == 0)
                EmptyMessage.IsVisible = true;
            else
                EmptyMessage.IsVisible = false;

            //
            // make the filter combo visible only when there are multiple filters to select from.
            //
            FilterPicker.IsVisible = FilterPicker.Items.Count > 2;
        }

        async void ViewItem(object sender, EventArgs args)
        {
            // get the parameter sent by the CommandParameter.
            // this holds the record clicked in the grid.
            var _item = (AssetItem)((Button)sender).CommandParameter;

            //
            // don't do any processing if no item returned
            //
            if (_item == null)
                return;

            //
            // Get GPS location from item
            // open the default mapping app to show the item
            //
            if (!double.TryParse(_item.Lat, out double latitude))
                return;
            // Lat and Long are stored as strings; if either does not parse as a double, for
            // example "abc", the handler returns and no map opens.
            if (!double.TryParse(_item.Long, out double longitude))
                return;

            // NavigationMode.None opens the default map app at the point with the item's name,
            // without asking for directions.
            await Map.OpenAsync(latitude, longitude, new MapLaunchOptions
            {
                Name = _item.DisplayName,
                NavigationMode = NavigationMode.None
            });
        }


        /// <summary>
        /// upload the data from tablet to the web
        /// </summary>
        async void UploadData_Clicked(object sender, EventArgs e)
        {
            // Upload is offered only when the list has items; otherwise the user is told there is
            // nothing to send.
            if (viewModel.Items.Count > 0)
            {
                if (!await DisplayAlert("Upload", "Upload Sites Data?", "Ok", "Cancel"))
                    return;

                // The activity indicator and its layout stay visible for the whole web call and
                // are hidden before any result is shown.
                ai.IsRunning = true;
				aiLayout.IsVisible = true;

				Webservice web = new Webservice();
                int iReturn = await web.AsyncUploadSites((int)StorageManager.Products.AssetManagement);
				aiLayout.IsVisible = false;
				ai.IsRunning = false;
				// 0 means failure, with LastError added in brackets when it is not empty; 1 means
				// success, with LastError holding the count that starts the message; any other
				// value shows LastError alone.
				switch (iReturn)
				{
					case 0:
						await DisplayAlert("Upload Data", "An error occurred uploading data to the server." + (web.LastError != "" ? " (" + web.LastError + ")":"") , "Ok");
						break;

					case 1:
						await DisplayAlert("Upload Data", web.LastError + " items uploaded to the server successfully", "Ok");
                        // Reloads the list after a successful upload.
                        RefreshGrid();
						break;

					default:
						await DisplayAlert("Upload Data", web.LastError, "Ok");
						break;
				}
            }
            else
                await DisplayAlert("Upload", "There are no items to Upload", "Ok");

        }



        async void DownloadData_Clicked(object sender, EventArgs e)
        {
            string msg ="Download latest sites data?";
            // The overwrite warning is added only when there are local items that could be lost.
            if (viewModel.Items.Count > 0)
                msg += "  This will overwrite all your current data!";

            if (await DisplayAlert("Download", msg, "Ok", "Cancel"))
            {
                Webservice web = new Webservice();
                int iReturn = await web.AsyncDownloadSites((int)StorageManager.Products.AssetManagement);
                // 0 means the download was unavailable; 1 refreshes the list before confirming;
                // any other value shows LastError.
                switch (iReturn)
                {
                    case 0:
                        await DisplayAlert("Download", "Download unavailable, please try again later.", "Ok");
                        break;

                    case 1:
                        RefreshData();
                        await DisplayAlert("Download", "Sites data downloaded successfully", "Ok");
                        break;

                    default:
                        await DisplayAlert("Download", web.LastError, "Ok");
                        break;
                }
            }
        }

        /// <summary>
        /// reset any data that has been added in the tablets grid (not on the website)
        /// Shold only be used to remove any test / error data.
        /// </summary>
        async void ResetData_Clicked(object sender, EventArgs e)
        {
            StorageManager.IStorage storage = DependencyService.Get<StorageManager.IStorage>();

            if (await DisplayAlert("Reset", "Reset Data?", "Ok", "Cancel"))
            {
                // Only .jpg files at the top level of the asset-management picture directory are
                // removed.
                string[] files = Directory.GetFiles(storage.GetExternalPictureDirectory((int)StorageManager.Products.AssetManagement), "*.jpg", System.IO.SearchOption.TopDirectoryOnly);
                foreach (string file in files)
                {
                    //
                    // attempt to remove file
                    //
                    try
                    {
                        // Failures are ignored, so one file that cannot be deleted does not stop
                        // the rest.
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }

                //
                // delete the storage file
                //
                string storageFile = storage.StorageFile((int)StorageManager.Products.AssetManagement);
                //
                // attempt to remove file
                //
                try
                {
                    // A failed delete of the storage file is ignored, and the in-memory reset
                    // below still runs.
                    File.Delete(storageFile);
                }
                catch (Exception)
                {
                }

                //
                // remove the data from memory
                //
                await DataStore.ResetData();
                // Runs after the stored data is cleared, so the list and the empty message reflect
                // the reset.
                RefreshData();
            }
        }

        void RefreshData()
        {
            // Starts the list view's own refresh state instead of running LoadItemsCommand
            // directly, then updates the empty message and the filter picker.
            ItemsListView.BeginRefresh();
            CheckHasRecords();
        }
    }
}
