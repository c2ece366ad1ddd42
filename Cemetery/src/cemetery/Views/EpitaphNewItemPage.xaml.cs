/*
 * Edits one epitaph inspection record on a Xamarin.Forms page. The constructor fills the cemetery,
 * material, inspector and action pickers from the product's XML controls file. It then takes the
 * record from the view model or builds a new one, and binds the page to itself so the two-way
 * bindings read and write Item. On first appearance LoadData pushes the stored inspector, risk
 * category, location and status colour onto the controls, and SaveData copies the risk category
 * and a new inspection date back. Up to four photos are held as file paths in Item.Image1 to
 * Image4: TakePhoto captures one into the product's picture directory, and SetImageButtons decides
 * which add and delete buttons show.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PopupApp;
using Xamarin.Forms;

namespace Cemetery.Views
{
    public partial class EpitaphNewItemPage : ContentPage
    {
        /// <summary>
        /// The record the form edits; the bindings reach it through BindingContext = this, and most
        /// methods here read or write it directly.
        /// </summary>
        public EpitaphItem Item { get; set; }

        public EpitaphItem ItemCurrent { get; set; }

        Android.Content.Context mContext = Android.App.Application.Context;
        EpitaphPopupView popupName = new EpitaphPopupView();
        EpitaphPopupFF popupFF = new EpitaphPopupFF();
        EpitaphPopupCom popupCom = new EpitaphPopupCom();
        Dictionary<string, int> dicItem = new Dictionary<string, int>();
        /// <summary>
        /// Maps "2_" plus a material name to that material's ControlId; it is filled once in
        /// LoadControls.
        /// </summary>
        Dictionary<string, string> controlItem = new Dictionary<string, string>();
        /// <summary>
        /// XmlDocument copy of the controls file; it stays null when the file has no root element.
        /// </summary>
        System.Xml.XmlNode xmlControls;
        ObservableCollection<EpitaphInterment> myList;
        /// <summary>
        /// True when a last inspector was stored for this product at the time LoadData ran.
        /// </summary>
        bool InspectorSet = false;
        /// <summary>
        /// Set by the first OnAppearing and never cleared, so LoadData runs once per page.
        /// </summary>
        bool ItemLoaded = false;

        public EpitaphNewItemPage(EpitaphItemDetailViewModel viewModel)
        {
            InitializeComponent();

            // The pickers filled here are bound two-way to Item. Adding entries to a bound picker with nothing
            // selected clears the bound field, so they are filled before any binding context is set.
            LoadControls();

            if (viewModel != null)
            {
                Item = viewModel.Item;
            }
            else
            {
                Item = NewItem();
                PrepareNew();
            }

            // Item is a plain auto-property that raises no change notification, so it has to be
            // assigned before this line; the bindings read it once the context is set.
            BindingContext = this;

            // Each add button passes its own slot's image, bound entry and buttons, so one
            // TakePhoto serves all four slots; the Task<bool> result is discarded.
            Image1PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage1, Image1, Image1PhotoDelete, Image1PhotoAdd);
            Image2PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage2, Image2, Image2PhotoDelete, Image2PhotoAdd);
            Image3PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage3, Image3, Image3PhotoDelete, Image3PhotoAdd);
            Image4PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage4, Image4, Image4PhotoDelete, Image4PhotoAdd);

            // Runs after Item is set, so the record's existing photo paths decide the first button
            // state.
            SetImageButtons();
        }

        /// <summary>
        /// InspectionDate starts at now and is stamped again by SaveData.
        /// </summary>
        private EpitaphItem NewItem()
        {
            // Cemetery, inspector and ground condition carry over from the last save (SaveAsync).
            return new EpitaphItem
            {
                Id = "",
                Cemetery = cemetery.clsHelper.GetSetting("Cemetery"),
                Inspector = cemetery.clsHelper.GetSetting("Inspector"),
                GroundCondition = cemetery.clsHelper.GetSetting("GroundCondition"),
                InspectionDate = DateTime.Now
            };
        }

        /// <summary>
        /// Rebuilds the four photo slots from Item alone. A slot counts as filled only when its
        /// path is non-empty and the file exists, so a path to a file that has gone shows as empty
        /// with its add button. Example: slots 1 and 2 have files and slots 3 and 4 do not; after
        /// the checks add 3 is visible and add 4 is hidden.
        /// </summary>
        private void SetImageButtons()
        {
            Image1PhotoAdd.IsVisible = true;
            Image2PhotoAdd.IsVisible = true;
            Image3PhotoAdd.IsVisible = true;
            Image4PhotoAdd.IsVisible = true;

            Image1PhotoDelete.IsVisible = false;
            Image2PhotoDelete.IsVisible = false;
            Image3PhotoDelete.IsVisible = false;
            Image4PhotoDelete.IsVisible = false;

            // Clearing every source first keeps a stale picture off a slot whose file no longer
            // exists.
            imgImage1.Source = "";
            imgImage2.Source = "";
            imgImage3.Source = "";
            imgImage4.Source = "";

            if (!string.IsNullOrEmpty(Item.Image1) && File.Exists(Item.Image1))
            {
                imgImage1.Source = Item.Image1;
                Image1PhotoAdd.IsVisible = false;
                Image1PhotoDelete.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(Item.Image2) && File.Exists(Item.Image2))
            {
                imgImage2.Source = Item.Image2;
                Image2PhotoAdd.IsVisible = false;
                Image2PhotoDelete.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(Item.Image3) && File.Exists(Item.Image3))
            {
                imgImage3.Source = Item.Image3;
                Image3PhotoAdd.IsVisible = false;
                Image3PhotoDelete.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(Item.Image4) && File.Exists(Item.Image4))
            {
                imgImage4.Source = Item.Image4;
                Image4PhotoAdd.IsVisible = false;
                Image4PhotoDelete.IsVisible = true;
            }

            // Only the first empty slot shows its add button, so photos fill slots 1 to 4 in order.
            if (Image1PhotoAdd.IsVisible)
            {
                Image2PhotoAdd.IsVisible = false;
                Image3PhotoAdd.IsVisible = false;
                Image4PhotoAdd.IsVisible = false;
            }
            else if (Image2PhotoAdd.IsVisible)
            {
                Image3PhotoAdd.IsVisible = false;
                Image4PhotoAdd.IsVisible = false;
            }
            else if (Image3PhotoAdd.IsVisible)
            {
                Image4PhotoAdd.IsVisible = false;
            }
        }

        protected override async void OnAppearing()
        {
            await StartListening();

            // The record is loaded on the first appearance only. OnAppearing runs again when the
            // page returns from a popup or the camera, and that must not reload Item over edits.
            if (!ItemLoaded)
            {
                ItemLoaded = true;
                LoadData();
            }
        }

        private void LoadData()
        {
            AppPreferences appPreferences = new AppPreferences(Android.App.Application.Context);
            // The key is "LastInspector" followed by the Epitaph product's number, so each product
            // keeps its own last inspector.
            string lastInspector = appPreferences.getKey("LastInspector" + ((int)StorageManager.Products.Epitaph).ToString());

            // An inspector chosen at login is kept; SaveAsync stores the picked one only when
            // there was none.
            InspectorSet = !string.IsNullOrEmpty(lastInspector);
            // Only a record without an inspector gets the stored one; setting the picker writes it
            // through the two-way binding into Item.Inspector.
            if (string.IsNullOrEmpty(Item.Inspector))
            {
                Inspector.SelectedItem = lastInspector;
            }

            // The record keeps the category's number ("2"); the picker shows it as "2 Medium", and
            // shows nothing for a record without one.
            RiskCategory.SelectedItem = RiskCategory.Items.FirstOrDefault(r => r.Split(' ')[0] == Item.RiskCategory);

            // The location values are shown as text only; nothing in this page writes them back to
            // Item.
            SavedLat.Text = Item.Lat;
            SavedLong.Text = Item.Long;
            SavedAltitude.Text = Item.Alt;
            SavedAccuracy.Text = Item.Accuracy;
            SavedTimeStamp.Text = Item.LocationTimeStamp;

            // The colour follows the record's status as loaded and is not changed again by the
            // methods here.
            controlGrid.BackgroundColor = Item.StatusColor;
        }

        private void SaveData()
        {
            // The other controls are bound two-way to Item, so the form is already in it. The risk
            // category is kept as its number, so an unchanged record compares equal with its stored
            // copy in Next and Prev; every save stamps the inspection date.
            Item.RiskCategory = cemetery.clsHelper.GetDropDownList(RiskCategory).Split(' ')[0];
            Item.InspectionDate = DateTime.Now;
        }

        private void LoadControls()
        {
            // Each root/control element in this file is read for its id, value and ControlId
            // children.
            XDocument xdoc = DependencyService.Get<StorageManager.IStorage>().GetControlsFile((int)StorageManager.Products.Epitaph);

            // btnViewMap_Clicked looks the cemetery's HeritEDGE address up in this copy by XPath.
            if (xdoc.Root != null)
            {
                xmlControls = cemetery.clsHelper.ConvertToXmlDocument(xdoc);
            }

            // Ids "1" to "4" are cemetery, material, inspector and action. Sorting is by id, then
            // value, as strings.
            var controls = from xml in xdoc.Elements("root").Elements("control")
                                          .OrderBy(element => element.Descendants("id").Single().Value)
                                          .ThenBy(element => element.Descendants("value").Single().Value)
                           select new EpitaphControls
                           {
                               Id = cemetery.clsHelper.GetElement(xml, "id"),
                               Value = cemetery.clsHelper.GetElement(xml, "value"),
                               ControlId = cemetery.clsHelper.GetElement(xml, "ControlId")
                           };

            // Enumerating here runs the query. Single() throws when a control has no id or value
            // element, or more than one, so a malformed file fails inside the constructor. Because
            // the sort compares strings, values reach each picker in alphabetical order, and ids
            // other than "1" to "4" are read and ignored.
            foreach (EpitaphControls control in controls)
            {
                switch (control.Id)
                {
                    case "1":
                        Cemetery.Items.Add(control.Value);
                        break;
                    case "2":
                        PrimaryMaterial.Items.Add(control.Value);
                        // SaveAsync maps the picked material to its id through this key.
                        if (!controlItem.ContainsKey(control.Id + "_" + control.Value))
                        {
                            // A material name repeated in the file is added to the picker twice,
                            // but keeps the ControlId of its first entry after sorting.
                            controlItem.Add(control.Id + "_" + control.Value, control.ControlId);
                        }
                        break;
                    case "3":
                        Inspector.Items.Add(control.Value);
                        break;
                    case "4":
                        Action.Items.Add(control.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Captures one photo into a slot and returns true only when a file was stored and shown. A
        /// missing camera, refused permission, cancelled capture or any exception gives false, and
        /// every one of these except cancelling shows an alert.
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

                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

                if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
                {
                    // Both permissions are requested together whenever either is missing, and the
                    // results replace both statuses.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storageStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    // Photos are capped at 400 pixels on their longer side and are also saved to
                    // the device album.
                    var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        SaveToAlbum = true,
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = 400
                    });

                    // A null file means the user left the camera without taking a photo.
                    if (file == null)
                    {
                        return false;
                    }

                    // The file name is appended straight onto the directory string, so that string
                    // has to end in a separator for the photo to land inside the directory.
                    var path = DependencyService.Get<StorageManager.IStorage>().GetExternalPictureDirectory((int)StorageManager.Products.Epitaph) + Path.GetFileName(file.Path);
                    if (file.Path != path)
                    {
                        // File.Move throws when a file of that name already exists at the target;
                        // the catch below then shows the exception's message.
                        File.Move(file.Path, path);
                    }
                    file.Dispose();

                    // The entry is bound to Item, so SetImageButtons sees the new path.
                    txtimage.Text = path;
                    image.Source = path;
                    btnAdd.IsVisible = false;
                    btnDelete.IsVisible = true;
                    // Recomputes all four slots, so the add button moves on to the next empty
                    // slot.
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
                await DisplayAlert("Unable to take photos", ex.Message, "OK");
            }

            return false;
        }

        /// <summary>
        /// Clears slot 1 by emptying its bound entry, which clears Item.Image1. The photo file
        /// stays where TakePhoto put it, and the other slots keep their button state. Example: with
        /// slots 1 and 2 filled, deleting slot 1 shows add 1 while slot 2 keeps its photo.
        /// </summary>
        private void Image1PhotoDelete_Clicked(object sender, EventArgs e)
        {
            Image1.Text = "";
            Image1PhotoAdd.IsVisible = true;
            Image1PhotoDelete.IsVisible = false;
            imgImage1.Source = "";
        }

        /// <summary>
        /// Does for slot 2 what the slot 1 handler does for slot 1.
        /// </summary>
        private void Image2PhotoDelete_Clicked(object sender, EventArgs e)
        {
            Image2.Text = "";
            Image2PhotoAdd.IsVisible = true;
            Image2PhotoDelete.IsVisible = false;
            imgImage2.Source = "";
        }
    }
}
