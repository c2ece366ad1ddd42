/*
 * A Xamarin.Forms page for creating or editing one playground inspection item, with photos, risk
 * pickers, assessor, next inspection date, notes and GPS text. The constructor picks the item and
 * sets up the photo buttons. On the first appearance, OnAppearing fills the pickers from the
 * stored playground controls and builds the controlItem lookup, then LoadData copies Item into the
 * controls. UpdateRiskScore and SaveData use that lookup to turn picker text back into control
 * values. The ItemLoading flag stops the next-inspection picker handler from replacing a stored
 * date while LoadData runs.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Cemetery.Models;
using System.Xml.Linq;
using Cemetery.Views;
using Cemetery.ViewModels;
using System.Collections.Generic;
using Plugin.Geolocator.Abstractions;
using Android.Content;
using PopupApp;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Cemetery.Views
{
    [DesignTimeVisible(false)]
    public partial class PlaygroundNewItemPage : ContentPage
    {
        /// <summary>
        /// The inspection record being edited; LoadData copies it into the controls and SaveData
        /// writes the controls back into it.
        /// </summary>
        public PlaygroundItem Item { get; set; }

        public PlaygroundItem ItemCurrent { get; set; }
        private Context mContext = global::Android.App.Application.Context;
        PlaygroundPopupView popupName = new PlaygroundPopupView();

        PopupFF popupFF = new PopupFF();
        PopupCom popupCom = new PopupCom();
        Dictionary<string, int> dicItem = new Dictionary<string, int>();
        /// <summary>
        /// Maps "controlId_pickerText" to the control's value, e.g. control id "1", value "3",
        /// description "Likely" gives key "1_3 Likely" mapped to "3"; UpdateRiskScore and SaveData
        /// look up the selected picker text here.
        /// </summary>
        Dictionary<string, string> controlItem = new Dictionary<string, string>();
        PlaygroundPopupNotes popupNotes = new PlaygroundPopupNotes();

        /// <summary>
        /// The parameterless constructor runs first, before any named control is touched below.
        /// </summary>
        public PlaygroundNewItemPage(PlaygroundItemDetailViewModel viewModel) : this()

        {
            // With no view model, a fresh item is seeded from stored settings and PrepareNew is
            // called; otherwise the view model's item is edited directly.
            if (viewModel!=null)
                Item = viewModel.Item;
            else
            {
                Item = NewItem();
                PrepareNew();
            }

            // BindingContext is this page, so the layout's bindings resolve against Item and ItemCurrent.
            BindingContext = this;

            // Each add button passes its own image view and buttons, so one TakePhoto method
            // serves all four photo slots.
            Image1PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage1, Image1, Image1PhotoDelete, Image1PhotoAdd);
            Image2PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage2, Image2, Image2PhotoDelete, Image2PhotoAdd);
            Image3PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage3, Image3, Image3PhotoDelete, Image3PhotoAdd);
            Image4PhotoAdd.Clicked += async (sender, args) => await TakePhoto(imgImage4, Image4, Image4PhotoDelete, Image4PhotoAdd);

            // This must follow the assignment of Item, because SetImageButtons reads Item.Image1
            // to Image4 and a null Item would throw.
            SetImageButtons();
        }

        /// <summary>
        /// A new item has an empty Id, takes PEID, Name and Site from stored settings, and is
        /// stamped with the current time.
        /// </summary>
        private PlaygroundItem NewItem()
        {
            return new PlaygroundItem
            {
                Id = "",
                PEID = cemetery.clsHelper.GetSetting("PEID"),
                Name = cemetery.clsHelper.GetSetting("Name"),
                Site = cemetery.clsHelper.GetSetting("Site"),
                InspectionDate = DateTime.Now
            };
        }

        /// <summary>
        /// Recomputes the photo slots from Item: each slot shows its photo and delete button when
        /// its file exists, and only the first empty slot keeps its add button.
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

            // The sources are cleared first, so a slot whose path is now empty or missing does not
            // keep showing an earlier image.
            imgImage1.Source = "";
            imgImage2.Source = "";
            imgImage3.Source = "";
            imgImage4.Source = "";

            // A stored path whose file no longer exists on disk is treated the same as an empty
            // slot.
            if (!string.IsNullOrEmpty(Item.Image1) && System.IO.File.Exists(Item.Image1))
            {
                imgImage1.Source = Item.Image1;
                Image1PhotoAdd.IsVisible = false;
                Image1PhotoDelete.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(Item.Image2) && System.IO.File.Exists(Item.Image2))
            {
                imgImage2.Source = Item.Image2;
                Image2PhotoAdd.IsVisible = false;
                Image2PhotoDelete.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(Item.Image3) && System.IO.File.Exists(Item.Image3))
            {
                imgImage3.Source = Item.Image3;
                Image3PhotoAdd.IsVisible = false;
                Image3PhotoDelete.IsVisible = true;
            }
            if (!string.IsNullOrEmpty(Item.Image4) && System.IO.File.Exists(Item.Image4))
            {
                imgImage4.Source = Item.Image4;
                Image4PhotoAdd.IsVisible = false;
                Image4PhotoDelete.IsVisible = true;
            }


            // Photos are added in order: with images 1 and 2 present, add buttons 1 and 2 are
            // already hidden, add 3 stays visible and the last branch hides add 4.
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

        /// <summary>
        /// Turns the chosen interval into Item.NextInspectionDate, counted from now, and shows the
        /// date picker for every choice except "Not Necessary".
        /// </summary>
        private void pckNextInspectionDate_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (pckNextInspectionDate.SelectedItem != null)
            {
                switch (pckNextInspectionDate.SelectedItem.ToString())
                {
                    case "Not Necessary":
                        dtNextInspectionDate.IsVisible = false;
                        // 1900-01-01 stands for "no next inspection"; LoadData and SaveData use
                        // the same date.
                        Item.NextInspectionDate = new DateTime(1900, 1, 1);
                        break;
                    case "1 week":
                        dtNextInspectionDate.IsVisible = true;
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
                        // While LoadData is running, the stored date is kept so that loading an
                        // item does not reset it to today.
                        if (!ItemLoading)
                            Item.NextInspectionDate = DateTime.Now;
                        dtNextInspectionDate.Date = Item.NextInspectionDate;
                        break;
                }
            }
        }

        protected override async void OnAppearing()
        {
            // StartListening is awaited before the pickers are filled.
            await StartListening();

            // The empty-picker check makes the setup below run only on the first appearance, so
            // later appearances neither add entries twice nor reload Item over the user's edits.
            if (Likelihood.Items.Count == 0)
            {
                // "*Clear" sits at index 0, and the handlers below reset the selection to -1 when
                // it is chosen, so picking it empties the picker.
                Likelihood.Items.Add("*Clear");
                Severity.Items.Add("*Clear");

                Likelihood.SelectedIndexChanged += new EventHandler((object sender, EventArgs e) =>
                {
                    if (Likelihood.SelectedIndex == 0)
                        Likelihood.SelectedIndex = -1;
                });
                Severity.SelectedIndexChanged += new EventHandler((object sender, EventArgs e) =>
                {
                    if (Severity.SelectedIndex == 0)
                        Severity.SelectedIndex = -1;
                });

                OverallCondition.Items.Add("*None");
                // "*None" in the overall condition picker maps to value "0" under the key
                // "8_*None".
                controlItem.Add("8_" + "*None", "0");

                GetPageControl();
                foreach (var item in GetPageControl())
                {
                    // Control id 1 fills Likelihood and id 2 fills Severity, both as "value
                    // description". Id 3 fills Assessor and id 8 fills OverallCondition. Other ids
                    // are ignored, and duplicate keys are skipped, because Dictionary.Add would
                    // throw on them.
                    switch (item.Id)
                    {
                        case "1":
                            Likelihood.Items.Add(item.Value + " " + item.Description);
                            if (!controlItem.ContainsKey(item.Id + "_" + item.Value + " " + item.Description))
                                controlItem.Add(item.Id + "_" + item.Value + " " + item.Description, item.Value);
                            break;
                        case "2":
                            Severity.Items.Add(item.Value + " " + item.Description);
                            if (!controlItem.ContainsKey(item.Id + "_" + item.Value + " " + item.Description))
                                controlItem.Add(item.Id + "_" + item.Value + " " + item.Description, item.Value);
                            break;
                        case "3":
                            Assessor.Items.Add(item.Value);
                            if (!controlItem.ContainsKey(item.Id + "_" + item.Description))
                                controlItem.Add(item.Id + "_" + item.Description, item.Value);
                            break;
                        case "8":
                            OverallCondition.Items.Add(item.Description);
                            if (!controlItem.ContainsKey(item.Id + "_" + item.Description))
                                controlItem.Add(item.Id + "_" + item.Description, item.Value);
                            break;
                    }
                }


                // LoadData runs only after the pickers are filled, so that SetDropDownList can
                // find the stored entries among them.
                LoadData();
            }
        }

        /// <summary>
        /// When true, SaveData clears InspectionDate to the default DateTime; LoadData resets it to
        /// false.
        /// </summary>
        bool ItemCleared = false;
        /// <summary>
        /// True only while LoadData runs, for the pckNextInspectionDate handler.
        /// </summary>
        bool ItemLoading = false;
        string savedLatLong = "";

        int intEditor = 0;

        private void LoadData()
        {
            // The flag is raised before pckNextInspectionDate is set below, because that
            // assignment fires the selection handler.
            ItemLoading = true;

            Site.Text = Item.Site;

            // The text is rebuilt as "id name" to match the picker entries, e.g. LikelihoodId "3"
            // and Likelihood "Likely" give "3 Likely".
            cemetery.clsHelper.SetDropDownList(Likelihood, Item.LikelihoodId + " " + Item.Likelihood);
            cemetery.clsHelper.SetDropDownList(Severity, Item.SeverityId + " " + Item.Severity);
            cemetery.clsHelper.SetDropDownList(OverallCondition, Item.OverallCondition);

            Cemetery.Services.AppPreferences appPreferences = new Cemetery.Services.AppPreferences(global::Android.App.Application.Context);

            // The assessor picker is shown only when no last inspector is saved for the playground
            // product; otherwise the label shows the saved name.
            Assessor.IsVisible = appPreferences.getKey("LastInspector" + ((int)StorageManager.Products.Playgrounds).ToString()) == "";
            lblAssessor.IsVisible = !Assessor.IsVisible;

            Assessor.SelectedItem = appPreferences.getKey("LastInspector" + ((int)StorageManager.Products.Playgrounds).ToString());
            // Runs after Likelihood and Severity are set, so the loaded item's risk score is shown
            // at once.
            UpdateRiskScore();

            // An assessor already stored on the item overrides the last-inspector selection made
            // above.
            if (string.IsNullOrEmpty(Item.Assessor))
            { Assessor.SelectedItem = appPreferences.getKey("LastInspector" + ((int)StorageManager.Products.Playgrounds).ToString()); }
            else { Assessor.SelectedItem = Item.Assessor; }
            if (lblAssessor.IsVisible) { lblAssessor.Text = appPreferences.getKey("LastInspector" + ((int)StorageManager.Products.Playgrounds).ToString()); }


            dtNextInspectionDate.Date = Item.NextInspectionDate;

            // The 1900-01-01 date selects "Not Necessary", and any other date selects "*Specific
            // Date", whose handler keeps this date because ItemLoading is set.
            if (Item.NextInspectionDate.Date == new DateTime(1900, 1, 1))
            {
                pckNextInspectionDate.SelectedItem = "Not Necessary";
            }
            else
            {
                pckNextInspectionDate.SelectedItem = "*Specific Date";
            }

            //@NOTES

            lblInspectionNotes.Text = Item.Notes;
            lblActionTaken.Text = Item.ActionTaken;
            lblActionRequired.Text = Item.ActionRequired;

            //@CHEC

            chkNoChange.IsChecked = (Item.NoChange == "True");

            //@GPSL

            if (string.IsNullOrEmpty(Item.Lat))
            {
                // With no latitude stored, the combined text is blank rather than showing a lone
                // ", ".
                SavedLatLong2.Text = "";
            }
            else
            {
                SavedLatLong2.Text = Item.Lat + ", " + Item.Long;
            }

            SavedLat.Text = Item.Lat;
            SavedLong.Text = Item.Long;

            // The grid background follows the item's status colour.
            controlGrid.BackgroundColor = Item.StatusColor;

            ItemCleared = false;

            ItemLoading = false;
        }

        /// <summary>
        /// Risk is likelihood value times severity value, e.g. "3 Likely" maps to 3 and "4 Major"
        /// maps to 4, giving 12. A missing key passes an empty string to ToInteger, with 0 as the
        /// other argument, and any product of 0 or less leaves the label blank.
        /// </summary>
        private void UpdateRiskScore()
        {
            var riskScore = "";
            if (cemetery.clsHelper.GetDropDownList(Likelihood) != "" && cemetery.clsHelper.GetDropDownList(Severity) != "")
            {
                var intR = 0;
                string ltag = "1_" + cemetery.clsHelper.GetDropDownList(Likelihood);
                int L = cemetery.clsHelper.ToInteger(controlItem.ContainsKey(ltag) ? controlItem[ltag] : "", 0);
                string stag = "2_" + cemetery.clsHelper.GetDropDownList(Severity);
                int S = cemetery.clsHelper.ToInteger(controlItem.ContainsKey(stag) ? controlItem[stag] : "", 0);
                if (L > 0 && S > 0)
                {
                    intR = L * S;
                }


                if (intR > 0)
                {
                    riskScore = intR.ToString();
                }
            }
            lblRisk.Text = riskScore;
        }

        protected void Likelihood_Unfocused(Object sender, FocusEventArgs e)
        {
            // The score is recomputed here only when the Likelihood picker loses focus.
            UpdateRiskScore();
        }


        private void SaveData()
        {
            //LIKEG

            string tag = "1_" + cemetery.clsHelper.GetDropDownList(Likelihood);
            // The id is the control value found through the picker text, or empty when nothing
            // matches.
            Item.LikelihoodId = controlItem.ContainsKey(tag) ? controlItem[tag] : "";
            Item.Likelihood = cemetery.clsHelper.GetDropDownList(Likelihood);

            // The leading value is removed from the text: for "3 Likely", words[0] is "3", and
            // Substring(1).Trim() leaves "Likely". Text without a space is stored unchanged.
            if (Item.Likelihood.Contains(" "))
            {
                var words = Item.Likelihood.Split(' ');
                Item.Likelihood = Item.Likelihood.Substring(words[0].Length).Trim();
            }

            //SEVDY

            tag = "2_" + cemetery.clsHelper.GetDropDownList(Severity);
            Item.SeverityId = controlItem.ContainsKey(tag) ? controlItem[tag] : "";
            Item.Severity = cemetery.clsHelper.GetDropDownList(Severity);

            if (Item.Severity.Contains(" "))
            {
                var words = Item.Severity.Split(' ');
                Item.Severity = Item.Severity.Substring(words[0].Length).Trim();
            }

            //OVERK

            tag = "8_" + cemetery.clsHelper.GetDropDownList(OverallCondition);
            // The overall condition picker shows descriptions only, so the description is stored
            // as the name; "*None" gives id "0".
            Item.OverallConditionId = controlItem.ContainsKey(tag) ? controlItem[tag] : "";
            Item.OverallCondition = cemetery.clsHelper.GetDropDownList(OverallCondition);

            //CHECK

            Item.NoChange = chkNoChange.IsChecked == true ? "True" : "False";


            //INSPE

            Item.Assessor = cemetery.clsHelper.GetDropDownList(Assessor);

            //NEXTI

            if (pckNextInspectionDate.SelectedIndex == 0)
            {
                // Index 0 is treated as no next inspection and stored as the 1900-01-01 date, so
                // this index check and the handler's "Not Necessary" text match have to agree with
                // the picker's item order.
                Item.NextInspectionDate = new DateTime(1900, 1, 1);
            }
            else
            {
                Item.NextInspectionDate = dtNextInspectionDate.Date;
            }

            //NOTES

            Item.Notes = lblInspectionNotes.Text;
            // Notes, action taken and action required are read from their labels, the same ones
            // LoadData fills.
            Item.ActionTaken = lblActionTaken.Text;
            Item.ActionRequired = lblActionRequired.Text;

            //INSPD

            if (ItemCleared)
            {
                // A cleared item gets the default DateTime (0001-01-01); otherwise the inspection
                // is stamped with the current time.
                Item.InspectionDate = new DateTime();
            }
            else
            {
                Item.InspectionDate = DateTime.Now;
            }
        }


        /// <summary>
        /// Reads the playground product's controls file through the storage dependency service and
        /// turns each control element into an id, value and description triple for OnAppearing.
        /// </summary>
        private List<PlaygroundControls> GetPageControl()
        {
            // Controls come from the stored playground controls file and are sorted by id and then value, both
            // compared as strings, so value "10" sorts before "2". Single() throws if a control
            // lacks an id or value element, or has more than one.
            return Xamarin.Forms.DependencyService.Get<StorageManager.IStorage>().GetControlsFile((int)StorageManager.Products.Playgrounds)
                            .Elements("root")
                            .Elements("control")
                            .OrderBy(element => element.Descendants("id").Single().Value)
                            .ThenBy(element => element.Descendants("value").Single().Value)
                            .Select(xml => new PlaygroundControls
                            {
                                Id = cemetery.clsHelper.GetElement(xml, "id"),
                                Value = cemetery.clsHelper.GetElement(xml, "value"),
                                Description = cemetery.clsHelper.GetElement(xml, "description"),
                            })
                .ToList();
        }
    }
}
