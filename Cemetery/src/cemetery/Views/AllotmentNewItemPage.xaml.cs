/*
 * Edits one allotment inspection record, moving values between an AllotmentItem and the page's
 * pickers, checkboxes, labels and four photo slots. The constructor takes the item from the view
 * model or builds a new one from saved settings, wires the photo Add buttons and lays out the
 * photo slots. On the first appearance, OnAppearing fills the Condition, Cultivation and Inspector
 * pickers from the allotment controls XML and then calls LoadData to copy the item into the
 * controls. SaveData copies the controls back into the item. The ItemLoading flag, raised only
 * inside LoadData, lets the next-inspection picker's handler keep the stored date. A next
 * inspection date of 1900-01-01 stands for "Not Necessary" in both directions.
 */
using cemetery;
using Cemetery.Models;
using Cemetery.Services;
using Cemetery.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PopupApp;
using StorageManager;

namespace Cemetery.Views
{
    [DesignTimeVisible(false)]
    public partial class AllotmentNewItemPage : ContentPage
    {

        Android.Content.Context mContext = Android.App.Application.Context;
        /// <summary>
        /// Reset to false by LoadData; if it is true when SaveData runs, the inspection date is
        /// stored as new DateTime() instead of the current time.
        /// </summary>
        private bool ItemCleared = false;
        /// <summary>
        /// True only while LoadData runs, so the next-inspection picker handler, fired by
        /// LoadData's own selection, keeps the stored date for "*Specific Date" instead of
        /// replacing it with now.
        /// </summary>
        private bool ItemLoading = false;
        private AllotmentPopupView popupName = new AllotmentPopupView();
        private PopupFF popupFF = new PopupFF();
        private PopupCom popupCom = new PopupCom();
        private Dictionary<string, int> dicItem = new Dictionary<string, int>();
        /// <summary>
        /// Filled in OnAppearing: the key is the control id, an underscore and its description, and
        /// the value is the control value; the first entry for a key wins and later duplicates are
        /// skipped.
        /// </summary>
        private Dictionary<string, string> controlItem = new Dictionary<string, string>();
        private PopupApp.AllotmentPopupNotes popupNotes = new AllotmentPopupNotes();
        string savedLatLong;
        int intEditor;

        /// <summary>
        /// The record the page edits: LoadData reads it into the controls, SaveData writes the
        /// controls back, and the next-inspection handler changes its NextInspectionDate directly.
        /// </summary>
        public AllotmentItem Item { get; set; }

        public AllotmentItem ItemCurrent { get; set; }

        public AllotmentNewItemPage(AllotmentItemDetailViewModel viewModel)
        {
            // Must run first so the named controls exist before handlers are attached and
            // SetImageButtons touches them.
            InitializeComponent();

            // An existing record comes from the view model; with no view model a fresh item is
            // built from saved settings.
            if (viewModel != null)
            {
                Item = viewModel.Item;
            }
            else
            {
                Item = NewItem();
                PrepareNew();
            }

            // Binding to the page itself lets the XAML reach Item and ItemCurrent.
            BindingContext = this;

            // Each Add button hands TakePhoto the four controls of its own slot, in the same order
            // for all four slots.
            Image1PhotoAdd.Clicked += async (sender, args) =>
            {
                await TakePhoto(imgImage1, Image1, Image1PhotoDelete, Image1PhotoAdd);
            };

            Image2PhotoAdd.Clicked += async (sender, args) =>
            {
                await TakePhoto(imgImage2, Image2, Image2PhotoDelete, Image2PhotoAdd);
            };

            Image3PhotoAdd.Clicked += async (sender, args) =>
            {
                await TakePhoto(imgImage3, Image3, Image3PhotoDelete, Image3PhotoAdd);
            };

            Image4PhotoAdd.Clicked += async (sender, args) =>
            {
                await TakePhoto(imgImage4, Image4, Image4PhotoDelete, Image4PhotoAdd);
            };


            // Runs after the handlers are attached and lays out the slots from whatever image
            // paths the item already holds.
            SetImageButtons();
        }

        /// <summary>
        /// Rebuilds the four photo slots from Item: every slot starts empty with Add shown, a slot
        /// with an existing image file shows it with its Delete button, and then at most one Add
        /// button stays visible.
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

            imgImage1.Source = "";
            imgImage2.Source = "";
            imgImage3.Source = "";
            imgImage4.Source = "";


            // A stored path whose file no longer exists counts as no photo, so the slot stays
            // empty and offers Add.
            if (!String.IsNullOrEmpty(Item.Image1) && File.Exists(Item.Image1))
            {
                imgImage1.Source = Item.Image1;
                Image1PhotoAdd.IsVisible = false;
                Image1PhotoDelete.IsVisible = true;
            }

            if (!String.IsNullOrEmpty(Item.Image2) && File.Exists(Item.Image2))
            {
                imgImage2.Source = Item.Image2;
                Image2PhotoAdd.IsVisible = false;
                Image2PhotoDelete.IsVisible = true;

            }
            if (!String.IsNullOrEmpty(Item.Image3) && File.Exists(Item.Image3))
            {
                imgImage3.Source = Item.Image3;
                Image3PhotoAdd.IsVisible = false;
                Image3PhotoDelete.IsVisible = true;

            }
            if (!String.IsNullOrEmpty(Item.Image4) && File.Exists(Item.Image4))
            {
                imgImage4.Source = Item.Image4;
                Image4PhotoAdd.IsVisible = false;
                Image4PhotoDelete.IsVisible = true;
            }

            // Hides every Add button after the first visible one. Example: images 1 and 2 exist, 3
            // and 4 do not; Add 1 and 2 are already hidden, Add 3 is visible, so Add 4 is hidden
            // and only slot 3 offers a photo.
            if (Image1PhotoAdd.IsVisible)
            {
                Image2PhotoAdd.IsVisible = false;
                Image3PhotoAdd.IsVisible = false;
                Image4PhotoAdd.IsVisible = false;

            }
            else { if (Image2PhotoAdd.IsVisible) { Image3PhotoAdd.IsVisible = false; Image4PhotoAdd.IsVisible = false; } else { if (Image3PhotoAdd.IsVisible) { Image4PhotoAdd.IsVisible = false; } } }

        }

        /// <summary>
        /// Turns the chosen interval into Item.NextInspectionDate and shows or hides the date
        /// picker; a null selection or a text matching no case changes nothing.
        /// </summary>
        void pckNextInspectionDate_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (pckNextInspectionDate.SelectedItem != null)
            {
                string strSelected = pckNextInspectionDate.SelectedItem.ToString();

                switch (strSelected)
                {
                    // 1900-01-01 is the marker for no next inspection; LoadData and SaveData both
                    // test for it.
                    case "Not Necessary":
                        dtNextInspectionDate.IsVisible = false;
                        Item.NextInspectionDate = new DateTime(1900, 1, 1);
                        break;
                    case "1 week":
                        dtNextInspectionDate.IsVisible = true;
                        // Intervals count from the moment of selection, time of day included:
                        // picking "1 week" at 14:00 gives 14:00 seven days later.
                        Item.NextInspectionDate = DateTime.Now.AddDays(7);
                        dtNextInspectionDate.Date = Item.NextInspectionDate;
                        break;
                    case "1 month":
                        dtNextInspectionDate.IsVisible = true;
                        Item.NextInspectionDate = DateTime.Now.AddMonths(1);
                        dtNextInspectionDate.Date = Item.NextInspectionDate;
                        break;
                    case "1 year":
                        dtNextInspectionDate.IsVisible = true;
                        Item.NextInspectionDate = DateTime.Now.AddYears(1);
                        dtNextInspectionDate.Date = Item.NextInspectionDate;
                        break;
                    case "*Specific Date":
                        dtNextInspectionDate.IsVisible = true;
                        // During LoadData the stored date is kept; a user picking this entry
                        // starts from the current date.
                        if (!ItemLoading) { Item.NextInspectionDate = DateTime.Now; }
                        dtNextInspectionDate.Date = Item.NextInspectionDate;
                        break;
                };

            }
        }

        /// <summary>
        /// OnAppearing runs each time the page is shown; the empty Condition list marks the first
        /// time, so the pickers are filled and LoadData runs once, and later appearances leave the
        /// controls as they are.
        /// </summary>
        async protected override void OnAppearing()
        {
            await StartListening();

            if (Condition.Items.Count == 0)
            {
                // Index 0 of Condition and Cultivation is a "*Clear" entry; Inspector gets no such
                // entry.
                Condition.Items.Add("*Clear");
                Cultivation.Items.Add("*Clear");

                Condition.SelectedIndexChanged += (sender, e) =>
                {
                    // Choosing "*Clear" resets the selection to -1, so SelectedItem is null and
                    // SaveData stores an empty string.
                    if (Condition.SelectedIndex == 0)
                    {
                        Condition.SelectedIndex = -1;
                    }
                };

                Cultivation.SelectedIndexChanged += (sender, e) =>
                {
                    if (Cultivation.SelectedIndex == 0)
                    {
                        Cultivation.SelectedIndex = -1;
                    }
                };

                // Controls arrive sorted by id and then value; id "1" feeds Condition, "2"
                // Cultivation, "3" Inspector, and any other id is ignored.
                foreach (AllotmentControls control in GetPageControl())
                {
                    switch (control.Id)
                    {
                        case "1":
                            Condition.Items.Add(control.Value);
                            // Every control is added to its picker, but only the first one for a
                            // given id and description is recorded in controlItem.
                            if (!controlItem.ContainsKey((control.Id + "_" + control.Description)))
                            {
                                controlItem.Add(control.Id + "_" + control.Description, control.Value);
                            }
                            
                            break;
                        case "2":
                            Cultivation.Items.Add(control.Value);
                            if (!controlItem.ContainsKey((control.Id + "_" + control.Description)))
                            {
                                controlItem.Add(control.Id + "_" + control.Description, control.Value);
                            }
                            break;
                        case "3":
                            Inspector.Items.Add(control.Value);
                            if (!controlItem.ContainsKey((control.Id + "_" + control.Description)))
                            {
                                controlItem.Add(control.Id + "_" + control.Description, control.Value);
                            }
                            break;
                    }
                }

                // Runs after the pickers are filled so that the item's values can be selected
                // among their entries.
                LoadData();
            }       
        }

        private void LoadData()
        {
            // Raised first so the handler fired by setting pckNextInspectionDate below treats it
            // as a load, not a user change.
            ItemLoading = true;
            Condition.SelectedItem = Item.Condition;
            Cultivation.SelectedItem = Item.Cultivation;

            // A record with no inspector falls back to the last inspector saved for allotments,
            // keyed by "LastInspector" plus the allotment product id, as NewMenuPage stores it.
            if (String.IsNullOrEmpty(Item.Inspector))
            {
                AppPreferences appPreferences = new AppPreferences(Android.App.Application.Context);
                Inspector.SelectedItem = appPreferences.getKey(("LastInspector" + ((int)StorageManager.Products.Allotments).ToString()));
            }
            else
            {
                Inspector.SelectedItem = Item.Inspector;
            }

            chkPlant.IsChecked = Item.Plant;
            chkAsbestos.IsChecked = Item.Asbestos;
            chkBonfires.IsChecked = Item.Bonfires;
            chkBoundary.IsChecked = Item.Boundary;
            chkCarpets.IsChecked = Item.Carpets;
            chkCompostBins.IsChecked = Item.CompostBins;
            chkFencing.IsChecked = Item.Fencing;
            chkFertiliser.IsChecked = Item.Fertiliser;
            chkFirePrevention.IsChecked = Item.FirePrevention;
            chkFixtures.IsChecked = Item.Fixtures;
            chkFuel.IsChecked = Item.Fuel;
            chkGates.IsChecked = Item.Gates;
            chkGlass.IsChecked = Item.Glass;
            chkHedging.IsChecked = Item.Hedging;
            chkPaths.IsChecked = Item.Paths;
            chkPonds.IsChecked = Item.Ponds;
            chkRefuse.IsChecked = Item.Refuse;
            chkSigns.IsChecked = Item.Signs;
            chkStructures.IsChecked = Item.Structures;
            chkTrees.IsChecked = Item.Trees;
            chkTripHazards.IsChecked = Item.TripHazards;
            chkVermin.IsChecked = Item.Vermin;
            chkWaterSupply.IsChecked = Item.WaterSupply;
            chkWaterStorage.IsChecked = Item.WaterStorage;
            chkOther.IsChecked = Item.Other;

            // The date picker is set before the interval picker, so the "*Specific Date" handler
            // reads the stored date back and leaves it in place.
            dtNextInspectionDate.Date = Item.NextInspectionDate;

            // Only the 1900-01-01 marker maps to "Not Necessary"; every other stored date,
            // including one first chosen as "1 week", shows as "*Specific Date".
            if (Item.NextInspectionDate.Date == new DateTime(1900, 01, 01))
            {
                pckNextInspectionDate.SelectedItem = "Not Necessary";
            }
            else { pckNextInspectionDate.SelectedItem = "*Specific Date"; }
            
            lblInspectionNotes.Text = Item.Notes;
            lblActionTaken.Text = Item.ActionTaken;
            lblActionRequired.Text = Item.ActionRequired;
            // Empty Lat shows no position; otherwise the two texts are joined, so Lat "51.5" and
            // Long "-0.12" give "51.5, -0.12".
            if (String.IsNullOrEmpty(Item.Lat))
            {
                SavedLatLong2.Text = "";    
            }
            else
            {
                SavedLatLong2.Text = Item.Lat + ", " + Item.Long;
            }
            // SavedLat and SavedLong keep the raw values separately from the joined display text.
            SavedLat.Text = Item.Lat;
            SavedLong.Text = Item.Long;
            
            lblHazards.Text = GetHazards();
            
            controlGrid.BackgroundColor = Item.StatusColor;

            // The cleared flag resets on each load, and ItemLoading drops last so later picker
            // changes count as user changes.
            ItemCleared = false;
            ItemLoading = false;

        }

        /// <summary>
        /// Copies the controls back into Item; the method only assigns properties and writes
        /// nothing to storage.
        /// </summary>
        private void SaveData()
        {
            // A picker with nothing selected stores an empty string rather than null.
            Item.Condition = Condition.SelectedItem != null ? Condition.SelectedItem.ToString() : "";
            Item.Cultivation = Cultivation.SelectedItem != null ? Cultivation.SelectedItem.ToString(): "";
            Item.Inspector = Inspector.SelectedItem != null ? Inspector.SelectedItem.ToString() : "";
            Item.Plant = chkPlant.IsChecked;
            Item.Asbestos = chkAsbestos.IsChecked;
            Item.Bonfires = chkBonfires.IsChecked;
            Item.Boundary = chkBoundary.IsChecked;
            Item.Carpets = chkCarpets.IsChecked;
            Item.CompostBins = chkCompostBins.IsChecked;
            Item.Fencing = chkFencing.IsChecked;
            Item.Fertiliser = chkFertiliser.IsChecked;
            Item.FirePrevention = chkFirePrevention.IsChecked;
            Item.Fixtures = chkFixtures.IsChecked;
            Item.Fuel = chkFuel.IsChecked;
            Item.Gates = chkGates.IsChecked;
            Item.Glass = chkGlass.IsChecked;
            Item.Hedging = chkHedging.IsChecked;
            Item.Paths = chkPaths.IsChecked;
            Item.Ponds = chkPonds.IsChecked;
            Item.Refuse = chkRefuse.IsChecked;
            Item.Signs = chkSigns.IsChecked;
            Item.Structures = chkStructures.IsChecked;
            Item.Trees = chkTrees.IsChecked;
            Item.TripHazards = chkTripHazards.IsChecked;
            Item.Vermin = chkVermin.IsChecked;
            Item.WaterSupply = chkWaterSupply.IsChecked;
            Item.WaterStorage= chkWaterStorage.IsChecked;
            Item.Other = chkOther.IsChecked;

            // Index 0 stores the 1900-01-01 marker; any other index, including -1 when nothing is
            // chosen, takes the date picker's value, whether it is shown or not.
            if (pckNextInspectionDate.SelectedIndex == 0)
            {
                Item.NextInspectionDate = new DateTime(1900, 01, 01);
            }
            else { Item.NextInspectionDate = dtNextInspectionDate.Date; }
            Item.Notes = lblInspectionNotes.Text;
            Item.ActionTaken = lblActionTaken.Text;
            Item.ActionRequired = lblActionRequired.Text;
            // When ItemCleared is set the inspection date becomes new DateTime(), year 1;
            // otherwise it is the moment of saving.
            if (ItemCleared)
            {
                Item.InspectionDate = new DateTime();
            }
            else
            {
                Item.InspectionDate = DateTime.Now;
            }
        }

        // Get control for page
        private List<AllotmentControls> GetPageControl()
        {
            // The page's lists come from the allotment controls file, read through the platform storage
            // service.
            XDocument xdoc = DependencyService.Get<IStorage>().GetControlsFile((int)StorageManager.Products.Allotments);
            // Only control elements directly under a top-level root element are read.
            IEnumerable<XElement> docRoot = xdoc.Elements("root");

            // Sorting compares text, so id "10" comes before "2"; Single throws when a control has
            // no id or value descendant, or more than one.
            IEnumerable<AllotmentControls> lst = from xml in docRoot.Elements("control").OrderBy(element => element.Descendants("id").Single().Value)
                .ThenBy(element => element.Descendants("value").Single().Value)
                                                 select new AllotmentControls()
                                                 {
                                                     Id = clsHelper.GetElement(xml, "id"),
                                                     Value = clsHelper.GetElement(xml, "value"),
                                                     Description = clsHelper.GetElement(xml, "description")
                                                 };

            // ToList runs the query once, so the caller gets a fixed list.
            return lst.ToList<AllotmentControls>();
        }

        /// <summary>
        /// Builds a blank record: an empty Id, ALOTID, Name, Site, Cultivation and Condition taken
        /// from clsHelper.GetSetting under keys of the same names, and the current time as
        /// inspection date.
        /// </summary>
        AllotmentItem NewItem()
        {
            return new AllotmentItem
            {
                Id = "",
                ALOTID = clsHelper.GetSetting("ALOTID"),
                Name = clsHelper.GetSetting("Name"),
                Site = clsHelper.GetSetting("Site"),
                InspectionDate = DateTime.Now,
                Cultivation = clsHelper.GetSetting("Cultivation"),
                Condition = clsHelper.GetSetting("Condition")
            };
        }
    }
}
