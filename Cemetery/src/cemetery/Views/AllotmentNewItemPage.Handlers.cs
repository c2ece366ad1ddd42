/*
 * Handles the allotment inspection form: it fills up to four photo slots, steps between stored
 * records, saves the record, and edits notes and hazards through popups. A photo comes from the
 * media plugin, is moved into the Allotments picture folder, and its path is written into an entry
 * that the record keeps. Saving copies either the saved GPS fix or the live one into Item. It then
 * writes Item to AllotmentDataStore, stores some fields as settings and sends a "RefreshData"
 * message. Prev and next map each record Id to its position in the store's list, save the record
 * on screen when it differs from its stored copy, then rebind to the neighbouring record. The
 * notes and hazard popups are shared instances whose buttons are rewired on each open, and
 * intEditor tells the notes popup's save which label to fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using cemetery;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using StorageManager;
using Xamarin.Forms;

namespace Cemetery.Views
{
    public partial class AllotmentNewItemPage : ContentPage
    {

        /// <summary>
        /// Fills one photo slot, passed in as its preview image, the entry holding its path, and
        /// its add and delete buttons. Returns true only when a photo was taken and placed. No
        /// camera, denied permission, a cancelled capture or any exception returns false. Every
        /// case except the cancel first shows an alert.
        /// </summary>
        private async Task<bool> TakePhoto(Image image, Entry txtimage, Button btnDelete,Button btnAdd)
        {
            try
            {

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Ops", "No camera detected. :(", "OK");
                    return false;
                }

                // Both statuses are checked first, so the request dialog appears only when at
                // least one permission is missing.
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
               

                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    // Both permissions are asked for together, and the answers replace the earlier
                    // statuses so the check below sees the user's choice.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {

                    // The photo is also saved to the album and scaled so that its longer side is
                    // at most 400 pixels.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 400
                        

                    });

                    // A null file means the user left the camera without a photo; this returns
                    // false with no alert.
                    if (file == null)
                        return false;

                    // The target is the Allotments picture directory joined by plain string
                    // concatenation to the captured file's name, so no separator is added here.
                    var path = DependencyService.Get<StorageManager.IStorage>().GetExternalPictureDirectory((int)StorageManager.Products.Allotments)+ System.IO.Path.GetFileName(file.Path);
                    // The move is skipped when the capture already sits at the target path. A
                    // failing File.Move is caught below and shown as an alert.
                    if (file.Path != path)
                    {
                        File.Move(file.Path, path);
                    }

                    // The media file is disposed only after the move, once its Path is no longer
                    // needed.
                    file.Dispose();
                    // The entry's text is the path the record keeps, and the preview loads from
                    // that same path.
                    txtimage.Text = path;
                    image.Source = path;
                    btnAdd.IsVisible = false;
                    btnDelete.IsVisible = true;
                    SetImageButtons();
                    return true;
                }
                else
                    await DisplayAlert("Permissions Denied", "Unable to take photos.", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Unable to take photos", ex.Message, "OK");
            }
            return false;
        }


        /// <summary>
        /// Empties slot 1 by blanking its path entry and preview and showing its add button again.
        /// The photo file on disk is not removed here.
        /// </summary>
        private void Image1PhotoDelete_Clicked(object sender, EventArgs e)
        {

            {
                Image1.Text = "";
                imgImage1.Source = "";
                Image1PhotoAdd.IsVisible = true;
                Image1PhotoDelete.IsVisible = false;

            }

        }
        /// <summary>
        /// Same as slot 1 for slot 2: the path and preview are blanked and the add button comes
        /// back.
        /// </summary>
        private void Image2PhotoDelete_Clicked(object sender, EventArgs e)
        {
            {
                Image2.Text = "";
                Image2PhotoAdd.IsVisible = true;
                Image2PhotoDelete.IsVisible = false;
                imgImage2.Source = "";

            }
        }

        /// <summary>
        /// Same reset for slot 3.
        /// </summary>
        private void Image3PhotoDelete_Clicked(object sender, EventArgs e)
        {

            {
                Image3.Text = "";
                Image3PhotoAdd.IsVisible = true;
                Image3PhotoDelete.IsVisible = false;
                imgImage3.Source = "";

            }



        }
        /// <summary>
        /// Same reset for slot 4.
        /// </summary>
        private void Image4PhotoDelete_Clicked(object sender, EventArgs e)
        {

            {
                Image4.Text = "";
                Image4PhotoAdd.IsVisible = true;
                Image4PhotoDelete.IsVisible = false;
                imgImage4.Source = "";

            }



        }


        /// <summary>
        /// Closes the page without saving. GPS listening is stopped first so the page's handlers
        /// come off the shared geolocator before the page is popped.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await StopListening();
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The inspection date is set to now before saving. The page closes only when SaveAsync
        /// returns true, so a failed save, a blank Name or an uploaded record keeps the form open.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            Item.InspectionDate = DateTime.Now;
            if (await SaveAsync())
            {

                await StopListening();
                try
                {
                    // Any exception thrown while popping the modal page is swallowed, since the
                    // record is already saved at this point.
                    await Navigation.PopModalAsync();
                }
                catch (Exception) { }
            }
        }


        /// <summary>
        /// Moves to the next record in the order GetItemsAsync(true) returns. The record on screen
        /// is saved first, but only if it differs from its stored copy.
        /// </summary>
        private async void Next_Clicked(object sender, EventArgs e)
        {
            AllotmentDataStore ds = new AllotmentDataStore();
            // The map from record Id to position is filled on the first step, and again whenever
            // the record on screen is not in it; a load failure is shown and the step ends.
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                try
                {
                    dicItem.Clear();
                    IEnumerable<AllotmentItem> items = await ds.GetItemsAsync(true);
                    int dicKey = 0;
                    foreach (AllotmentItem item in items)
                    {
                        dicItem.Add(item.Id.ToString(), dicKey);
                        dicKey ++;
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Load Error", ex.Message, "OK");
                    return;
                }
            }

            // The map gives the current record's position. Example: with three records and the
            // current one at 2 (Count - 1), nothing happens.
            int currentindex = dicItem[Item.Id.ToString()];
            if (currentindex != dicItem.Count - 1)
            {
                // SaveData runs before the comparison below, so the comparison sees the form's
                // latest values in Item.
                SaveData();
                // The key at currentindex is the current record's own Id, so this loads its stored
                // copy. The location timestamp, inspection date, Alt and Accuracy are then copied
                // over from Item, so those fields alone never count as a change.
                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;
                // If Item's next inspection date has year 1900 and the stored one still has the
                // default year 1, the stored copy takes Item's value, so that difference alone
                // does not force a save.
                if (Item.NextInspectionDate.Year == 1900) { if (ItemCurrent.NextInspectionDate.Year == 1) { ItemCurrent.NextInspectionDate = Item.NextInspectionDate; } }
                // An empty stored inspector likewise takes Item's inspector before the comparison.
                if (ItemCurrent.Inspector == "") { ItemCurrent.Inspector = Item.Inspector; }
                // Both records are serialized to JSON and compared as strings. Any property that
                // still differs, for example a changed condition, makes the strings differ and
                // triggers SaveAsync.
                string prev = JsonConvert.SerializeObject(ItemCurrent);
                string curr = JsonConvert.SerializeObject(Item);
                if (prev != curr)
                {
                    await SaveAsync();
                }
                // The record at position currentindex + 1 is loaded and the page is rebound to it
                // through a new view model. Example: from position 0 of three records, position 1
                // is loaded.
                Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex +1).Key);
                SetImageButtons();
                BindingContext = new AllotmentItemDetailViewModel(Item);
                LoadData();
            }
        }
        /// <summary>
        /// Mirror of Next_Clicked that moves to the previous record. Here, a failure while loading
        /// the map is not caught.
        /// </summary>
        private async void Prev_Clicked(object sender, EventArgs e)
        {

            AllotmentDataStore ds = new AllotmentDataStore();
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                dicItem.Clear();
                IEnumerable<AllotmentItem> items = await ds.GetItemsAsync(true);
                int dicKey = 0;
                foreach (AllotmentItem item in items)
                {
                    dicItem.Add(item.Id.ToString(), dicKey);
                    dicKey++;
                }
            }

            int currentindex = dicItem[Item.Id.ToString()];
 
            // Position 0 is the first record, so nothing happens there; otherwise the record is
            // saved if changed and position currentindex - 1 is loaded.
            if (currentindex != 0)
            {
                SaveData();
                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;
                if (Item.NextInspectionDate.Year == 1900) { if (ItemCurrent.NextInspectionDate.Year == 1) { ItemCurrent.NextInspectionDate = Item.NextInspectionDate; } }
                if (ItemCurrent.Inspector == "") { ItemCurrent.Inspector = Item.Inspector; }
                string prev = JsonConvert.SerializeObject(ItemCurrent);
                string curr = JsonConvert.SerializeObject(Item);
                if (prev != curr)
                {
                    await SaveAsync();
                }
                Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex - 1).Key);
                SetImageButtons();
                BindingContext = new AllotmentItemDetailViewModel(Item);
                LoadData();
            }
        }


        private async void New_Clicked(object sender, EventArgs e)
        {
            // The current record is saved before the form is reset; a failed save keeps the form,
            // while an uploaded record, which is never saved, still goes on to a blank one.
            if (await SaveAsync() || Item.Uploaded)
            {
                PrepareNew();
            }
  
        }

        /// <summary>
        /// Blanks the form but keeps the same Item object. The photo, location and note fields are
        /// emptied, only slot 1's add button is shown, and ItemCleared is set.
        /// </summary>
        private void Clear_Clicked(object sender, EventArgs e)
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
            Item.Image1 = "";
            Item.Image2 = "";
            Item.Image3 = "";
            Item.Image4 = "";
            Item.Lat = "";
            Item.Long = "";
            SavedLatLong = "";
            SavedLat.Text = "";
            SavedLong.Text = "";
            SavedLatLong2.Text = "";
            lblInspectionNotes.Text = "";
            lblActionTaken.Text = "";
            lblActionRequired.Text = "";
            ItemCleared = true;
            // ClearControls is given the first child of the ScrollView that is the page content.
            // That child must be a Grid, or the cast throws.
            clsHelper.ClearControls((Grid)((ScrollView)Content).Children[0]);
        }

        /// <summary>
        /// Starts a fresh record by resetting the photo slots and replacing Item with NewItem().
        /// Its other fields therefore come from NewItem rather than being blanked one by one.
        /// </summary>
        private void PrepareNew()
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
            BindingContext = new AllotmentItemDetailViewModel(Item);
            // With more than five toolbar items, PREV and NEXT (indexes 3 and 4) are removed when a
            // new record is started; RemoveAt(4) runs first so the index 3 removal is not shifted.
            if (ToolbarItems.Count > 5)
            {
                ToolbarItems.RemoveAt(4);
                ToolbarItems.RemoveAt(3);
            }

        }

        /// <summary>
        /// Validates, locates and stores Item, and returns true only when AddItemAsync completed.
        /// IsBusy makes a second call that arrives while one is running return false at once. A
        /// blank Name returns false with no message.
        /// </summary>
        async Task<bool> SaveAsync()
        {
            if (IsBusy)
                return false;

            IsBusy = true;

            if (Item.Uploaded == false)
            {
                if (Item.Name != "")
                {
                    try
                    {
                        SaveData();
                        // The saved GPS fix wins when SavedLat has text; otherwise the live fix
                        // from PositionChanged is written to the record.
                        if (String.IsNullOrEmpty(SavedLat.Text))
                        {
                            Item.Lat = CurrentLat.Text;
                            Item.Long = CurrentLong.Text;
                            Item.Alt = CurrentAltitude.Text;
                            Item.Accuracy = CurrentAccuracy.Text;
                            // The timestamp text is parsed and rewritten as yyyy-MM-dd HH:mm:ss.
                            // Text that cannot be parsed leaves LocationTimeStamp unchanged.
                            try { Item.LocationTimeStamp = String.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(CurrentTimeStamp.Text)); } catch (Exception ex) { }
                        }
                        else
                        {
                            Item.Lat = SavedLat.Text;
                            Item.Long = SavedLong.Text;
                            Item.Alt = SavedAltitude.Text;
                            Item.Accuracy = SavedAccuracy.Text;
                            try { Item.LocationTimeStamp = String.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(SavedTimeStamp.Text)); } catch (Exception ex) { }
                        }


                        var AllotmentItemDataStore = new AllotmentDataStore();
                        await AllotmentItemDataStore.AddItemAsync(Item);

                        // The just-saved values of these seven fields are stored as app settings
                        // under the names shown.
                        clsHelper.SetSetting("ALOTID", Item.ALOTID);
                        clsHelper.SetSetting("Name", Item.Name);
                        clsHelper.SetSetting("Site", Item.Site);
                        clsHelper.SetSetting("InspectionDate", Item.InspectionDate.ToString());
                        clsHelper.SetSetting("Cultivation", Item.Cultivation);
                        clsHelper.SetSetting("Condition", Item.Condition);
                        clsHelper.SetSetting("Inspector", Item.Inspector);

                        // This will tell the main page has to 'refresh'
                        MessagingCenter.Send(this, "RefreshData", Item);

                        // IsBusy is cleared before the successful return. Every other path clears
                        // it further down.
                        IsBusy = false;

                        return true;
                    }
                    
                    catch (Exception ex)
                    {
                        // After the alert, control falls through to clear IsBusy and return false.
                        await DisplayAlert("Save Error", ex.Message, "OK");
                    }
                }
            }
            else
            {
                await DisplayAlert("Save Error", "This item has already been uploaded, these changes will not be saved.", "OK");
            }
            IsBusy = false;

            return false;
        }


        /// <summary>
        /// Copies the live GPS fix into the saved fields. When a saved fix already exists, it asks
        /// first, and answering No leaves the saved values untouched.
        /// </summary>
        private async void CopyGPS_Clicked(object sender, EventArgs args)
        {
            var booUpdateSaved = true;
            if (!String.IsNullOrEmpty(SavedLat.Text) )
            {

                if (!await DisplayAlert("Update GPS?", "Are you sure you wish to overwrite the Saved GPS location with your current GPS location", "Yes", "No"))
                {
                    booUpdateSaved = false;
                }
 
            }
            if(booUpdateSaved)
            {
                SavedLat.Text = CurrentLat.Text;
                SavedLong.Text = CurrentLong.Text;
                SavedAltitude.Text = CurrentAltitude.Text;
                SavedAccuracy.Text = CurrentAccuracy.Text;
                SavedTimeStamp.Text = CurrentTimeStamp.Text;
                // The combined label shows the saved fix as "latitude, longitude".
                SavedLatLong2.Text = SavedLat.Text + ", " + SavedLong.Text;
            }
        }

        /// <summary>
        /// The IsListening guard keeps the handlers from being attached twice. Updates are
        /// requested at most every 5 seconds or 1 unit of movement, with heading included.
        /// </summary>
        async Task StartListening()
        {
            if (CrossGeolocator.Current.IsListening)
                return;

            await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 1, true);
            CrossGeolocator.Current.PositionChanged += PositionChanged;
            CrossGeolocator.Current.PositionError += PositionError;
        }

        /// <summary>
        /// Writes each part of the new position into the live fields using default ToString
        /// formatting. SaveAsync and CopyGPS_Clicked later read these fields as text.
        /// </summary>
        void PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            var position = e.Position;
            CurrentLat.Text = position.Latitude.ToString();
            CurrentLong.Text = position.Longitude.ToString();
            CurrentAltitude.Text = position.Altitude.ToString();
            CurrentAccuracy.Text = position.Accuracy.ToString();
            CurrentTimeStamp.Text = position.Timestamp.ToString();
            CurrentLat2.Text = position.Latitude.ToString() + ", " + position.Longitude.ToString();
        }

        /// <summary>
        /// The setter raises PropertyChanged so bindings on SavedLatLong refresh. Clear_Clicked
        /// uses it to blank the value.
        /// </summary>
        public string SavedLatLong
        {
            get { return this.savedLatLong; }
            set
            {
                this.savedLatLong = value;
                this.OnPropertyChanged("SavedLatLong");
            }
        }


        /// <summary>
        /// Position errors are received but ignored, so the live fields keep their last values.
        /// </summary>
        void PositionError(object sender, Plugin.Geolocator.Abstractions.PositionErrorEventArgs e)
        {
        }

        /// <summary>
        /// Stops updates and detaches both handlers, so the geolocator no longer writes into this
        /// page's fields.
        /// </summary>
        async Task StopListening()
        {
            if (!CrossGeolocator.Current.IsListening)
                return;

            await CrossGeolocator.Current.StopListeningAsync();
            CrossGeolocator.Current.PositionChanged -= PositionChanged;
            CrossGeolocator.Current.PositionError -= PositionError;
        }
        /// <summary>
        /// Opens the shared notes popup on the inspection notes (intEditor 0), prefilled from the
        /// label. The push is not awaited.
        /// </summary>
        private void InspectionNotes_Clicked(object o, EventArgs e)
        {
            intEditor = 0;
            popupNotes.lblTitle.Text = "Inspection Notes";
            popupNotes.txtNotes.Text = lblInspectionNotes.Text;
            // Each handler is removed before it is added, so it runs once however often a popup
            // opens.
            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;
            PopupNavigation.Instance.PushAsync(popupNotes);
        }

        /// <summary>
        /// Opens the same notes popup on Action Taken, using intEditor 1 so the save routes the
        /// text back to lblActionTaken.
        /// </summary>
        private void ActionTaken_Clicked(object o, EventArgs e)
        {
            intEditor = 1;
            popupNotes.lblTitle.Text = "Action Taken";
            popupNotes.txtNotes.Text = lblActionTaken.Text;
            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;
            PopupNavigation.Instance.PushAsync(popupNotes);
        }

        /// <summary>
        /// Opens the notes popup on Action Required, using intEditor 2.
        /// </summary>
        private void ActionRequired_Clicked(object o, EventArgs e)
        {
            intEditor = 2;
            popupNotes.lblTitle.Text = "Action Required";
            popupNotes.txtNotes.Text = lblActionRequired.Text;
            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;
            PopupNavigation.Instance.PushAsync(popupNotes);
        }

        /// <summary>
        /// Closes the notes popup without copying its text, so the labels keep their earlier
        /// values.
        /// </summary>
        private void btnNotesCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Copies the popup text into the label chosen by intEditor. Any value other than 0, 1 or 2
        /// copies nothing, but the popup still closes.
        /// </summary>
        private void btnNotesSave_Click(object sender, EventArgs e)
        {

            

            if (intEditor == 0)
            {

                lblInspectionNotes.Text = popupNotes.txtNotes.Text;
            }
            else if (intEditor == 1)
            {
                lblActionTaken.Text = popupNotes.txtNotes.Text;
            }
            else if (intEditor == 2)
            {
                lblActionRequired.Text = popupNotes.txtNotes.Text;
            }
            PopupNavigation.Instance.PopAsync();

        }




        /// <summary>
        /// Copies the page's 24 hazard checkboxes into the popup, so the popup edits a copy and the
        /// page changes only when the popup's Save is pressed.
        /// </summary>
        private void ShowHazardsPopup(object o, EventArgs e)
        {

            popupName.chkAsbestos.IsChecked = chkAsbestos.IsChecked;
            popupName.chkBonfires.IsChecked = chkBonfires.IsChecked;
            popupName.chkBoundary.IsChecked = chkBoundary.IsChecked;
            popupName.chkCarpets.IsChecked = chkCarpets.IsChecked;
            popupName.chkCompostBins.IsChecked = chkCompostBins.IsChecked;
            popupName.chkFencing.IsChecked = chkFencing.IsChecked;
            popupName.chkFertiliser.IsChecked = chkFertiliser.IsChecked;
            popupName.chkFirePrevention.IsChecked = chkFirePrevention.IsChecked;
            popupName.chkFixtures.IsChecked = chkFixtures.IsChecked;
            popupName.chkFuel.IsChecked = chkFuel.IsChecked;
            popupName.chkGates.IsChecked = chkGates.IsChecked;
            popupName.chkGlass.IsChecked = chkGlass.IsChecked;
            popupName.chkHedging.IsChecked = chkHedging.IsChecked;
            popupName.chkPaths.IsChecked = chkPaths.IsChecked;
            popupName.chkPonds.IsChecked = chkPonds.IsChecked;
            popupName.chkRefuse.IsChecked = chkRefuse.IsChecked;
            popupName.chkSigns.IsChecked = chkSigns.IsChecked;
            popupName.chkStructures.IsChecked = chkStructures.IsChecked;
            popupName.chkTrees.IsChecked = chkTrees.IsChecked;
            popupName.chkTripHazards.IsChecked = chkTripHazards.IsChecked;
            popupName.chkVermin.IsChecked = chkVermin.IsChecked;
            popupName.chkWaterSupply.IsChecked = chkWaterSupply.IsChecked;
            popupName.chkWaterStorage.IsChecked = chkWaterStorage.IsChecked;
            popupName.chkOther.IsChecked = chkOther.IsChecked;
            popupName.btnCancel.Clicked -= btnCancel_Click;
            popupName.btnSave.Clicked -= btnSave_Click;
            popupName.btnCancel.Clicked += btnCancel_Click;
            popupName.btnSave.Clicked += btnSave_Click;
            PopupNavigation.Instance.PushAsync(popupName);

        }


        /// <summary>
        /// Closes the hazard popup and discards its edits.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Copies the popup's 24 ticks back to the page, then rebuilds the hazard summary label
        /// from them.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            chkAsbestos.IsChecked = popupName.chkAsbestos.IsChecked;
            chkBonfires.IsChecked = popupName.chkBonfires.IsChecked;
            chkBoundary.IsChecked = popupName.chkBoundary.IsChecked;
            chkCarpets.IsChecked = popupName.chkCarpets.IsChecked;
            chkCompostBins.IsChecked = popupName.chkCompostBins.IsChecked;
            chkFencing.IsChecked = popupName.chkFencing.IsChecked;
            chkFertiliser.IsChecked = popupName.chkFertiliser.IsChecked;
            chkFirePrevention.IsChecked = popupName.chkFirePrevention.IsChecked;
            chkFixtures.IsChecked = popupName.chkFixtures.IsChecked;
            chkFuel.IsChecked = popupName.chkFuel.IsChecked;
            chkGates.IsChecked = popupName.chkGates.IsChecked;
            chkGlass.IsChecked = popupName.chkGlass.IsChecked;
            chkHedging.IsChecked = popupName.chkHedging.IsChecked;
            chkPaths.IsChecked = popupName.chkPaths.IsChecked;
            chkPonds.IsChecked = popupName.chkPonds.IsChecked;
            chkRefuse.IsChecked = popupName.chkRefuse.IsChecked;
            chkSigns.IsChecked = popupName.chkSigns.IsChecked;
            chkStructures.IsChecked = popupName.chkStructures.IsChecked;
            chkTrees.IsChecked = popupName.chkTrees.IsChecked;
            chkTripHazards.IsChecked = popupName.chkTripHazards.IsChecked;
            chkVermin.IsChecked = popupName.chkVermin.IsChecked;
            chkWaterSupply.IsChecked = popupName.chkWaterSupply.IsChecked;
            chkWaterStorage.IsChecked = popupName.chkWaterStorage.IsChecked;
            chkOther.IsChecked = popupName.chkOther.IsChecked;

            lblHazards.Text = GetHazards();
            PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// The tapped label's first gesture recognizer must be a TapGestureRecognizer whose
        /// CommandParameter names a page checkbox. That checkbox is toggled, and a name that is not
        /// found makes chk null and throws.
        /// </summary>
        void CheckboxLabel_Tapped(System.Object sender, System.EventArgs e)
        {
            var checkBoxName = ((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter;
            CheckBox chk = this.FindByName<CheckBox>(checkBoxName.ToString());
            chk.IsChecked = !chk.IsChecked;
        }

        /// <summary>
        /// Builds a comma-separated list of the ticked hazards in a fixed order. Example: Asbestos
        /// and Trees ticked gives "Asbestos, Trees, ", trimmed to "Asbestos, Trees". Nothing ticked
        /// gives "".
        /// </summary>
        private string GetHazards()
        {
            string theHazards = "";
            if (chkAsbestos.IsChecked)
            {
                theHazards =theHazards + "Asbestos" + ", ";
            }

            if (chkBonfires.IsChecked)
            {
                theHazards = theHazards + "Bonfires" + ", ";
            }

            if (chkBoundary.IsChecked)
            {
                theHazards = theHazards + "Boundary" + ", ";
            }

            if (chkCarpets.IsChecked)
            {
                theHazards = theHazards + "Carpets" + ", ";
            }

            if (chkCompostBins.IsChecked)
            {
                theHazards = theHazards + "Compost Bins" + ", ";
            }


            if (chkFencing.IsChecked)
            {
                theHazards = theHazards + "Fencing" + ", ";
            }

            if (chkFertiliser.IsChecked)
            {
                theHazards = theHazards + "Fertiliser" + ", ";
            }

            if (chkFirePrevention.IsChecked)
            {
                theHazards = theHazards + "Fire Prevention" + ", ";
            }

            if (chkFixtures.IsChecked)
            {
                theHazards = theHazards + "Fixture" + ", ";
            }

            if (chkFuel.IsChecked)
            {
                theHazards = theHazards + "Fuel" + ", ";
            }

            if (chkGates.IsChecked)
            {
                theHazards = theHazards + "Gates" + ", ";
            }

            if (chkGlass.IsChecked)
            {
                theHazards = theHazards + "Glass" + ", ";
            }

            if (chkHedging.IsChecked)
            {
                theHazards = theHazards + "Hedging" + ", ";
            }

            if (chkPaths.IsChecked)
            {
                theHazards = theHazards + "Paths" + ", ";
            }

            if (chkPonds.IsChecked)
            {
                theHazards = theHazards + "Ponds" + ", ";
            }

            if (chkRefuse.IsChecked)
            {
                theHazards = theHazards + "Refuse" + ", ";
            }

            if (chkSigns.IsChecked)
            {
                theHazards = theHazards + "Signs" + ", ";
            }

            if (chkStructures.IsChecked)
            {
                theHazards = theHazards + "Structures" + ", ";
            }

            if (chkTrees.IsChecked)
            {
                theHazards = theHazards + "Trees" + ", ";
            }

            if (chkTripHazards.IsChecked)
            {
                theHazards = theHazards + "Trip Hazards" + ", ";
            }

            if (chkVermin.IsChecked)
            {
                theHazards = theHazards + "Vermin" + ", ";
            }

            if (chkWaterSupply.IsChecked)
            {
                theHazards = theHazards + "Water Supply" + ", ";
            }

            if (chkWaterStorage.IsChecked)
            {
                theHazards = theHazards + "Water Storage" + ", ";
            }

            if (chkOther.IsChecked)
            {
                theHazards = theHazards + "Other" + ", ";
            }

            // The last ", " separator is cut off, and only when at least one hazard was added.
            if (theHazards.EndsWith(", "))
            {
                theHazards = theHazards.Substring(0,theHazards.Length -2);
            }

            return theHazards;
        }
    }
}
