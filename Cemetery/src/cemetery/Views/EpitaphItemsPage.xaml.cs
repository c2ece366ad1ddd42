/*
 * Shows the epitaph items held by EpitaphItemsViewModel and reloads them through its
 * LoadItemsCommand each time the page appears, or when an App "RefreshGrid" message arrives while
 * the page is showing. Tapping a row or the add button opens EpitaphNewItemPage modally, given a
 * detail view model for an existing item or null for a new one. Deletion is passed on as a
 * "DeleteItem" message instead of being done here. The upload, download and reset buttons work
 * through a Webservice or delete stored pictures and the storage file, then update the empty
 * message and filter visibility through CheckHasRecords.
 */
using System;
using System.IO;
using System.ComponentModel;
using Xamarin.Forms;

using Cemetery.Models;
using Cemetery.Views;
using Cemetery.ViewModels;
using Cemetery.Services;
using Xamarin.Essentials;
using Plugin.Geolocator;
using StorageManager;

namespace Cemetery.Views
{
    [DesignTimeVisible(false)]
    public partial class EpitaphItemsPage : ContentPage
    {
        EpitaphItemsViewModel viewModel;

        /// <summary>
        /// Resolved again on every access, and falls back to a new EpitaphDataStore when no
        /// implementation is registered.
        /// </summary>
        IEpitaphDataStore<EpitaphItem> DataStore => DependencyService.Get<IEpitaphDataStore<EpitaphItem>>() ?? new EpitaphDataStore();

        /// <summary>
        /// Resolved once when the page is created; ResetData_Clicked looks up its own local
        /// instance instead.
        /// </summary>
        private IStorage storage = DependencyService.Get<IStorage>();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the unsubscribe in OnDisappearing, so a hidden page does not reload and
            // repeated appearances do not stack subscriptions.
            MessagingCenter.Subscribe<App>(this, "RefreshGrid", (sender) => { RefreshGrid(); });
            viewModel.LoadItemsCommand.Execute(null);
            // Appends rather than replaces, so the debug label gains a line on every appearance.
            lblDebug.Text += "Items: " + viewModel.Items.Count.ToString() + "\r\n";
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

        public EpitaphItemsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new EpitaphItemsViewModel();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as EpitaphItem;
            if (item == null)
                return;

            // Any running location listener is stopped before the editor opens.
            if (CrossGeolocator.Current.IsListening)
            {
                await CrossGeolocator.Current.StopListeningAsync();
            }

            // Opens without animation; the list selection is cleared afterwards so the same row
            // can be tapped again.
            await Navigation.PushModalAsync(new NavigationPage(new EpitaphNewItemPage(new EpitaphItemDetailViewModel(item))), false);

            // Manually deselect item.
            ItemsListView.SelectedItem = null;
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new EpitaphNewItemPage(null)), false);
        }

        protected void OnDelete(object sender, EventArgs e)
        {
            var item = (EpitaphItem)((MenuItem)sender).CommandParameter;
            if (item == null)
                return;
            // MessagingCenter.Send runs its subscribers before returning, so CheckHasRecords sees
            // Items as those handlers left it.
            MessagingCenter.Send(this, "DeleteItem", item);
            CheckHasRecords();
        }

        private void CheckHasRecords()
        {
            if (viewModel.Items.Count == 0)
            {
                EmptyMessage.IsVisible = true;
            }
            else
            {
                EmptyMessage.IsVisible = false;
            }
            // The picker shows only with more than two entries: three entries show it, two hide
            // it. The filter grid always follows the picker.
            FilterPicker.IsVisible = FilterPicker.Items.Count > 2;
            grdFilter.IsVisible = FilterPicker.IsVisible;
        }

        async void ViewItem(object sender, EventArgs args)
        {
            var item = (EpitaphItem)((Button)sender).CommandParameter;
            if (item == null)
                return;
            try
            {
                // The lowercased check accepts both http and https links. A null or non-link value
                // opens nothing, and any exception, including a null url, is swallowed.
                if (item.HeritEDGEUrl.ToLower().StartsWith("http"))
                {
                    await Xamarin.Essentials.Browser.OpenAsync(item.HeritEDGEUrl, BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception)
            {
            }
        }

        async void UploadData_Clicked(object sender, EventArgs e)
        {
            if (viewModel.Items.Count > 0)
            {
                if (!await DisplayAlert("Upload", "Upload Sites Data?", "Ok", "Cancel"))
                    return;
                // The busy indicator covers only the upload call and is hidden before any result
                // alert.
                ai.IsRunning = true;
                aiLayout.IsVisible = true;
                Webservice web = new Webservice();
                // Result codes: 0 means failure, 1 means success, and any other value shows
                // LastError as the whole message.
                int result = await web.AsyncUploadSites((int)StorageManager.Products.Epitaph);
                aiLayout.IsVisible = false;
                ai.IsRunning = false;
                switch (result)
                {
                    case 0:
                        await DisplayAlert("Upload Data", "An error occurred uploading data to the server." + ((web.LastError != "") ? " (" + web.LastError + ")" : ""), "Ok");
                        break;
                    case 1:
                        // On success LastError holds the count text, so "5" becomes "5 items
                        // uploaded to the server successfully".
                        await DisplayAlert("Upload Data", web.LastError + " items uploaded to the server successfully", "Ok");
                        RefreshGrid();
                        break;
                    default:
                        await DisplayAlert("Upload Data", web.LastError, "Ok");
                        break;
                }
            }
            else
            {
                await DisplayAlert("Upload", "There are no items to Upload", "Ok");
            }
        }

        async void DownloadData_Clicked(object sender, EventArgs e)
        {
            string msg = "Download latest sites data?";
            // The overwrite warning is added only when there are items to lose.
            if (viewModel.Items.Count > 0)
                msg += "  This will overwrite all your current data!";
            if (await DisplayAlert("Download", msg, "Ok", "Cancel"))
            {
                Webservice web = new Webservice();
                switch (await web.AsyncDownloadSites((int)StorageManager.Products.Epitaph))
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

        async void ResetData_Clicked(object sender, EventArgs e)
        {
            IStorage storage = DependencyService.Get<IStorage>();
            if (await DisplayAlert("Reset", "Reset Data?", "Ok", "Cancel"))
            {
                // Only .jpg files directly in the "EP" picture folder are removed. Each failed
                // delete is ignored so the rest still go.
                string[] files = Directory.GetFiles(storage.GetExternalPictureDirectory("EP"), "*.jpg", SearchOption.TopDirectoryOnly);
                foreach (string path in files)
                {
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch (Exception)
                    {
                    }
                }
                // The "EP" storage file is deleted next, and a failure here still lets the data
                // store reset run.
                string storageFile = storage.StorageFile("EP");
                try
                {
                    System.IO.File.Delete(storageFile);
                }
                catch (Exception)
                {
                }
                // The store is reset only after the files are gone, and then the list is
                // refreshed.
                await DataStore.ResetData();
                RefreshData();
            }
        }

        private void RefreshData()
        {
            // Starts the list view's refresh state and then updates the empty message and filter
            // from the current Items count.
            ItemsListView.BeginRefresh();
            CheckHasRecords();
        }
    }
}
