/*
 * Runs the buttons and GPS handling of the asset entry form. It moves between stored records,
 * starts a blank record, clears the form, and saves the record on screen to AssetDataStore along
 * with its chosen location and lookup IDs. Prev_Clicked and New_Clicked both go through SaveAsync,
 * which uses IsBusy so only one save runs at a time. Position updates from CrossGeolocator fill
 * the "Current" labels, and CopyGPS_Clicked copies them into the "Saved" labels. At save time the
 * saved location is used in preference to the current one. A shared notes popup edits the
 * inspection notes, and intEditor tells its Save button which field to write.
 */
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using Newtonsoft.Json;
using PopupApp;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using cemetery;
using System.Linq;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;

using Xamarin.Essentials;

namespace Cemetery.Views
{
    public partial class AssetNewItemPage : ContentPage
    {
		/// <summary>
		/// Raises a property change on each set, so bindings to SavedLatLong refresh when
		/// Clear_Clicked empties it.
		/// </summary>
		public string SavedLatLong
		{
			get { return savedLatLong; }
			set
			{
				savedLatLong = value;
				OnPropertyChanged(nameof(SavedLatLong));
			}
		}
		
		/// <summary>
		/// Steps back one record in stored order, first saving the record on screen if it differs
		/// from its stored copy.
		/// </summary>
		async void Prev_Clicked(object sender, EventArgs e)
        {
            AssetDataStore dataStore = new AssetDataStore();
            // The id-to-position map is built from the full stored list on the first Prev press,
            // and again whenever the record on screen is not in it.
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                dicItem.Clear();
                IEnumerable<AssetItem> items = await dataStore.GetItemsAsync(true);
                int i = 0;
                foreach (AssetItem item in items)
                {
                    dicItem.Add(item.Id.ToString(), i);
                    i += 1;
                }
            }
            // The on-screen record's position in the stored list; at position 0 there is no
            // earlier record, so the press does nothing.
            int currentindex = dicItem[Item.Id.ToString()];
            if (currentindex != 0)
            {
                SaveData();
                // Loads the stored copy of the record now on screen, so it can be compared with
                // the edited version.
                ItemCurrent = await dataStore.GetItemAsync(dicItem.ElementAt(currentindex).Key);

                // These fields are copied onto the stored copy before comparing, so they never
                // count as an unsaved change on their own.
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;

                // A stored date with year 1 is the default DateTime (0001-01-01). An on-screen
                // year of 1900 is then taken to mean the same empty date and copied across, so
                // that case alone does not trigger a save.
                if (Item.NextInspectionDate.Year == 1900)
                {
                    if(ItemCurrent.NextInspectionDate.Year == 1)
                    {
                        ItemCurrent.NextInspectionDate = Item.NextInspectionDate;
                    }
                }
                // An empty stored inspector likewise takes the on-screen one, so filling it in by
                // default is not seen as an edit.
                if (ItemCurrent.Inspector == "")
                {
                    ItemCurrent.Inspector = Item.Inspector;
                }

                // Both records are serialized to JSON and the strings compared; SaveAsync runs
                // only when any serialized field differs.
                string ItemCurrentString = JsonConvert.SerializeObject(ItemCurrent);
                string ItemString = JsonConvert.SerializeObject(Item);
                if (ItemCurrentString != ItemString)
                {
                    await SaveAsync();
                }
                // The record one position earlier becomes the new Item. The image buttons, view
                // model and form data are then rebuilt for it.
                Item = await dataStore.GetItemAsync(dicItem.ElementAt(currentindex - 1).Key);
                SetImageButtons();
                BindingContext = new AssetItemDetailViewModel(Item);
                LoadData();
            }
        }

        async void New_Clicked(object sender, EventArgs e)
        {
            // A failed save keeps the form; an uploaded record, which is never saved, still goes
            // on to a blank one.
            if (await SaveAsync() || Item.Uploaded)
            {
                PrepareNew();
            }
        }

        void Clear_Clicked(object sender, EventArgs e)
        {
            // Only the first photo's add button stays visible and every delete button is hidden,
            // matching a record with no images.
            Image1PhotoAdd.IsVisible = true;
            Image2PhotoAdd.IsVisible = false;
            Image3PhotoAdd.IsVisible = false;
            Image4PhotoAdd.IsVisible = false;
            Image1PhotoDelete.IsVisible = false;
            Image2PhotoDelete.IsVisible = false;
            Image3PhotoDelete.IsVisible = false;
            Image4PhotoDelete.IsVisible = false;

            imgImage1.Source = "";
            imgImage2.Source = "";
            imgImage3.Source = "";
            imgImage4.Source = "";
            Item.Image1 = "";
            Item.Image2 = "";
            Item.Image3 = "";
            Item.Image4 = "";
            // The location is wiped along with the saved-GPS labels, so the next save falls back
            // to the current GPS reading unless CopyGPS_Clicked runs first.
            Item.Lat = "";
            Item.Long = "";

            SavedLatLong = "";
            SavedLat.Text = "";
            SavedLong.Text = "";
            SavedLatLong2.Text = "";
            ItemCleared = true;

            // The form's controls sit in a Grid that must be the first child of the page's
            // ScrollView; that grid is passed to clsHelper.ClearControls.
            var content = (Grid)((ScrollView)Content).Children[0];
            cemetery.clsHelper.ClearControls(content);
        }

        /// <summary>
        /// Resets the photo slots and replaces Item with the result of NewItem, then rebinds the
        /// page to a fresh view model.
        /// </summary>
        void PrepareNew()
        {
            Image1PhotoAdd.IsVisible = true;
            Image2PhotoAdd.IsVisible = false;
            Image3PhotoAdd.IsVisible = false;
            Image4PhotoAdd.IsVisible = false;
            Image1PhotoDelete.IsVisible = false;
            Image2PhotoDelete.IsVisible = false;
            Image3PhotoDelete.IsVisible = false;
            Image4PhotoDelete.IsVisible = false;

            imgImage1.Source = "";
            imgImage2.Source = "";
            imgImage3.Source = "";
            imgImage4.Source = "";
            Item = NewItem();
           
            BindingContext = new AssetItemDetailViewModel(Item);
            // PREV and NEXT (toolbar items 3 and 4) are removed only while more than five items are
            // present; RemoveAt(4) runs first so the index 3 removal is not shifted.
            if (ToolbarItems.Count > 5)
            {
                ToolbarItems.RemoveAt(4);
                ToolbarItems.RemoveAt(3);
            }
        }

        /// <summary>
        /// Returns true only when the record was written. A call made while another save is in
        /// progress returns false at once without saving.
        /// </summary>
        async Task<bool> SaveAsync()
        {
            if (IsBusy)
            {
                return false;
            }
            IsBusy = true;
            if (Item.Uploaded == false)
            {
                try
                {
                    SaveData();
                    // If no location has been saved with CopyGPS_Clicked, the live GPS labels
                    // supply the record's location instead.
                    if (string.IsNullOrEmpty(SavedLat.Text) == true)
                    {
                        Item.Lat = CurrentLat.Text;
                        Item.Long = CurrentLong.Text;
                        Item.Alt = CurrentAltitude.Text;
                        Item.Accuracy = CurrentAccuracy.Text;
                        try
                        {
                            // The label's timestamp is normalised to "yyyy-MM-dd HH:mm:ss". If the
                            // text cannot be parsed, the exception is swallowed and
                            // LocationTimeStamp keeps its previous value.
                            Item.LocationTimeStamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(CurrentTimeStamp.Text));
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        Item.Lat = SavedLat.Text;
                        Item.Long = SavedLong.Text;
                        Item.Alt = SavedAltitude.Text;
                        Item.Accuracy = SavedAccuracy.Text;
                        try
                        {
                            Item.LocationTimeStamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(SavedTimeStamp.Text));
                        }
                        catch (Exception) { }
                    }

                    string key = "";
                    // Dropdown IDs are looked up in controlItem under a "2_" prefix for outcome
                    // and a "4_" prefix for action. A selection not in the map stores an empty ID.
                    key = "2_" + clsHelper.GetDropDownList(InspectionOutcome);
                    Item.InspectionOutcomeID = (controlItem.ContainsKey(key)) ? controlItem[key] : "";
                    // The inspector ID comes from the page control whose Id is "3" and whose Value
                    // equals the typed inspector name; with no match it is empty.
                    Item.InspectorID = GetPageControl().FirstOrDefault(c => c.Id == "3" && c.Value == Inspector.Text)?.InspectorId ?? "";
                    key = "4_" + clsHelper.GetDropDownList(AssetAction);
                    Item.AssetActionID = (controlItem.ContainsKey(key)) ? controlItem[key] : "";

                    AssetDataStore dataStore = new AssetDataStore();
                    await dataStore.AddItemAsync(Item);

                    // After the write, these fields are kept as settings under the names shown.
                    clsHelper.SetSetting("ACatID", Item.ACatID);
                    clsHelper.SetSetting("AssetType", Item.AssetType);
                    clsHelper.SetSetting("AssetNo", Item.AssetNo);
                    clsHelper.SetSetting("AssetID", Item.AssetID);
                    clsHelper.SetSetting("Description", Item.Description);
                    clsHelper.SetSetting("Location", Item.Location);
                    clsHelper.SetSetting("Type", Item.Type);
                    clsHelper.SetSetting("InspectionDate", Item.InspectionDate.ToString());
                    

                    // Other subscribers to "RefreshData" receive the saved Item.
                    MessagingCenter.Send(this, "RefreshData", Item);
                    IsBusy = false;
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception from the steps above is shown to the user, and the method
                    // falls through to clear IsBusy and return false.
                    await DisplayAlert("Save Error", ex.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Save Error", "This item has already been uploaded, these changes will not be saved.", "OK");
            }
            IsBusy = false;
            return false;
        }

        async void CopyGPS_Clicked(object sender, EventArgs args)
        {
            // The user is only asked to confirm when a saved latitude already exists; an empty
            // saved location is overwritten without a prompt.
            bool booUpdateSaved = true;
            if (string.IsNullOrEmpty(SavedLat.Text) == false)
            {
                if (await DisplayAlert("Update GPS?", "Are you sure you wish to overwrite the Saved GPS location with your current GPS location", "Yes", "No") == false)
                {
                    booUpdateSaved = false;
                }
            }

            if (booUpdateSaved)
            {
                SavedLat.Text = CurrentLat.Text;
                SavedLong.Text = CurrentLong.Text;
                SavedAltitude.Text = CurrentAltitude.Text;
                SavedAccuracy.Text = CurrentAccuracy.Text;
                SavedTimeStamp.Text = CurrentTimeStamp.Text;
                // The combined "lat, long" label is built from the newly copied values.
                SavedLatLong2.Text = SavedLat.Text + ", " + SavedLong.Text;
            }
        }

        async private Task StartListening()
        {
            // Returning early while already listening keeps PositionChanged and PositionError from
            // being subscribed twice.
            if (CrossGeolocator.Current.IsListening)
            {
                return;
            }

            // Updates are requested at most every 5 seconds and after at least 1.0 of movement;
            // the final argument is the include-heading flag.
            await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 1.0, true);
            CrossGeolocator.Current.PositionChanged += PositionChanged;
            CrossGeolocator.Current.PositionError += PositionError;
        }

        void PositionChanged(object sender, PositionEventArgs e)
        {
            // Each update overwrites all the "Current" labels. CurrentLat2 shows the pair as "lat,
            // long".
            var position = e.Position;

            CurrentLat.Text = position.Latitude.ToString();
            CurrentLong.Text = position.Longitude.ToString();
            CurrentAltitude.Text = position.Altitude.ToString();
            CurrentAccuracy.Text = position.Accuracy.ToString();
            CurrentTimeStamp.Text = position.Timestamp.ToString();
            CurrentLat2.Text = position.Latitude.ToString() + ", " + position.Longitude.ToString();
        }

        void PositionError(object sender, PositionErrorEventArgs e)
        {
        }

        async private Task StopListening()
        {
            // Unsubscribing only while listening mirrors StartListening, which subscribes only
            // when it actually starts.
            if (!CrossGeolocator.Current.IsListening)
            {
                return;
            }
            await CrossGeolocator.Current.StopListeningAsync();
            CrossGeolocator.Current.PositionChanged -= PositionChanged;
            CrossGeolocator.Current.PositionError -= PositionError;
        }

        void InspectionNotes_Clicked(object o, EventArgs e)
        {

            // intEditor 0 marks the popup as editing the inspection notes; btnNotesSave_Click
            // checks it before writing back.
            intEditor = 0;
            popupNotes.lblTitle.Text = "Inspection Notes";
            popupNotes.txtNotes.Text = lblInspectionNotes.Text;
            // The handlers are removed before being added, so the popup, which is opened again on
            // each press, never has them attached twice.
            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;
            PopupNavigation.Instance.PushAsync(popupNotes, true);
        }

        void btnNotesCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }

        void btnNotesSave_Click(object sender, EventArgs e)
        {
            // The popup's text is written back only for editor 0; any other value just closes the
            // popup.
            if (intEditor == 0)
            {
                lblInspectionNotes.Text = popupNotes.txtNotes.Text;
            }
            PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Closes the top popup page without changing any form values.
        /// </summary>
        void btnCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }

    }
}
