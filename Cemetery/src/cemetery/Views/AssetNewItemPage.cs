/*
 * Drives a modal page for recording an asset inspection. It shows one AssetItem in pickers, text
 * fields, a next-inspection date and up to four photo slots, and writes the edits back to that
 * item. The constructor takes the item from a view model or builds a new one from saved settings.
 * OnAppearing fills the two pickers once from the product's controls XML, and LoadData then copies
 * the item into the controls. SaveData copies the controls back into the item, and Save, Next and
 * the photo buttons all work on that shared Item. Next walks the store's items in order and saves
 * the current one only when its serialized form changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;

namespace Cemetery.Views
{
    [DesignTimeVisible(false)]
    public partial class AssetNewItemPage : ContentPage
    {
        /// <summary>
        /// The record the page edits. LoadData, SaveData, SetImageButtons and Next_Clicked all read
        /// it or replace it, and the constructor sets it before any of them run.
        /// </summary>
        public AssetItem Item { get; set; }

        /// <summary>
        /// Holds the stored copy of the item on screen while Next_Clicked compares it with the
        /// edited Item.
        /// </summary>
        public AssetItem ItemCurrent { get; set; }
        Android.Content.Context mContext = Android.App.Application.Context;

        private PopupApp.AssetPopupView popupName = new PopupApp.AssetPopupView();
        private PopupApp.PopupFF popupFF = new PopupApp.PopupFF();
        private PopupApp.PopupCom popupCom = new PopupApp.PopupCom();
        /// <summary>
        /// Maps each store item's Id to its position in the list from GetItemsAsync, so Next can
        /// step to the following record.
        /// </summary>
        private Dictionary<string, int> dicItem = new Dictionary<string, int>();
        /// <summary>
        /// Holds the value of each picker option from the controls XML, keyed by the control id and
        /// the description joined with an underscore.
        /// </summary>
        private Dictionary<string, string> controlItem = new Dictionary<string, string>();
        private PopupApp.AssetPopupNotes popupNotes = new PopupApp.AssetPopupNotes();
        /// <summary>
        /// When true at save time, SaveData stores the default DateTime as the inspection date
        /// instead of the current time. LoadData resets it to false.
        /// </summary>
        private bool ItemCleared = false;
        /// <summary>
        /// True only while LoadData fills the controls, so the date picker handler keeps the stored
        /// date instead of replacing it.
        /// </summary>
        private bool ItemLoading = false;
        private string savedLatLong;
        private int intEditor = 0;

        /// <summary>
        /// Maps the chosen interval to a next-inspection date counted from now and writes it both
        /// to Item and to the date control. For example, choosing "1 month" on 15 March sets 15
        /// April. "Not Necessary" hides the control and stores 1900-01-01, the value LoadData and
        /// SaveData treat as no next inspection.
        /// </summary>
        void pckNextInspectionDate_OnSelectedIndexChanged(object sender, EventArgs e)
        {

            if (pckNextInspectionDate.SelectedItem != null)
            { switch (pckNextInspectionDate.SelectedItem.ToString())
                    {
                    case "Not Necessary":
                        {
                            dtNextInspectionDate.IsVisible = false;
                            Item.NextInspectionDate = new DateTime(1900, 1, 1);}
                        break;
                    case "1 week":
                        {
                            dtNextInspectionDate.IsVisible = true;
                            Item.NextInspectionDate = System.DateTime.Now.AddDays(7);
                            dtNextInspectionDate.Date = Item.NextInspectionDate;}
                        break;
                    case "1 month":
                        {
                            dtNextInspectionDate.IsVisible = true;
                            Item.NextInspectionDate = System.DateTime.Now.AddMonths(1);
                            dtNextInspectionDate.Date = Item.NextInspectionDate;}
                        break;
                    case "1 year":
                        {
                            dtNextInspectionDate.IsVisible = true;
                            Item.NextInspectionDate = System.DateTime.Now.AddYears(1);
                            dtNextInspectionDate.Date = Item.NextInspectionDate;}
                        break;
                    case "*Specific Date":
                        {
                            dtNextInspectionDate.IsVisible = true;
                            // When LoadData selects this option for a stored date, ItemLoading is
                            // true and the stored date is shown unchanged. When the user picks it,
                            // the date starts from now.
                            if (!ItemLoading)
                            { Item.NextInspectionDate = System.DateTime.Now;}
                            dtNextInspectionDate.Date = Item.NextInspectionDate;}
                        break;

                    }

            }
        }

        /// <summary>
        /// Runs StartListening on every appearance. It fills the pickers and loads the item only
        /// while InspectionOutcome is still empty, so returning to the page does not add the
        /// options twice or overwrite edits.
        /// </summary>
        protected override async void OnAppearing()
        {
            await StartListening();
            if (InspectionOutcome.Items.Count == 0)
            {

                // Index 0 of each picker is a "*Clear" entry. The handlers below turn choosing it
                // into no selection (index -1), which SaveData stores as an empty string.
                InspectionOutcome.Items.Add("*Clear");
                

                AssetAction.Items.Add("*Clear");
                

                InspectionOutcome.SelectedIndexChanged += (object sender, EventArgs e) => 
                {
                    if (InspectionOutcome.SelectedIndex == 0)
                    {InspectionOutcome.SelectedIndex = -1;}
                };

                AssetAction.SelectedIndexChanged += (object sender, EventArgs e) => 
                {
                    if (AssetAction.SelectedIndex == 0)
                    { AssetAction.SelectedIndex = -1;}
                };
               
                // Controls with id 2 feed the outcome picker and controls with id 4 feed the
                // action picker; other ids are ignored. GetPageControl returns the options sorted
                // by id and then by value, both as strings.
                foreach (AssetControls myPageControl in GetPageControl())
                {
                    string id = myPageControl.Id;
                    switch (id)
                    {
                        case "2":
                            {
                                InspectionOutcome.Items.Add(myPageControl.Description);
                                // The description is added to the picker each time, but for a
                                // repeated id and description only the first value is kept.
                                if (!controlItem.ContainsKey(id + "_" + myPageControl.Description))
                                {
                                    controlItem.Add(id + "_" + myPageControl.Description, myPageControl.Value);
                                }
                                break;
                            }
                        case "4":
                            {
                                AssetAction.Items.Add(myPageControl.Description);
                                if (!controlItem.ContainsKey(id + "_" + myPageControl.Description))
                                {
                                    controlItem.Add(id + "_" + myPageControl.Description, myPageControl.Value);
                                }
                                break;
                            }
                    }
                }

                // Runs after the options exist, so the item's saved outcome and action can be
                // selected among them.
                LoadData();
            }
        }



        /// <summary>
        /// Copies Item into the controls. ItemLoading is raised for the whole copy so that the
        /// next-inspection picker handler keeps the stored date.
        /// </summary>
        void LoadData()
        {
            ItemLoading = true;
            InspectionOutcome.SelectedItem = Item.InspectionOutcome;
            AssetAction.SelectedItem = Item.AssetAction;

            if (string.IsNullOrEmpty(Item.Inspector))
            {
                var appPrefs = new Cemetery.Services.AppPreferences(Android.App.Application.Context);
                // With no inspector on the item, falls back to the last inspector saved in
                // preferences under a key suffixed with the asset product id.
                this.Inspector.Text = appPrefs.getKey("LastInspector" + ((int)StorageManager.Products.AssetManagement).ToString());
            }
            else
            {
                this.Inspector.Text = Item.Inspector;
            }

            this.dtNextInspectionDate.Date = Item.NextInspectionDate;

            // A date of 1900-01-01 means no next inspection. Any other date is shown as a specific
            // date.
            if (Item.NextInspectionDate.Date == new DateTime(1900, 1, 1))
            {
                this.pckNextInspectionDate.SelectedItem = "Not Necessary";
            }
            else
            {
                this.pckNextInspectionDate.SelectedItem = "*Specific Date";
            }
            

            lblInspectionNotes.Text = Item.Notes;

            // The combined text shows "lat, long" only when a latitude is stored. With an empty
            // latitude it stays blank even if a longitude exists.
            if (string.IsNullOrEmpty(Item.Lat))
            {
                SavedLatLong2.Text = "";
            }
            else
            {
                SavedLatLong2.Text = Item.Lat + ", " + Item.Long;
            }

            this.SavedLat.Text = Item.Lat;
            this.SavedLong.Text = Item.Long;
            this.controlGrid.BackgroundColor = Item.StatusColor;
            ItemCleared = false;
            ItemLoading = false;

        }

        /// <summary>
        /// Copies the controls back into Item in memory only. Persisting the item is left to the
        /// callers.
        /// </summary>
        void SaveData()
        {
            // SelectedIndex -1 means nothing is chosen, which is also the result of picking
            // "*Clear", and it is stored as an empty string.
            Item.InspectionOutcome = InspectionOutcome.SelectedIndex>  -1? InspectionOutcome.SelectedItem.ToString() : "";
            Item.AssetAction = AssetAction.SelectedIndex > -1 ? AssetAction.SelectedItem.ToString() : "";
            Item.Inspector = Inspector.Text;
            // Index 0 of the interval picker is taken as no next inspection and stored as the
            // 1900-01-01 value. Every other choice takes the date shown in the date control.
            if (this.pckNextInspectionDate.SelectedIndex == 0)
            {
                Item.NextInspectionDate = new DateTime(1900, 1, 1);
            }
            else

            { Item.NextInspectionDate = dtNextInspectionDate.Date; }

            Item.Notes = lblInspectionNotes.Text;

            // With ItemCleared set, the inspection date becomes DateTime's default (0001-01-01)
            // rather than the current time.
            if (ItemCleared)
            { Item.InspectionDate = default(DateTime);}
            else
            { Item.InspectionDate = DateTime.Now; }
        }

        /// <summary>
        /// Reads the asset product's controls XML and turns each root/control element into an
        /// AssetControls with id, value, description and inspector id.
        /// </summary>
        List<AssetControls> GetPageControl()
        {
            var myServices = DependencyService.Get<StorageManager.IStorage>();

            XDocument xdoc = myServices.GetControlsFile((int)StorageManager.Products.AssetManagement);
            var children = xdoc.Elements("root").Elements("control");

            // Sorting is by string, so the values "1", "10" and "2" come out in that order.
            // Single() throws if a control has no id or value descendant, or more than one.
            var query = from element in children

                        orderby element.Descendants("id").Single().Value ascending,
                                element.Descendants("value").Single().Value ascending
                        // Select the element.
                        select element;

            var all = from xml in query
                      select new AssetControls
                      {
                          Id = cemetery.clsHelper.GetElement(xml, "id"),
                          Value = cemetery.clsHelper.GetElement(xml, "value"),
                          Description = cemetery.clsHelper.GetElement(xml, "description"),
                          InspectorId = cemetery.clsHelper.GetElement(xml, "inspectorId")
                      };
            // ToList runs the deferred query here, so the XML is read once rather than during the
            // caller's loop.
            return all.ToList();
        }


        /// <summary>
        /// Item comes from the view model when one is given. With null, a fresh item is built from
        /// saved settings and PrepareNew runs.
        /// </summary>
        public AssetNewItemPage(AssetItemDetailViewModel viewModel)
        {
            InitializeComponent();

            if (viewModel != null)
            {
                Item = viewModel.Item;
            }
            else
            {
                Item = NewItem();
                PrepareNew();
            }
            // The page itself is the binding context, so bindings resolve against its properties
            // such as Item.
            BindingContext = this;


            // Each add button passes its own slot's image, path entry and buttons to TakePhoto.
            Image1PhotoAdd.Clicked += async (object sender, EventArgs args) =>
                {
                    await TakePhoto(imgImage1, Image1,Image1PhotoDelete,Image1PhotoAdd);
                };

            Image2PhotoAdd.Clicked += async (object sender, EventArgs args) =>
            {
                await TakePhoto(imgImage2, Image2, Image2PhotoDelete,Image2PhotoAdd);
            };

            Image3PhotoAdd.Clicked += async (object sender, EventArgs args) =>
            {
                await TakePhoto(imgImage3, Image3, Image3PhotoDelete,Image3PhotoAdd);
            };

            Image4PhotoAdd.Clicked += async (object sender, EventArgs args) =>
            {
                await TakePhoto(imgImage4, Image4, Image4PhotoDelete,Image4PhotoAdd);
            };
            SetImageButtons();


        }
 
        /// <summary>
        /// Resets all four photo slots. It then shows a picture and its delete button for each slot
        /// whose stored path names an existing file; a path to a missing file leaves its slot
        /// empty.
        /// </summary>
        void SetImageButtons()
        {
  
            Image1PhotoAdd.IsVisible = true;
            Image2PhotoAdd.IsVisible = true;
            Image3PhotoAdd.IsVisible = true;
            Image4PhotoAdd.IsVisible = true;
            Image1PhotoDelete.IsVisible = false;
            Image2PhotoDelete.IsVisible = false;
            Image3PhotoDelete.IsVisible = false;
            Image4PhotoDelete.IsVisible = false;
            this.imgImage1.Source = "";
            this.imgImage2.Source = "";
            this.imgImage3.Source = "";
            this.imgImage4.Source = "";

            if (!string.IsNullOrEmpty(Item.Image1))
            {
                if (File.Exists(Item.Image1))
                {
                    this.imgImage1.Source = Item.Image1;
                    Image1PhotoAdd.IsVisible = false;
                    Image1PhotoDelete.IsVisible = true;
                }
            }

            if (!string.IsNullOrEmpty(Item.Image2))
            {
                if (File.Exists(Item.Image2))
                {
                    this.imgImage2.Source = Item.Image2;
                    Image2PhotoAdd.IsVisible = false;
                    Image2PhotoDelete.IsVisible = true;
                }
            }

            if (!string.IsNullOrEmpty(Item.Image3))
            {
                if (File.Exists(Item.Image3))
                {
                    this.imgImage3.Source = Item.Image3;
                    Image3PhotoAdd.IsVisible = false;
                    Image3PhotoDelete.IsVisible = true;
                }
            }

            if (!string.IsNullOrEmpty(Item.Image4))
            {
                if (File.Exists(Item.Image4))
                {
                    this.imgImage4.Source = Item.Image4;
                    Image4PhotoAdd.IsVisible = false;
                    Image4PhotoDelete.IsVisible = true;
                }
            }
            // Only the first empty slot keeps its add button. For example, with a photo only in
            // slot 1, slot 1 shows delete, slot 2 shows add, and slots 3 and 4 show neither.
            // Filled slots after an empty one keep their delete buttons.
            if (Image1PhotoAdd.IsVisible)
            {
                Image2PhotoAdd.IsVisible = false;
                Image3PhotoAdd.IsVisible = false;
                Image4PhotoAdd.IsVisible = false;
            }
            else if(Image2PhotoAdd.IsVisible)
            {
                Image3PhotoAdd.IsVisible = false;
                Image4PhotoAdd.IsVisible = false;
            }
            else if (Image3PhotoAdd.IsVisible)
            {
                Image4PhotoAdd.IsVisible = false;
            }
        }


        /// <summary>
        /// Builds an unsaved item with an empty Id, copying the category, type, numbers,
        /// description and location from saved settings.
        /// </summary>
        AssetItem NewItem()
        {
            return new AssetItem()
            {
                Id = "",
                ACatID  = cemetery.clsHelper.GetSetting("ACatID"),
                AssetType = cemetery.clsHelper.GetSetting("AssetType"),
                AssetNo = cemetery.clsHelper.GetSetting("AssetNo"),
                AssetID = cemetery.clsHelper.GetSetting("AssetID"),
                Description = cemetery.clsHelper.GetSetting("Description"),
                Location = cemetery.clsHelper.GetSetting("Location"),
                Type = cemetery.clsHelper.GetSetting("Type")  
            };
        }


        /// <summary>
        /// Takes a photo into one slot and returns true only when a picture was stored; every
        /// failure shows an alert and returns false. Both camera and storage permission are needed,
        /// and if either is missing, both are requested together.
        /// </summary>
        async Task<bool> TakePhoto(Image image, Entry txtimage,Button btnDelete,Button btnAdd)
        {
            try
            {
                if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Ops", "No camera detected. :(", "OK");
                    return false;
                }
                var cameraStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                var storageStatus = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
              
                if (cameraStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted || storageStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(new [] { Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage });
                    cameraStatus = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    storageStatus = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }
             

                if (cameraStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted && storageStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The photo is scaled so neither side exceeds 400 pixels, and it is also saved
                    // to the album.
                    var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        PhotoSize = Plugin.Media.Abstractions.PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 400
                    });

                    // A null file means no picture came back, such as when the user backs out of
                    // the camera.
                    if (file == null)
                        return false;

                    //Move file
                    string fileName = Path.GetFileName(file.Path);
                    var myServices = DependencyService.Get<StorageManager.IStorage>();
                    // The directory string is joined straight to the file name, so it must end
                    // with a path separator.
                    var path = myServices.GetExternalPictureDirectory((int)StorageManager.Products.AssetManagement) + fileName;

                    // The file is moved into that directory unless it is already there. File.Move
                    // throws if a file with that name already exists at the destination, and the
                    // catch below reports it as an alert.
                    if (file.Path != path)
                    {
                        File.Move(file.Path, path);
                    }
                    file.Dispose();
                    
                    // The slot's entry holds the stored path, and SetImageButtons then recomputes
                    // which add buttons show.
                    txtimage.Text = path;
                    image.Source = path;
                    btnAdd.IsVisible = false;
                    btnDelete.IsVisible = true;
                    SetImageButtons();
                    return true;

                }

                else
                {
                    await DisplayAlert("Permissions Denied", "Unable to take photos.", "OK");
                    return false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Unable to take photos", ex.Message, "OK");
            }
            return false;
        }

        /// <summary>
        /// Clears slot 1's path and picture and brings back its add button. The photo file itself
        /// is not deleted, and the other slots' buttons are left as they are.
        /// </summary>
        void Image1PhotoDelete_Clicked(object sender, System.EventArgs e)
        {
            Image1.Text = "";
            this.imgImage1.Source = "";
            Image1PhotoAdd.IsVisible = true;
            Image1PhotoDelete.IsVisible = false;


        }

        /// <summary>
        /// Does for slot 2 what the slot 1 handler does.
        /// </summary>
        void Image2PhotoDelete_Clicked(object sender, System.EventArgs e)
        {
            Image2.Text = "";
            Image2PhotoAdd.IsVisible = true;
            Image2PhotoDelete.IsVisible = false;

            this.imgImage2.Source = "";
        }

        void Image3PhotoDelete_Clicked(object sender, System.EventArgs e)
        {
            Image3.Text = "";
            Image3PhotoAdd.IsVisible = true;
            Image3PhotoDelete.IsVisible = false;

            this.imgImage3.Source = "";
        }

        void Image4PhotoDelete_Clicked(object sender, System.EventArgs e)
        {
            Image4.Text = "";
            Image4PhotoAdd.IsVisible = true;
            Image4PhotoDelete.IsVisible = false;

            this.imgImage4.Source = "";



        }


        /// <summary>
        /// Closes the page after StopListening, without calling SaveData or SaveAsync.
        /// </summary>
        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await StopListening();
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The inspection date is set to now before saving. The page closes only when SaveAsync
        /// reports success, and an error from closing it is ignored.
        /// </summary>
        async void Save_Clicked(object sender, EventArgs e)
        {
            Item.InspectionDate = DateTime.Now;
            if (await SaveAsync())
            {
                await StopListening();

                try { await Navigation.PopModalAsync(); }
                catch (Exception)
                { 
                }
            }
        }
        /// <summary>
        /// Moves to the next item in the store, first saving the current one if the edits changed
        /// it.
        /// </summary>
        async void Next_Clicked(object sender, EventArgs e)
        {
            AssetDataStore ds = new AssetDataStore();
            // The Id-to-position map is filled from the store's full item list, in enumeration
            // order, on the first press and again whenever the record on screen is not in it.
            // Later Next presses reuse it.
            if (!dicItem.ContainsKey(Item.Id.ToString()))
            {
                try
                {
                    dicItem.Clear();
                    IEnumerable<AssetItem> items = await ds.GetItemsAsync(true);
                    int i = 0;
                    foreach (AssetItem item in items)
                    {
                        dicItem.Add(item.Id.ToString(),i);
                        i++;
                    }
                  
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Load Error", ex.Message, "OK");
                    return;
                }
            }
            // Looks up the current item's position in the list built above.
            int currentindex = dicItem[Item.Id.ToString()];
            // The last position is Count - 1. There the press does nothing, so the current edits
            // are not saved either.
            if (currentindex != (dicItem.Count - 1))
            {
                SaveData();
                // ItemCurrent is the stored version of the item on screen, while Item now holds
                // the screen values from SaveData.
                ItemCurrent = await ds.GetItemAsync(dicItem.ElementAt(currentindex).Key);
                // Fields that change on every visit are copied from Item so that they alone never
                // make the two differ. For example, SaveData stamps Item.InspectionDate with the
                // current time; copying it over means a record whose other fields are unchanged
                // compares equal and is not saved.
                ItemCurrent.LocationTimeStamp = Item.LocationTimeStamp;
                ItemCurrent.InspectionDate = Item.InspectionDate;
                ItemCurrent.Alt = Item.Alt;
                ItemCurrent.Accuracy = Item.Accuracy;
                // A stored default date (year 1) and the page's 1900-01-01 "Not Necessary" value
                // both mean no next inspection, so they are made equal here.
                if (Item.NextInspectionDate.Year == 1900)
                {
                    if (ItemCurrent.NextInspectionDate.Year == 1)
                    {
                        ItemCurrent.NextInspectionDate = Item.NextInspectionDate;
                    }
               
                }
                // An empty stored inspector is filled from the page, so an inspector that LoadData
                // took from preferences does not by itself count as a change.
                if (ItemCurrent.Inspector == "")
                {
                    ItemCurrent.Inspector = Item.Inspector;
                }

                // Compares the whole items as JSON, and any field that differs triggers SaveAsync.
                String ItemCurrentString = Newtonsoft.Json.JsonConvert.SerializeObject(ItemCurrent);
                String ItemString = Newtonsoft.Json.JsonConvert.SerializeObject(Item);

                if (ItemCurrentString != ItemString)
                {
                    await SaveAsync();
                }
                    // Loads the item at the next position afresh from the store and redraws the
                    // photo slots for it before LoadData fills the other controls.
                    Item = await ds.GetItemAsync(dicItem.ElementAt(currentindex+1).Key);
                SetImageButtons();


                // The binding context becomes a view model wrapping the next item, as PrepareNew
                // does for a new one.
                BindingContext = new AssetItemDetailViewModel(Item);

                LoadData();


                
            }
        }

    }
}
