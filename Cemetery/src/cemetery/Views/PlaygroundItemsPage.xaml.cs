using System;
using System.ComponentModel;
using System.Linq;
using StorageManager;
using System.IO;

using Xamarin.Forms;
using Plugin.Geolocator;
using Xamarin.Essentials;
using Cemetery.Models;
using Cemetery.ViewModels;
using Plugin.Geolocator.Abstractions;
using Cemetery.Services;

namespace Cemetery.Views
{
	[DesignTimeVisible(false)]
	public partial class PlaygroundItemsPage : ContentPage
	{
		/// <summary>
		/// Set once in the constructor and also used as BindingContext, so the XAML bindings
		/// (Items, IsBusy, LoadItemsCommand, filter) and this code share the same instance.
		/// </summary>
		PlaygroundItemsViewModel viewModel;
		
		/// <summary>
		/// Resolved on every access; when no implementation is registered with DependencyService a
		/// new PlaygroundDataStore is created each time.
		/// </summary>
		IPlaygroundDataStore<PlaygroundItem> DataStore => DependencyService.Get<IPlaygroundDataStore<PlaygroundItem>>() ?? new PlaygroundDataStore();

		IStorage storage = Xamarin.Forms.DependencyService.Get<IStorage>();
		
		public PlaygroundItemsPage()
		{
			InitializeComponent();

			BindingContext = viewModel = new PlaygroundItemsViewModel();
		}

		//***************************************************
		// Load the data
		//***************************************************
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Refresh the Sites Grid when Downloading data
			MessagingCenter.Subscribe<App>(this, "RefreshGrid", (sender) =>
			{
				RefreshGrid();
			});

			// Set the Grid ItemsSource.
			viewModel.LoadItemsCommand.Execute(null);

			// Appends on every appearance; the label is hidden in the XAML.
			lblDebug.Text += "Items: " + viewModel.Items.Count.ToString() + "\r\n";
			
			CheckHasRecords();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<App>(this, "RefreshGrid");
		}
		//***************************************************

		//***************************************************
		// Reload Grid
		//***************************************************
		void RefreshGrid()
		{
			viewModel.LoadItemsCommand.Execute(null);
		}
		//***************************************************

		//***************************************************
		// Select an item from the Grid
		//***************************************************
		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			// The ListView also raises this event when SelectedItem is cleared below, which
			// arrives here as null.
			var item = args.SelectedItem as PlaygroundItem;
			if (item == null)
				return;

			// Location listening is stopped before the edit page is opened.
			if (CrossGeolocator.Current.IsListening)
				await CrossGeolocator.Current.StopListeningAsync();

			await Navigation.PushModalAsync(new NavigationPage(new PlaygroundNewItemPage(new PlaygroundItemDetailViewModel(item))), false);

			// Clearing the selection lets the same row be tapped again to reopen it.
			ItemsListView.SelectedItem = null;
		}
		//***************************************************

		//***************************************************
		// Click event on 'Add' icon
		//***************************************************
		async void AddItem_Clicked(object sender, EventArgs e)
		{
			await Navigation.PushModalAsync(new NavigationPage(new PlaygroundNewItemPage(null)), false);
		}
		//***************************************************

		//***************************************************
		// Delete selected icon
		//***************************************************
		protected void OnDelete(object sender, EventArgs e)
		{
			var item = (PlaygroundItem)((MenuItem)sender).CommandParameter;
			if (item == null)
				return;
				
			// The delete itself is done by whoever handles "DeleteItem"; the page only sends the
			// message.
			MessagingCenter.Send<PlaygroundItemsPage, PlaygroundItem>(this, "DeleteItem", item);

			// Runs straight after the send, so it sees whatever Items holds once the message
			// handlers have run.
			CheckHasRecords();
		}
		//***********************************************

		//***************************************************
		// Display 'NO RECORDS' message if there are no items
		//***************************************************
		void CheckHasRecords()
		{
			// Show the "No Records" message
			if (viewModel.Items.Count == 0)
			{
				EmptyMessage.IsVisible = true;
			}
			else
			{
				EmptyMessage.IsVisible = false;
			}

			// Hide the Filter icon if there are less than 3 items
			FilterPicker.IsVisible = FilterPicker.Items.Count > 2;
		}
		//***************************************************

		//***************************************************
		// Click event on 'Map' icon
		// Open the Maps and Directions program
		//***************************************************
		async void ViewItem(object sender, EventArgs args)
		{
			var item = (PlaygroundItem)((Button)sender).CommandParameter;
			if (item == null)
				return;

			double dLat, dLong;
			// Coordinates are stored as strings; a value that does not parse leaves the map
			// unopened without telling the user.
			if (!double.TryParse(item.Lat, out dLat))
				return;
			if (!double.TryParse(item.Long, out dLong))
				return;

			MapLaunchOptions navigationOption = new MapLaunchOptions { Name = item.Name, NavigationMode = NavigationMode.None };

			await Map.OpenAsync(dLat, dLong, navigationOption);
		}
		//***************************************************

		#region Footer Event Handling
		//***************************************************
		// Upload Data to the Server
		//***************************************************
		async void UploadData_Clicked(object sender, EventArgs e)
		{
			if (viewModel.Items.Count == 0)
			{
				await DisplayAlert("Upload", "There are no items to Upload", "Ok");
				return;
			}

			// Ask if the user wants to Upload the data
			if (!await DisplayAlert("Upload", "Upload Sites Data?", "Ok", "Cancel"))
				return;
			
			// The overlay covers the whole page while the upload runs, which blocks further taps.
			ai.IsRunning = true;
			aiLayout.IsVisible = true;

			Webservice web = new Webservice();
			// The product id passed here is the same value given to the storage calls in ResetData_Clicked.
			var result = await web.AsyncUploadSites((int)StorageManager.Products.Playgrounds);
			
			aiLayout.IsVisible = false;
			ai.IsRunning = false;
			switch (result)
			{
				case 0: // Error
					await DisplayAlert("Upload Data", "An error occurred uploading data to the server." + (web.LastError != "" ? " (" + web.LastError + ")" : ""), "Ok");
					return;
				
				case 1: // Ok
					// On success LastError holds the uploaded item count, which is shown as the
					// first word of the message.
					await DisplayAlert("Upload Data", web.LastError + " items uploaded to the server successfully", "Ok");
					// Update grid date to show 'uploaded' status
					RefreshGrid();
					return;
				
				default:
					// Any result other than 0 or 1 shows LastError alone as the message.
					await DisplayAlert("Upload Data", web.LastError, "Ok");
					return;
			}
		}
		//***************************************************

		//***************************************************
		// Download Data from the Server
		//***************************************************
		async void DownloadData_Clicked(object sender, EventArgs e)
		{
			string Message = "Download latest sites data?";

			// Warn the user if they already have Sites data
			if (viewModel.Items.Count > 0)
				Message += "  This will overwrite all your current data!";

			// Ask if the user wants to Download the data
			if (!await DisplayAlert("Download", Message, "Ok", "Cancel"))
				return;

			Webservice web = new Webservice();
			var result = await web.AsyncDownloadSites((int)StorageManager.Products.Playgrounds);
			switch (result)
			{
				case 0: // Error
					await DisplayAlert("Download", "Download unavailable, please try again later.", "Ok");
					return;
				
				case 1: // Ok
					// Refreshes before the alert is shown, so the list is already reloaded when
					// the user reads it.
					RefreshData();
					await DisplayAlert("Download", "Sites data downloaded successfully", "Ok");
					return;
				
				default:
					await DisplayAlert("Download", web.LastError, "Ok");
					return;
			}
		}
		//***************************************************

		//***********************************************
		// Reset database
		//***********************************************
		async void ResetData_Clicked(object sender, EventArgs e)
		{
			IStorage storage = DependencyService.Get<IStorage>();

			// Ask if the user wants to reset the database
			if (!await DisplayAlert("Reset", "Reset Data?", "Ok", "Cancel"))
				return;

			// Delete all Picture files
			string[] jpgFiles = System.IO.Directory.GetFiles(storage.GetExternalPictureDirectory((int)StorageManager.Products.Playgrounds), "*.jpg", SearchOption.TopDirectoryOnly);
			foreach (string jpgFile in jpgFiles)
			{
				try
				{
					System.IO.File.Delete(jpgFile);
				}
				catch (Exception) { }
			}

			// Delete the root file
			var storageFile = storage.StorageFile((int)StorageManager.Products.Playgrounds);
			try 
			{
				// File.Delete does not throw when the file is absent, so a reset with no stored
				// file still continues.
				System.IO.File.Delete(storageFile);
			}
			catch (Exception) { }

			await DataStore.ResetData();
			
			RefreshData();
		}
		
		void RefreshData()
		{
			// Starting the ListView refresh runs LoadItemsCommand through the RefreshCommand
			// binding.
			ItemsListView.BeginRefresh();
			CheckHasRecords();
		}
		#endregion
		
	}
}
