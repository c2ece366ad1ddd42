/*
 * Handles the buttons of the page that edits one epitaph record: clearing photos, saving, stepping
 * to the next or previous stored record, starting a blank one, copying the GPS fix, opening the
 * map and the deceased, failure-force and comment popups. SaveAsync is the single write path;
 * Save, New, Next and Prev all go through it, and it uses IsBusy to refuse a second save while one
 * is running. Next and Prev share dicItem, a map from record id to its position in the list
 * returned by EpitaphDataStore.GetItemsAsync(true). The geolocator handlers write the Current
 * labels, which SaveAsync and CopyGPS_Clicked later read.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using cemetery;
using Android.Content;
using Android;
using Android.App;
using Android.Runtime;
using Android.OS;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Cemetery.Models;
using Cemetery;
using Cemetery.Services;
using Plugin.Geolocator;
using PopupApp;
using Newtonsoft.Json;


namespace Cemetery.Views
{
    public partial class EpitaphNewItemPage : ContentPage
    {
        #region Image Delete

        /// <summary>
        /// Resets slot 3 to its empty state: no file name, the add button shown, the delete button
        /// hidden and no picture.
        /// </summary>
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

        #endregion

        #region Cancel Save NextBtn PrevBtn Clicked

        /// <summary>
        /// Listening is stopped before the page is popped, so position events stop updating the
        /// labels of a page that has left the stack.
        /// </summary>
        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            await StopListening();
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The page is closed only when SaveAsync returns true; on a failed save SaveAsync has
        /// already shown an alert and the form stays open.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            
           if(await SaveAsync())
           {
                await StopListening();
                try
                {
                    // Any exception from popping the modal is swallowed, so a completed save never
                    // ends in an error here.
                    await Navigation.PopModalAsync();
                }
                catch (Exception)
                {

                }
            }
        }

        private async void Next_Clicked(object sender, EventArgs e)
        {
            var ds = new EpitaphDataStore();
            // The map is filled on the first step, and again whenever the record on screen is not
            // in it.
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                try
                {
                    dicItem.Clear();
                    var items = await ds.GetItemsAsync(true);
                    int i = 0;
                    foreach (var item in items)
                    {
                        dicItem.Add(item.Id.ToString(), i);
                        i += 1;
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Load Error", ex.Message, "OK");
                    return;
                }
            }
            // If the id is still not in the map after a reload, this lookup throws
            // KeyNotFoundException.
            var currentindex = dicItem[Item.Id.ToString()];

            // The last position (Count - 1) has no next record, so the click does nothing there.
            if (currentindex != (dicItem.Count - 1))
            {
                // SaveData runs first so the comparison below sees Item as SaveData leaves it.
                SaveData();

                // ItemCurrent is the stored copy of the record at the current position, read back
                // so the form's values can be compared with it.
                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);

                // These fields are copied from Item into the stored copy, so differences in them
                // alone never trigger a save.
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;
                if (Item.InspectionDate.Year == 1900)
                {
                    if (ItemCurrent.InspectionDate.Year == 1)
                    {
                        ItemCurrent.InspectionDate = Item.InspectionDate;
                    }
                }
                // A stored copy with an empty inspector takes the form's inspector, so filling in
                // only that field does not count as a change.
                if (ItemCurrent.Inspector == "")
                {
                    ItemCurrent.Inspector = Item.Inspector;
                }
                // Replacing ":null," with ":\"\"," makes null and empty strings compare equal:
                // {"A":null,"B":"1"} becomes {"A":"","B":"1"}. A null in the last property, with
                // no comma after it, is left as it is.
                var strSerialized1 = JsonConvert.SerializeObject(ItemCurrent).Replace(":null,", ":\"\",");
                var strSerialized = JsonConvert.SerializeObject(Item).Replace(":null,", ":\"\",");

                // A save is made only when the two JSON forms differ, so stepping through
                // unchanged records writes nothing.
                if (strSerialized1 != strSerialized)
                {
                    await SaveAsync();
                }


                // The record at the next position is loaded and becomes the one the page edits.
                Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex + 1).Key);
                SetImageButtons();
                // The binding context is the view model of the record now shown, as PrepareNew binds
                // it.
                BindingContext = new global::Cemetery.ViewModels.EpitaphItemDetailViewModel(this.Item);
                LoadData();
            }

        }
        private async void Prev_Clicked(object sender, EventArgs e)
        {
            var ds = new EpitaphDataStore();
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                dicItem.Clear();
                var items = await ds.GetItemsAsync(true);
                int i = 0;
                foreach (var item in items)
                {
                    dicItem.Add(item.Id.ToString(), i);
                    i += 1;
                }
            }
            // Same lookup as in Next_Clicked. Unlike Next_Clicked, loading the list here has no
            // try/catch.
            var currentindex = dicItem[Item.Id.ToString()];

            // Position 0 is the first record, so there is no previous one and the click does
            // nothing.
            if (currentindex != 0)
            {
                SaveData();

                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);

                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;
                if (Item.InspectionDate.Year == 1900)
                {
                    if (ItemCurrent.InspectionDate.Year == 1)
                    {
                        ItemCurrent.InspectionDate = Item.InspectionDate;
                    }
                }
                if (ItemCurrent.Inspector == "")
                {
                    ItemCurrent.Inspector = Item.Inspector;
                }
                var strSerialized1 = JsonConvert.SerializeObject(ItemCurrent).Replace(":null,", ":\"\",");
                var strSerialized = JsonConvert.SerializeObject(Item).Replace(":null,", ":\"\",");

                if (strSerialized1 != strSerialized)
                {
                    await SaveAsync();
                }





                // The record one position back is loaded and becomes the one the page edits.
                Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex - 1).Key);
                SetImageButtons();
                 BindingContext = new global::Cemetery.ViewModels.EpitaphItemDetailViewModel(this.Item);
                LoadData();
            }

        }
        private async void New_Clicked(object sender, EventArgs e)
        {
            // A failed save keeps the form, and SaveAsync shows its own alert; an uploaded record,
            // which is never saved, still goes on to a blank form.
            if (await SaveAsync() || Item.Uploaded)
            {
                this.PrepareNew();
            }

        }

        /// <summary>
        /// Returns the form to a blank record: only the first photo slot offers an add button, and
        /// every picture is cleared.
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
            BindingContext = new global::Cemetery.ViewModels.EpitaphItemDetailViewModel(this.Item);
            // With more than five toolbar items, the items at index 4 and then 3 are removed.
            // Removing 4 first keeps index 3 pointing at the same item; the other order would
            // shift the second item down and remove the wrong one.
            if(ToolbarItems.Count > 5)
            {
                ToolbarItems.RemoveAt(4);
                ToolbarItems.RemoveAt(3);
            }

        }


        async Task<bool> SaveAsync()
        {
            // A save already running makes this call return false at once, so double taps cannot
            // store the record twice.
            if (IsBusy)
                return false;

            IsBusy = true;

            if (!Item.Uploaded)
            {
                try
                {
                    SaveData();
                    // The live fix is used only when no location has been saved and a current one
                    // exists; otherwise the saved values are used, even when they are empty.
                    if (string.IsNullOrEmpty(this.SavedLat.Text) && !string.IsNullOrEmpty(this.CurrentLat.Text))
                    {
                        Item.Lat = this.CurrentLat.Text;
                        Item.Long = this.CurrentLong.Text;

                        Item.Alt = this.CurrentAltitude.Text;
                        Item.Accuracy = this.CurrentAccuracy.Text;

                        try
                        {
                            // The timestamp text is read back as a date and written as yyyy-MM-dd
                            // HH:mm:ss; text that cannot be parsed leaves LocationTimeStamp as it
                            // was.
                            Item.LocationTimeStamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(this.CurrentTimeStamp.Text));
                        }
                        catch (Exception)
                        {
                        }


                    }
                    else
                    {
                        Item.Lat = this.SavedLat.Text;
                        Item.Long = this.SavedLong.Text;

                        Item.Alt = this.SavedAltitude.Text;
                        Item.Accuracy = this.SavedAccuracy.Text;

                        try
                        {
                            Item.LocationTimeStamp = string.Format("{0:yyyy-MM-dd HH:mm:ss}", Convert.ToDateTime(this.SavedTimeStamp.Text));
                        }
                        catch (Exception)
                        {


                        }



                    }

                    if (PrimaryMaterial.SelectedItem != null)
                    {
                        // The lookup key is "2_" followed by the selected text; a selection with
                        // no matching key leaves PrimaryMaterialId unchanged, while no selection
                        // empties it.
                        string strPrimaryMaterial = "2_" + PrimaryMaterial.SelectedItem.ToString();
                        if (controlItem.ContainsKey(strPrimaryMaterial))
                        {
                            Item.PrimaryMaterialId = controlItem[strPrimaryMaterial];
                        }

                    }
                    else
                    {
                        Item.PrimaryMaterialId = "";
                    }

                    // The inspector is remembered under a key made of "LastInspector" and the
                    // numeric value of the Epitaph product, only when InspectorSet is false and an
                    // inspector is filled in.
                    if (!InspectorSet && !string.IsNullOrEmpty(Item.Inspector))
                    {
                        global::Cemetery.Services.AppPreferences myPrefs = new Services.AppPreferences(mContext);

                        myPrefs.setKey("LastInspector" + ((int)StorageManager.Products.Epitaph).ToString(), Item.Inspector);

                    }

                    // Only the text before the first space is kept: "3 High" becomes "3".
                    if (Item.RiskCategory != null && Item.RiskCategory.Contains(" "))
                    {
                        string[] strSplit = Item.RiskCategory.Split(' ');
                        Item.RiskCategory = strSplit[0];
                    }

                    var ds = new EpitaphDataStore();
                    // The record is stored before the settings below are written, so a failed
                    // store leaves those settings unchanged.
                    await ds.AddItemAsync(this.Item);

                    cemetery.clsHelper.SetSetting("Cemetery", Item.Cemetery);
                    cemetery.clsHelper.SetSetting("Inspector", Item.Inspector);

                    cemetery.clsHelper.SetSetting("InspectionDate", Item.InspectionDate.ToString());


                    cemetery.clsHelper.SetSetting("GroundCondition", Item.GroundCondition);


                    // Subscribers to "RefreshData" receive the saved item.
                    MessagingCenter.Send(this, "RefreshData", Item);
                    // IsBusy is cleared on this path as well as at the end, so each way out of the
                    // method leaves it false.
                    IsBusy = false;
                    return true;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Save Error", ex.Message, "OK");
                }
            }
            else
            {

                // Uploaded records are never written; the user is told and false is returned.
                await DisplayAlert("Save Error", "This item has already been uploaded, these changes will not be saved.", "OK");
            }
            IsBusy = false;
            return false;
        }

        #endregion

        #region Location Async

        private async void CopyGPS_Clicked(object sender, EventArgs args)
        {
            bool booUpdateSaved = true;

            // The user is asked only when a saved location already exists; an empty one is filled
            // without asking.
            if (!string.IsNullOrEmpty(this.SavedLat.Text))
            {
                var answer = await DisplayAlert("Update GPS?", "Are you sure you wish to overwrite the Saved GPS location with your current GPS location", "Yes", "No");

                if (!answer)
                {
                    booUpdateSaved = false;
                }
            }

            if (booUpdateSaved)
            {
                this.SavedLat.Text = this.CurrentLat.Text;
                this.SavedLong.Text = this.CurrentLong.Text;
                this.SavedAltitude.Text = this.CurrentAltitude.Text;
                this.SavedAccuracy.Text = this.CurrentAccuracy.Text;
                this.SavedTimeStamp.Text = this.CurrentTimeStamp.Text;
            }
        }

        public void btnViewMap_Clicked(object sender, EventArgs args)
        {
            try
            {
                // The XPath picks the HeritEDGEURL of the control whose CS_ID matches the record,
                // and "&plotid=" plus the plot number is appended to it.
                string xpath = "//control[CS_ID = '" + Item.CS_ID + "']/HeritEDGEURL";

                string web_url = clsHelper.GetXmlNode(xmlControls, xpath) + "&plotid=" + Item.PT_NO;

                // The URL is opened only when it starts with "http" in any letter case; any
                // exception while building it is ignored.
                if (web_url.ToLower().StartsWith("http"))
                {
                    Xamarin.Essentials.Browser.OpenAsync(web_url, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
                }
            }
            catch (Exception)
            {


            }

        }

        #region Location

        async Task StartListening()
        {
            // The IsListening check keeps the handlers from being subscribed twice.
            if (CrossGeolocator.Current.IsListening)
                return;

            // Updates come no more often than every 5 seconds and after at least 1 metre of
            // movement, with heading included.
            await CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 1, true);

            CrossGeolocator.Current.PositionChanged += PositionChanged;
            CrossGeolocator.Current.PositionError += PositionError;
        }

        /// <summary>
        /// Each fix is written as text to the Current labels; SaveAsync later reads the timestamp
        /// text back as a date.
        /// </summary>
        void PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            var position = e.Position;
            CurrentLat.Text = position.Latitude.ToString();
            CurrentLong.Text = position.Longitude.ToString();

            CurrentAltitude.Text = position.Altitude.ToString();
            CurrentAccuracy.Text = position.Accuracy.ToString();
            CurrentTimeStamp.Text = position.Timestamp.ToString();

        }

        void PositionError(object sender, Plugin.Geolocator.Abstractions.PositionErrorEventArgs e)
        {

        }

        async Task StopListening()
        {
            // Handlers are detached only when listening was started, mirroring StartListening.
            if (!CrossGeolocator.Current.IsListening)
                return;

            await CrossGeolocator.Current.StopListeningAsync();

            CrossGeolocator.Current.PositionChanged -= PositionChanged;
            CrossGeolocator.Current.PositionError -= PositionError;

        }

        #endregion
        #endregion

        #region Popups
        /// <summary>
        /// Fills the list with the record's interments, each displayed as forenames, a space and
        /// the surname, and pushes the popup without waiting for it.
        /// </summary>
        private void ShowPopupDeceased(object o, EventArgs e)
        {
            var ds = new EpitaphDataStore();
            MyList = new ObservableCollection<EpitaphInterment>();
            var intermentList = ds.GetInterments(Item.Id);
            foreach (var interment in intermentList)
            {
                MyList.Add(new EpitaphInterment()
                {
                    Intermentno = interment.Intermentno,
                    Forenames = interment.Forenames,
                    Surname = interment.Surname,
                    DisplayName = interment.Forenames + " " + interment.Surname
                });



            }
            popupName.ItemsListView.ItemsSource = MyList;

            // The cancel handler is removed before it is added, so however often the popup is
            // shown one click runs one PopAsync call.
            popupName.btnCancel.Clicked -= btnCancel_Click;
            popupName.btnCancel.Clicked += btnCancel_Click;

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupName, true);
            


        }

        private void ShowFFPopup(object o, EventArgs e)
        {
            // The popup starts from the page's current text; only its save button copies the edit
            // back.
            popupFF.FailureForce.Text = FailureForce.Text;
            // Handlers are removed and added again on every show, as for the deceased popup.
            popupFF.btnCancel.Clicked -= btnCancel_Click;
            popupFF.btnSave.Clicked -= btnFFSave_Click;
            popupFF.btnCancel.Clicked += btnCancel_Click;
            popupFF.btnSave.Clicked += btnFFSave_Click;

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupFF, true);


        }

        private void ShowComPopup(object o, EventArgs e)
        {
            popupCom.Comment.Text = Comment.Text;
            popupCom.btnCancel.Clicked -= btnCancel_Click;
            popupCom.btnSave.Clicked -= btnComSave_Click;
            popupCom.btnCancel.Clicked += btnCancel_Click;
            popupCom.btnSave.Clicked += btnComSave_Click;

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupCom, true);


        }


        /// <summary>
        /// Shared by all three popups: it pops the top popup and discards whatever was typed in it.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);

           

        }



        private void btnFFSave_Click(object sender, EventArgs e)
        {
            // The edited text is copied back to the page before the popup closes.
            this.FailureForce.Text = this.popupFF.FailureForce.Text;

            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);



        }


        private void btnComSave_Click(object sender, EventArgs e)
        {
            // Same as the failure-force save, for the comment.
            this.Comment.Text = this.popupCom.Comment.Text;
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);



        }
        #endregion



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

            // Photo names and the record's latitude and longitude are cleared in the item itself,
            // not only on screen.
            Item.Image1 = "";
            Item.Image2 = "";
            Item.Image3 = "";
            Item.Image4 = "";
            Item.Lat = "";
            Item.Long = "";

           
            // This cast requires the page content to be a ScrollView whose first child is a Grid;
            // any other layout throws InvalidCastException.
            cemetery.clsHelper.ClearControls((Grid)(((ScrollView)this.Content).Children[0]));
        }



        /// <summary>
        /// The interment list bound to the deceased popup; ShowPopupDeceased replaces it on each
        /// show.
        /// </summary>
        public ObservableCollection<EpitaphInterment> MyList
        {
            get => myList;
            set
            {

                myList = value;
            }
        }
    }
}
