/*
 * Handles the events of a playground inspection form: taking photos into four image slots,
 * tracking GPS, editing notes and hazards in popups, and saving, clearing and stepping through
 * stored records. The record on screen lives in Item. SaveAsync runs SaveData, picks a GPS fix and
 * writes Item through PlaygroundDataStore. Next and Prev compare the stored copy of Item with the
 * form as JSON, save only if they differ, then load the neighbouring record. Geolocator updates
 * fill the Current labels, CopyGPS copies them to the Saved labels, and SaveAsync uses the Saved
 * fix whenever one exists. The popups are shared instances that copy values in when they open and
 * copy them back only on Save.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using StorageManager;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Cemetery.Views
{
    public partial class PlaygroundNewItemPage : ContentPage
    {
        /// <summary>
        /// Returns true only when a photo was stored and shown. A cancelled capture returns false
        /// with no message. No camera, a refused permission or any exception shows an alert and
        /// returns false.
        /// </summary>
        private async Task<bool> TakePhoto(Image image, Entry txtimage, Button btnDelete, Button btnAdd)
        {
            try
            {
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Ops", "No camera detected. :(", "OK");
                    return false;
                }

                // Both statuses are checked first, so the permission prompt appears only when at
                // least one of the two is missing.
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    // RequestPermissionsAsync returns a status for each permission, and both are
                    // read back so the test below uses the user's answer.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    // With PhotoSize.MaxWidthHeight, the plugin scales the picture so its longer
                    // side is at most 400 pixels; SaveToAlbum also keeps a copy in the device
                    // album.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 400
                    });

                    // The media plugin returns null when the user backs out of the camera; the
                    // form is then left untouched.
                    if (file == null)
                    {
                        return false;
                    }


                    // The folder string is joined straight to the file name with no separator
                    // inserted, so it must end with one. Example: a folder ending in "/" plus
                    // "a.jpg" gives ".../a.jpg".
                    var documentFolder = DependencyService.Get<IStorage>().GetExternalPictureDirectory((int)StorageManager.Products.Playgrounds);
                    var path = documentFolder + Path.GetFileName(file.Path);
                    // The move is skipped when the camera already wrote into that folder.
                    // File.Move throws if a file of that name already exists there, and the catch
                    // below turns that into an alert.
                    if (file.Path != path)
                    {
                        File.Move(file.Path, path);
                    }
                    file.Dispose();


                    // The new path goes into the slot's Entry and its Image; the delete handlers
                    // clear these same two.
                    txtimage.Text = path;

                    image.Source = path;

                    // Swapping Add for Delete marks the slot as filled; the slot's delete handler
                    // swaps them back.
                    btnAdd.IsVisible = false;
                    btnDelete.IsVisible = true;

                    SetImageButtons();
                    return true;
                }
                else
                {
                    await DisplayAlert("Permissions Denied", "Unable to take photos.", "OK");
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failed move, shows its message and falls through to
                // return false.
                await DisplayAlert("Unable to take photos", ex.Message, "OK");
            }

            return false;
        }

        /// <summary>
        /// Each delete handler empties its slot's Entry and Image and shows Add again. The picture
        /// file that TakePhoto moved into the picture folder stays on disk.
        /// </summary>
        private void Image1PhotoDelete_Clicked(object sender, EventArgs e)
        {
            Image1.Text = "";

            imgImage1.Source = "";

            Image1PhotoAdd.IsVisible = true;
            Image1PhotoDelete.IsVisible = false;
        }

        private void Image2PhotoDelete_Clicked(object sender, EventArgs e)
        {
            Image2.Text = "";

            Image2PhotoAdd.IsVisible = true;
            Image2PhotoDelete.IsVisible = false;

            imgImage2.Source = "";
        }

        private void Image3PhotoDelete_Clicked(object sender, EventArgs e)
        {
            Image3.Text = "";

            Image3PhotoAdd.IsVisible = true;
            Image3PhotoDelete.IsVisible = false;

            imgImage3.Source = "";
        }

        private void Image4PhotoDelete_Clicked(object sender, EventArgs e)
        {
            Image4.Text = "";

            Image4PhotoAdd.IsVisible = true;
            Image4PhotoDelete.IsVisible = false;

            imgImage4.Source = "";
        }

        /// <summary>
        /// Stops GPS updates, which detaches this page's geolocator handlers, then closes without
        /// saving, so unsaved edits are dropped.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await StopListening();
            // This is a Modal, so we need to pop it
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// InspectionDate is stamped from the device clock before saving. The page closes only when
        /// SaveAsync returns true, so a busy, nameless, uploaded or failing save keeps the form
        /// open.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            Item.InspectionDate = DateTime.Now;

            var result = await SaveAsync();
            if (result == true)
            {
                await StopListening();
                // An exception from PopModalAsync is swallowed; the record has already been stored
                // by this point.
                try
                {
                    // This is a Modal, so we need to pop it
                    await Navigation.PopModalAsync();
                }

                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Saves the record on screen if it differs from its stored copy, then shows the next
        /// record in store order. On the last record nothing happens.
        /// </summary>
        async void Next_Clicked(object sender, EventArgs e)
        {
            var ds = new PlaygroundDataStore();

            // dicItem maps each record Id to its position in the order GetItemsAsync returned. It
            // is built on the first Next or Prev press, and again whenever the record on screen is
            // not in it; otherwise it is reused.
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                // A duplicate Id from the store makes Add throw; the catch reports it as a Load
                // Error and the press is abandoned.
                try
                {
                    dicItem.Clear();
                    var items = await ds.GetItemsAsync(true);

                    int i = 0;

                    foreach (PlaygroundItem item in items)
                    {
                        dicItem.Add(item.Id.ToString(), i);
                        i++;
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Load Error", ex.Message, "OK");
                    return;
                }
            }

            // The record on screen must be in the list just loaded. If it is still missing after
            // the rebuild, this indexer throws KeyNotFoundException.
            int currentindex = dicItem[Item.Id.ToString()];

            // Position Count - 1 is the last record. With three records, positions 0 and 1 move on
            // and position 2 does nothing.
            if (currentindex != (dicItem.Count - 1))
            {
                // SaveData runs here, as it does at the start of SaveAsync, before Item is
                // compared with its stored copy.
                SaveData();

                // ElementAt walks the dictionary to the current position and relies on enumeration
                // order matching the stored positions. This reloads the stored copy of the record
                // on screen.
                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);
                // The location time, inspection date, altitude and accuracy are copied from Item
                // onto the stored copy, so these fields alone never count as a change.
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;

                // Year 1 is the year of the DateTime default. When the form's date is in year 1900
                // and the stored one is the default, the stored copy takes the form's value, so
                // that pair alone does not count as a change.
                if (Item.NextInspectionDate.Year == 1900)
                {
                    if (ItemCurrent.NextInspectionDate.Year == 1)
                    {
                        ItemCurrent.NextInspectionDate = Item.NextInspectionDate;
                    }
                }
                // An empty stored Inspector takes the form's value, so an inspector filled in by
                // the form alone is not a change.
                if (ItemCurrent.Inspector == "")
                {
                    ItemCurrent.Inspector = Item.Inspector;
                }
                // A downloaded record holds no NoChange; the form writes the unticked box as "False".
                if (ItemCurrent.NoChange == "")
                {
                    ItemCurrent.NoChange = "False";
                }

                // Both objects go through the same serializer with the same property order, so
                // equal values give equal strings and any differing property triggers a save.
                string jsonCurrent = JsonConvert.SerializeObject(ItemCurrent);

                string jsonSaved = JsonConvert.SerializeObject(Item);

                if (jsonCurrent != jsonSaved)
                {
                    // The result is not checked, so the next record still loads if the save is
                    // refused, for example for an uploaded or nameless record.
                    await SaveAsync();
                }

                // Item is replaced by the record at the next position, then the view model and the
                // controls are rebuilt from it.
                Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex + 1).Key);

                SetImageButtons();
                BindingContext = new PlaygroundItemDetailViewModel(Item);
                LoadData();
            }

        }

        /// <summary>
        /// Works like Next_Clicked but moves backwards. On the first record (position 0) nothing
        /// happens.
        /// </summary>
        async void Prev_Clicked(object sender, EventArgs e)
        {
            var ds = new PlaygroundDataStore();

            // Same rebuild as in Next_Clicked, but with no Load Error alert around it.
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                dicItem.Clear();
                var items = await ds.GetItemsAsync(true);

                int i = 0;

                foreach (PlaygroundItem item in items)
                {
                    dicItem.Add(item.Id.ToString(), i);
                    i++;
                }
            }

            int currentindex = dicItem[Item.Id.ToString()];

            if (currentindex != 0)
            {
                SaveData();

                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;

                if (Item.NextInspectionDate.Year == 1900)
                {
                    if (ItemCurrent.NextInspectionDate.Year == 1)
                    {
                        ItemCurrent.NextInspectionDate = Item.NextInspectionDate;
                    }
                }

                if (ItemCurrent.Inspector == "")
                {
                    ItemCurrent.Inspector = Item.Inspector;
                }
                // A downloaded record holds no NoChange; the form writes the unticked box as "False".
                if (ItemCurrent.NoChange == "")
                {
                    ItemCurrent.NoChange = "False";
                }

                string jsonCurrent = JsonConvert.SerializeObject(ItemCurrent);

                string jsonSaved = JsonConvert.SerializeObject(Item);

                if (jsonCurrent != jsonSaved)
                {
                    // As in Next_Clicked, navigation goes on whatever SaveAsync returns.
                    await SaveAsync();
                }

                // Moves back one position in the order of dicItem.
                Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex - 1).Key);

                SetImageButtons();

                BindingContext = new PlaygroundItemDetailViewModel(Item);

                LoadData();
            }
        }

        async void New_Clicked(object sender, EventArgs e)
        {
            // A failed save keeps the form; an uploaded record, which is never saved, still goes on
            // to a blank one.
            var result = await SaveAsync();

            if (result || Item.Uploaded)
            {
                PrepareNew();
            }
        }

        /// <summary>
        /// Empties the form in place without saving. Only the first image slot offers Add, pictures
        /// and location are removed from Item, and the saved fix is blanked.
        /// </summary>
        void Clear_Clicked(object sender, EventArgs e)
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

            // With SavedLat empty, the next SaveAsync takes its location from the Current labels.
            SavedLatLong = "";
            SavedLat.Text = "";
            SavedLong.Text = "";
            SavedLatLong2.Text = "";

            lblInspectionNotes.Text = "";
            lblActionTaken.Text = "";
            lblActionRequired.Text = "";

            ItemCleared = true;

            // The page content must be a ScrollView whose first child is a Grid; otherwise these
            // casts throw InvalidCastException.
            cemetery.clsHelper.ClearControls((Grid)((ScrollView)Content).Children[0]);
        }

        /// <summary>
        /// Resets the image slots the same way Clear_Clicked does, then replaces Item with
        /// NewItem() and rebinds. The form then shows a fresh record instead of an emptied copy of
        /// the old one.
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

            BindingContext = new PlaygroundItemDetailViewModel(Item);

            // PREV and NEXT (indexes 3 and 4) are removed only while more than five toolbar items
            // exist; RemoveAt(4) runs first so the index 3 removal is not shifted.
            if (ToolbarItems.Count > 5)
            {
                ToolbarItems.RemoveAt(4);
                ToolbarItems.RemoveAt(3);
            }
        }

        /// <summary>
        /// Stores Item and returns true only on success. IsBusy stops a second save from starting
        /// while one is running. An uploaded record shows an alert, an empty Name returns false
        /// with no message, and an exception shows a Save Error. Every path that sets IsBusy clears
        /// it before returning.
        /// </summary>
        private async Task<bool> SaveAsync()
        {
            if (IsBusy)
            {
                return false;
            }

            IsBusy = true;

            if (!Item.Uploaded)
            {
                // Only the empty string is refused here; a null Name passes this test.
                if (Item.Name != "")
                {
                    try
                    {
                        SaveData();

                        // A saved fix wins over the live one: the Current labels are used only
                        // when SavedLat is empty. Latitude, longitude, altitude and accuracy
                        // always come from the same set of labels.
                        if (string.IsNullOrEmpty(SavedLat.Text))
                        {
                            Item.Lat = CurrentLat.Text;
                            Item.Long = CurrentLong.Text;
                            Item.Alt = CurrentAltitude.Text;
                            Item.Accuracy = CurrentAccuracy.Text;

                            try
                            {
                                // The label text is parsed with Convert.ToDateTime under the
                                // current culture and rewritten as yyyy-MM-dd HH:mm:ss. Text that
                                // fails to parse throws, the exception is ignored, and
                                // LocationTimeStamp keeps its previous value.
                                Item.LocationTimeStamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(CurrentTimeStamp.Text));
                            }
                            catch (Exception ex)
                            {
                            }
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
                            catch (Exception ex)
                            {
                            }

                        }
                        var store = new PlaygroundDataStore();

                        await store.AddItemAsync(Item);

                        // After each successful store, these values of the saved record are
                        // written to settings; InspectionDate is turned to text in the current
                        // culture.
                        cemetery.clsHelper.SetSetting("PEID", Item.PEID);
                        cemetery.clsHelper.SetSetting("Name", Item.Name);
                        cemetery.clsHelper.SetSetting("Site", Item.Site);
                        cemetery.clsHelper.SetSetting("InspectionDate", Item.InspectionDate.ToString());
                        cemetery.clsHelper.SetSetting("Inspector", Item.Inspector);

                        // Subscribers to RefreshData receive the Item that was just stored.
                        MessagingCenter.Send(this, "RefreshData", Item);

                        IsBusy = false;
                        return true;

                    }
                    catch (Exception ex)
                    {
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
        /// Copies the live fix into the Saved labels. It asks first only when a saved latitude
        /// already exists, and No leaves everything as it was. Empty Current labels are copied as
        /// empty.
        /// </summary>
        private async void CopyGPS_Clicked(object sender, EventArgs args)
        {
            bool booUpdateSaved = true;
            if (!string.IsNullOrEmpty(SavedLat.Text))
            {
                bool answer = await DisplayAlert("Update GPS?", "Are you sure you wish to overwrite the Saved GPS location with your current GPS location", "Yes", "No");
                if (answer == false)
                {
                    booUpdateSaved = false;
                }
            }
            if (booUpdateSaved == true)
            {
                SavedLat.Text = CurrentLat.Text;
                SavedLong.Text = CurrentLong.Text;
                SavedAltitude.Text = CurrentAltitude.Text;
                SavedAccuracy.Text = CurrentAccuracy.Text;
                SavedTimeStamp.Text = CurrentTimeStamp.Text;

                SavedLatLong2.Text = SavedLat.Text + ", " + SavedLong.Text;
            }
        }

        /// <summary>
        /// Asks for an update at most every 5 seconds and only after at least 1 metre of movement,
        /// with heading included. The guard returns before subscribing, so only the call that
        /// starts listening attaches the handlers, and StopListening removes them once.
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
        /// Writes each fix into the Current labels as text in the device culture. SaveAsync and
        /// CopyGPS read the labels back, and SaveAsync reparses the timestamp text with
        /// Convert.ToDateTime.
        /// </summary>
        void PositionChanged(object sender, PositionEventArgs e)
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
        /// The setter raises PropertyChanged every time, even when the value is unchanged, so
        /// bindings to SavedLatLong always refresh.
        /// </summary>
        public string SavedLatLong
        {
            get => savedLatLong;
            set
            {
                savedLatLong = value;
                OnPropertyChanged("SavedLatLong");
            }
        }

        void PositionError(object sender, PositionErrorEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing when not listening; otherwise it stops updates and removes the two handlers
        /// that StartListening added.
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
        /// intEditor records which label the shared notes popup is editing: 0 for inspection notes,
        /// 1 for action taken, 2 for action required. The popup opens with that label's text, and
        /// btnNotesSave_Click writes back to the same label.
        /// </summary>
        private void InspectionNotes_Clicked(object o, EventArgs e)
        {
            intEditor = 0;

            popupNotes.lblTitle.Text = "Inspection Notes";
            popupNotes.txtNotes.Text = lblInspectionNotes.Text;

            // Handlers are removed before they are added each time the popup opens, so a single tap
            // runs each once however often it opened.
            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;

            // PushAsync is not awaited, so this handler returns while the popup is still opening.
            PopupNavigation.Instance.PushAsync(popupNotes, true);

        }

        private void ActionTaken_Clicked(object o, EventArgs e)
        {
            intEditor = 1;

            popupNotes.lblTitle.Text = "Action Taken";
            popupNotes.txtNotes.Text = lblActionTaken.Text;

            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;

            PopupNavigation.Instance.PushAsync(popupNotes, true);
        }

        private void ActionRequired_Clicked(object o, EventArgs e)
        {
            intEditor = 2;

            popupNotes.lblTitle.Text = "Action Required";
            popupNotes.txtNotes.Text = lblActionRequired.Text;

            popupNotes.btnNotesCancel.Clicked -= btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked -= btnNotesSave_Click;
            popupNotes.btnNotesCancel.Clicked += btnNotesCancel_Click;
            popupNotes.btnNotesSave.Clicked += btnNotesSave_Click;

            PopupNavigation.Instance.PushAsync(popupNotes, true);

        }

        /// <summary>
        /// Closes the popup without copying anything, so the label keeps its old text.
        /// </summary>
        void btnNotesCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Copies the popup text to the label chosen by intEditor. Any other value copies nothing,
        /// but the popup still closes.
        /// </summary>
        void btnNotesSave_Click(object sender, EventArgs e)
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
            PopupNavigation.Instance.PopAsync(true);
        }


        /// <summary>
        /// The hazard popup works on its own checkboxes. The page's states are copied in when it
        /// opens, so Cancel discards the edits and only btnSave_Click copies them back.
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

            // As with the notes popup, handlers are removed before they are added, so each runs
            // once per tap.
            popupName.btnCancel.Clicked -= btnCancel_Click;
            popupName.btnSave.Clicked -= btnSave_Click;
            popupName.btnCancel.Clicked += btnCancel_Click;
            popupName.btnSave.Clicked += btnSave_Click;

            PopupNavigation.Instance.PushAsync(popupName, true);

        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync(true);

        }

        /// <summary>
        /// Writes the popup's boxes back onto the page's boxes before closing; GetHazards reads the
        /// page's boxes.
        /// </summary>
        void btnSave_Click(object sender, EventArgs e)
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

            PopupNavigation.Instance.PopAsync(true);


        }

        /// <summary>
        /// The tapped label's first gesture recognizer must be a TapGestureRecognizer whose
        /// CommandParameter is the x:Name of a CheckBox on this page. If no box has that name, chk
        /// is null and the toggle throws.
        /// </summary>
        void CheckboxLabel_Tapped(object o, EventArgs e)
        {
            var check = ((TapGestureRecognizer)((Label)o).GestureRecognizers[0]).CommandParameter;

            var chk = this.FindByName<CheckBox>(check.ToString());

            chk.IsChecked = !chk.IsChecked;
        }

        /// <summary>
        /// Builds a comma-separated list of the ticked hazards in a fixed order, using each box's
        /// display text; chkFixtures writes "Fixture". Example: Asbestos and Trees ticked gives
        /// "Asbestos, Trees", and nothing ticked gives an empty string.
        /// </summary>
        string GetHazards()
        {
            string chkStr = "";

            if (chkAsbestos.IsChecked)
            {
                chkStr = chkStr + "Asbestos, ";
            }

            if (chkBonfires.IsChecked)
            {
                chkStr = chkStr + "Bonfires, ";
            }

            if (chkBoundary.IsChecked)
            {
                chkStr = chkStr + "Boundary, ";
            }

            if (chkCarpets.IsChecked)
            {
                chkStr = chkStr + "Carpets, ";
            }

            if (chkCompostBins.IsChecked)
            {
                chkStr = chkStr + "Compost Bins, ";
            }

            if (chkFencing.IsChecked)
            {
                chkStr = chkStr + "Fencing, ";
            }

            if (chkFertiliser.IsChecked)
            {
                chkStr = chkStr + "Fertiliser, ";
            }

            if (chkFirePrevention.IsChecked)
            {
                chkStr = chkStr + "Fire Prevention, ";
            }

            if (chkFixtures.IsChecked)
            {
                chkStr = chkStr + "Fixture, ";
            }

            if (chkFuel.IsChecked)
            {
                chkStr = chkStr + "Fuel, ";
            }

            if (chkGates.IsChecked)
            {
                chkStr = chkStr + "Gates, ";
            }

            if (chkGlass.IsChecked)
            {
                chkStr = chkStr + "Glass, ";
            }

            if (chkHedging.IsChecked)
            {
                chkStr = chkStr + "Hedging, ";
            }

            if (chkPaths.IsChecked)
            {
                chkStr = chkStr + "Paths, ";
            }

            if (chkPonds.IsChecked)
            {
                chkStr = chkStr + "Ponds, ";
            }

            if (chkRefuse.IsChecked)
            {
                chkStr = chkStr + "Refuse, ";
            }

            if (chkSigns.IsChecked)
            {
                chkStr = chkStr + "Signs, ";
            }

            if (chkStructures.IsChecked)
            {
                chkStr = chkStr + "Structures, ";
            }

            if (chkTrees.IsChecked)
            {
                chkStr = chkStr + "Trees, ";
            }

            if (chkTripHazards.IsChecked)
            {
                chkStr = chkStr + "Trip Hazards, ";
            }

            if (chkVermin.IsChecked)
            {
                chkStr = chkStr + "Vermin, ";
            }

            if (chkWaterSupply.IsChecked)
            {
                chkStr = chkStr + "Water Supply, ";
            }

            if (chkWaterStorage.IsChecked)
            {
                chkStr = chkStr + "Water Storage, ";
            }

            if (chkOther.IsChecked)
            {
                chkStr = chkStr + "Other, ";
            }

            // Each name is appended with ", ", so the last two characters are cut. Example:
            // "Asbestos, Trees, " becomes "Asbestos, Trees".
            if (chkStr.EndsWith(", "))
            {
                chkStr = chkStr.Substring(0, chkStr.Length - 2);
            }

            return chkStr;
        }
    }
}
