/*
 * Lays out the playground inspection form in code as a 17-row, 4-column grid inside a scroll view,
 * with the grid's background following the binding context's StatusColor. It also wires the
 * toolbar items and buttons to the page's click handlers. Local helpers create each kind of view
 * with shared options, and Place sets row, column and span before adding the view to the grid.
 * Several views share a cell: each photo column in row 12 stacks an image, two hidden buttons and
 * a hidden bound entry.
 */
using Cemetery.ViewModels;
using Cemetery.Models;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Media;


using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;

namespace Cemetery.Views
{
    public partial class PlaygroundNewItemPage : ContentPage
    {
        /// <summary>
        /// Row heights are fixed per index: row 12 is 200 high because it holds the four photo
        /// columns.
        /// </summary>
        private Grid controlGrid;
        private Label Site;
        private Label Name;
        private Label Description;
        /// <summary>
        /// Unlike the hazard check boxes, this one is visible and placed in a grid cell, bound to
        /// Item.NoChange.
        /// </summary>
        private CheckBox chkNoChange;
        /// <summary>
        /// The pickers bind their SelectedItem to OverallCondition, Likelihood, Severity and
        /// Assessor on the context itself, not on Item, and no item lists are filled for them here.
        /// </summary>
        private Picker OverallCondition;
        /// <summary>
        /// Likelihood and Severity share the Likelihood_Unfocused handler, so leaving either picker
        /// runs the same code.
        /// </summary>
        private Picker Likelihood;
        private Picker Severity;
        private Label lblRisk;
        private Picker Assessor;
        /// <summary>
        /// Starts empty with no binding and shares row 8, column 1 with the Assessor picker.
        /// </summary>
        private Label lblAssessor;
        /// <summary>
        /// Unbound: its five fixed choices reach the model only through its SelectedIndexChanged
        /// handler, while dtNextInspectionDate binds Item.NextInspectionDate directly.
        /// </summary>
        private Picker pckNextInspectionDate;
        private DatePicker dtNextInspectionDate;
        private Label CurrentLat2;
        private Button CopyGPS;
        private Label SavedLatLong2;
        private Image imgImage1;
        private Button Image1PhotoAdd;
        private Button Image1PhotoDelete;
        /// <summary>
        /// A hidden entry whose text binds Item.Image1, so the photo value moves through the
        /// binding without being shown.
        /// </summary>
        private Entry Image1;
        private Image imgImage2;
        private Button Image2PhotoAdd;
        private Button Image2PhotoDelete;
        private Entry Image2;
        private Image imgImage3;
        private Button Image3PhotoAdd;
        private Button Image3PhotoDelete;
        private Entry Image3;
        private Image imgImage4;
        private Button Image4PhotoAdd;
        private Button Image4PhotoDelete;
        private Entry Image4;
        private Label lblActionTaken;
        private Label lblActionRequired;
        private Label lblInspectionNotes;
        /// <summary>
        /// These GPS labels are hidden and placed in row 6, under the Severity cells; of them, only
        /// SavedLat and SavedLong are bound, to Item.Lat and Item.Long.
        /// </summary>
        private Label CurrentLat;
        private Label CurrentLong;
        private Label SavedLat;
        private Label SavedLong;
        private Label CurrentAltitude;
        private Label CurrentAccuracy;
        private Label CurrentTimeStamp;
        private Label SavedAltitude;
        private Label SavedAccuracy;
        private Label SavedTimeStamp;
        private CheckBox chkAsbestos;
        private CheckBox chkBonfires;
        private CheckBox chkBoundary;
        private CheckBox chkCarpets;
        private CheckBox chkCompostBins;
        private CheckBox chkFencing;
        private CheckBox chkFertiliser;
        private CheckBox chkFirePrevention;
        private CheckBox chkFixtures;
        private CheckBox chkFuel;
        private CheckBox chkGates;
        private CheckBox chkGlass;
        private CheckBox chkHedging;
        private CheckBox chkPaths;
        private CheckBox chkPonds;
        private CheckBox chkRefuse;
        private CheckBox chkSigns;
        private CheckBox chkStructures;
        private CheckBox chkTrees;
        private CheckBox chkTripHazards;
        private CheckBox chkVermin;
        private CheckBox chkWaterSupply;
        private CheckBox chkWaterStorage;
        /// <summary>
        /// These check boxes are added to the grid hidden and never placed, so they sit at row 0,
        /// column 0; they only carry the bound values.
        /// </summary>
        private CheckBox chkOther;

        /// <summary>
        /// Builds the whole layout in code, as the page has no XAML; InitializeComponent is
        /// defined here.
        /// </summary>
        public PlaygroundNewItemPage()
        {
            // Must run before any control field is read, because those fields are assigned only
            // there.
            InitializeComponent();
            // The media plugin must be initialised before any photo can be taken.
            CrossMedia.Current.Initialize();
        }

        /// <summary>
        /// Every view binds to paths on the page's binding context ("Item.*", "OverallCondition",
        /// "Likelihood", "Severity", "Assessor", "StatusColor"), so that context must expose them.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Playgrounds";

            var cancelItem = new ToolbarItem { Text = "CANCEL   " };
            cancelItem.Clicked += Cancel_Clicked;
            ToolbarItems.Add(cancelItem);

            var saveItem = new ToolbarItem { Text = "   SAVE   " };
            saveItem.Clicked += Save_Clicked;
            ToolbarItems.Add(saveItem);

            var newItem = new ToolbarItem { Text = "   NEW   " };
            newItem.Clicked += New_Clicked;
            ToolbarItems.Add(newItem);

            var prevItem = new ToolbarItem { Text = "   PREV   " };
            prevItem.Clicked += Prev_Clicked;
            ToolbarItems.Add(prevItem);

            var nextItem = new ToolbarItem { Text = "   NEXT   " };
            nextItem.Clicked += Next_Clicked;
            ToolbarItems.Add(nextItem);

            var clearItem = new ToolbarItem { Text = "   CLEAR" };
            clearItem.Clicked += Clear_Clicked;
            ToolbarItems.Add(clearItem);

            controlGrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 100),
                RowSpacing = 1,
                ColumnSpacing = 10
            };
            controlGrid.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");

            foreach (var height in new double[] { 40, 45, 45, 45, 45, 45, 45, 45, 45, 45, 45, 40, 200, 50, 50, 50, 50 })
                controlGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
            foreach (var width in new double[] { 140, 130, 130, 120 })
                controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });

            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

            void Place(View view, int row, int column, int columnSpan = 1)
            {
                Grid.SetRow(view, row);
                Grid.SetColumn(view, column);
                if (columnSpan > 1)
                    Grid.SetColumnSpan(view, columnSpan);
                controlGrid.Children.Add(view);
            }

            Label Caption(string text)
            {
                return new Label { Text = text, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            }

            Label BoundLabel(string path)
            {
                var label = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
                label.SetBinding(Label.TextProperty, path);
                return label;
            }

            Image PhotoImage()
            {
                return new Image
                {
                    WidthRequest = 200,
                    HeightRequest = 200,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 75, 0, 0)
                };
            }

            Button PhotoButton(string text)
            {
                return new Button
                {
                    Text = text,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Start,
                    IsVisible = false
                };
            }

            Entry PhotoEntry(string path)
            {
                var entry = new Entry { IsVisible = false };
                entry.SetBinding(Entry.TextProperty, path);
                return entry;
            }

            Button ActionButton(string text)
            {
                return new Button
                {
                    Text = text,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 140
                };
            }

            Label ActionLabel(string path)
            {
                var label = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
                label.SetBinding(Label.TextProperty, path);
                return label;
            }

            Label HiddenDetailLabel()
            {
                return new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 20),
                    IsVisible = false
                };
            }

            CheckBox HiddenCheckBox(string path)
            {
                var checkBox = new CheckBox { IsVisible = false };
                checkBox.SetBinding(CheckBox.IsCheckedProperty, path);
                controlGrid.Children.Add(checkBox);
                return checkBox;
            }

            Place(Caption("Site"), 0, 0);
            Site = BoundLabel("Item.Site");
            Site.FontSize = mediumSize;
            Place(Site, 0, 1, 3);

            Place(Caption("Name"), 1, 0);
            Name = BoundLabel("Item.Name");
            Place(Name, 1, 1, 3);

            Place(Caption("Equipment type"), 2, 0);
            Description = BoundLabel("Item.Description");
            Place(Description, 2, 1, 3);

            Place(Caption("No Change"), 3, 0);
            chkNoChange = new CheckBox { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            chkNoChange.SetBinding(CheckBox.IsCheckedProperty, "Item.NoChange");
            Place(chkNoChange, 3, 1, 3);

            Place(Caption("Overall Condition"), 4, 0);
            OverallCondition = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            OverallCondition.SetBinding(Picker.SelectedItemProperty, "OverallCondition");
            Place(OverallCondition, 4, 1, 3);

            Place(Caption("Problem Likelihood"), 5, 0);
            Likelihood = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            Likelihood.SetBinding(Picker.SelectedItemProperty, "Likelihood");
            Likelihood.Unfocused += Likelihood_Unfocused;
            Place(Likelihood, 5, 1, 3);

            Place(Caption("Severity"), 6, 0);
            Severity = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            Severity.SetBinding(Picker.SelectedItemProperty, "Severity");
            Severity.Unfocused += Likelihood_Unfocused;
            Place(Severity, 6, 1, 3);

            Place(Caption("Risk"), 7, 0);
            lblRisk = new Label { Text = "", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Place(lblRisk, 7, 1);

            Place(Caption("Inspected By"), 8, 0);
            Assessor = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            Assessor.SetBinding(Picker.SelectedItemProperty, "Assessor");
            Place(Assessor, 8, 1, 3);

            lblAssessor = new Label { Text = "", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Place(lblAssessor, 8, 1);

            Place(new Label { Text = "Next Inspection Date", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center }, 9, 0);
            pckNextInspectionDate = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            pckNextInspectionDate.SelectedIndexChanged += pckNextInspectionDate_OnSelectedIndexChanged;
            pckNextInspectionDate.Items.Add("Not Necessary");
            pckNextInspectionDate.Items.Add("1 week");
            pckNextInspectionDate.Items.Add("1 month");
            pckNextInspectionDate.Items.Add("1 year");
            pckNextInspectionDate.Items.Add("*Specific Date");
            Place(pckNextInspectionDate, 9, 1);

            dtNextInspectionDate = new DatePicker { Format = "dd MMM yyyy", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            dtNextInspectionDate.SetBinding(DatePicker.DateProperty, "Item.NextInspectionDate");
            Place(dtNextInspectionDate, 9, 2, 2);

            Place(Caption("Current GPS Position"), 10, 0);
            CurrentLat2 = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = mediumSize };
            Place(CurrentLat2, 10, 1, 2);

            CopyGPS = new Button
            {
                Text = "\uF0A9",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "fa-solid-900.ttf#Font Awesome 5 Free Solid",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                WidthRequest = 60
            };
            CopyGPS.Clicked += CopyGPS_Clicked;
            Place(CopyGPS, 10, 3);

            Place(Caption("Saved GPS Position"), 11, 0);
            SavedLatLong2 = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = mediumSize };
            Place(SavedLatLong2, 11, 1, 2);

            imgImage1 = PhotoImage();
            Place(imgImage1, 12, 0);
            Image1PhotoAdd = PhotoButton("Take Photo");
            Place(Image1PhotoAdd, 12, 0);
            Image1PhotoDelete = PhotoButton("Delete Photo");
            Image1PhotoDelete.Clicked += Image1PhotoDelete_Clicked;
            Place(Image1PhotoDelete, 12, 0);
            Image1 = PhotoEntry("Item.Image1");
            Place(Image1, 12, 0);

            imgImage2 = PhotoImage();
            Place(imgImage2, 12, 1);
            Image2PhotoAdd = PhotoButton("Take Photo");
            Place(Image2PhotoAdd, 12, 1);
            Image2PhotoDelete = PhotoButton("Delete Photo");
            Image2PhotoDelete.Clicked += Image2PhotoDelete_Clicked;
            Place(Image2PhotoDelete, 12, 1);
            Image2 = PhotoEntry("Item.Image2");
            Place(Image2, 12, 1);

            imgImage3 = PhotoImage();
            Place(imgImage3, 12, 2);
            Image3PhotoAdd = PhotoButton("Take Photo");
            Place(Image3PhotoAdd, 12, 2);
            Image3PhotoDelete = PhotoButton("Delete Photo");
            Image3PhotoDelete.Clicked += Image3PhotoDelete_Clicked;
            Place(Image3PhotoDelete, 12, 2);
            Image3 = PhotoEntry("Item.Image3");
            Place(Image3, 12, 2);

            imgImage4 = PhotoImage();
            Place(imgImage4, 12, 3);
            Image4PhotoAdd = PhotoButton("Take Photo");
            Place(Image4PhotoAdd, 12, 3);
            Image4PhotoDelete = PhotoButton("Delete Photo");
            Image4PhotoDelete.Clicked += Image4PhotoDelete_Clicked;
            Place(Image4PhotoDelete, 12, 3);
            Image4 = PhotoEntry("Item.Image4");
            Place(Image4, 12, 3);

            var actionTakenButton = ActionButton("Action Taken");
            actionTakenButton.Clicked += ActionTaken_Clicked;
            Place(actionTakenButton, 13, 0);
            lblActionTaken = ActionLabel("Item.ActionTaken");
            Place(lblActionTaken, 13, 1, 3);

            var actionRequiredButton = ActionButton("Action Required");
            actionRequiredButton.Clicked += ActionRequired_Clicked;
            Place(actionRequiredButton, 14, 0);
            lblActionRequired = ActionLabel("Item.ActionRequired");
            Place(lblActionRequired, 14, 1, 3);

            var notesButton = ActionButton("Notes");
            notesButton.Clicked += InspectionNotes_Clicked;
            Place(notesButton, 15, 0);
            lblInspectionNotes = ActionLabel("Item.Notes");
            Place(lblInspectionNotes, 15, 1, 3);

            var hazardsButton = ActionButton("Hazards");
            hazardsButton.Clicked += ShowHazardsPopup;
            Place(hazardsButton, 16, 0);

            Place(new Label { Text = "Current GPS Position", HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false }, 6, 0);
            CurrentLat = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = mediumSize, IsVisible = false };
            Place(CurrentLat, 6, 1);
            CurrentLong = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, FontSize = mediumSize, IsVisible = false };
            Place(CurrentLong, 6, 2);

            Place(new Label { Text = "Saved GPS Position", HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false }, 6, 4);
            SavedLat = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = mediumSize, IsVisible = false };
            SavedLat.SetBinding(Label.TextProperty, "Item.Lat");
            Place(SavedLat, 6, 5);
            SavedLong = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, FontSize = mediumSize, IsVisible = false };
            SavedLong.SetBinding(Label.TextProperty, "Item.Long");
            Place(SavedLong, 6, 6);

            CurrentAltitude = HiddenDetailLabel();
            Place(CurrentAltitude, 6, 1);
            CurrentAccuracy = HiddenDetailLabel();
            Place(CurrentAccuracy, 6, 1);
            CurrentTimeStamp = HiddenDetailLabel();
            Place(CurrentTimeStamp, 6, 1);
            SavedAltitude = HiddenDetailLabel();
            Place(SavedAltitude, 6, 2);
            SavedAccuracy = HiddenDetailLabel();
            Place(SavedAccuracy, 6, 2);
            SavedTimeStamp = HiddenDetailLabel();
            Place(SavedTimeStamp, 6, 2);

            chkAsbestos = HiddenCheckBox("Item.Asbestos");
            chkBonfires = HiddenCheckBox("Item.Bonfires");
            chkBoundary = HiddenCheckBox("Item.Boundary");
            chkCarpets = HiddenCheckBox("Item.Carpets");
            chkCompostBins = HiddenCheckBox("Item.CompostBins");
            chkFencing = HiddenCheckBox("Item.Fencing");
            chkFertiliser = HiddenCheckBox("Item.Fertiliser");
            chkFirePrevention = HiddenCheckBox("Item.FirePrevention");
            chkFixtures = HiddenCheckBox("Item.Fixtures");
            chkFuel = HiddenCheckBox("Item.Fuel");
            chkGates = HiddenCheckBox("Item.Gates");
            chkGlass = HiddenCheckBox("Item.Glass");
            chkHedging = HiddenCheckBox("Item.Hedging");
            chkPaths = HiddenCheckBox("Item.Paths");
            chkPonds = HiddenCheckBox("Item.Ponds");
            chkRefuse = HiddenCheckBox("Item.Refuse");
            chkSigns = HiddenCheckBox("Item.Signs");
            chkStructures = HiddenCheckBox("Item.Structures");
            chkTrees = HiddenCheckBox("Item.Trees");
            chkTripHazards = HiddenCheckBox("Item.TripHazards");
            chkVermin = HiddenCheckBox("Item.Vermin");
            chkWaterSupply = HiddenCheckBox("Item.WaterSupply");
            chkWaterStorage = HiddenCheckBox("Item.WaterStorage");
            chkOther = HiddenCheckBox("Item.Other");

            Content = new ScrollView { Content = controlGrid };
        }
    }
}
