/*
 * Builds the asset inspection page in code. InitializeComponent creates the toolbar and a 16-row,
 * 4-column grid, placing every view through AddToGrid. The four photo slots come from AddPhotoSlot
 * and the hidden GPS detail labels from CreateHiddenDetailLabel. Model fields bind to Item.*,
 * while InspectionOutcome, AssetAction, Inspector and StatusColor bind to the binding context
 * itself.
 */
using System;
using Xamarin.Forms;

namespace Cemetery.Views
{
    public partial class AssetNewItemPage : ContentPage
    {
        /// <summary>
        /// Created first in InitializeComponent; AddToGrid adds to it, so nothing can be placed
        /// before it exists.
        /// </summary>
        private Grid controlGrid;
        private Label AssetType;
        private Label AssetNo;
        private Label Description;
        private Label Location;
        private Label Type;
        /// <summary>
        /// Bound to InspectionOutcome on the binding context rather than on Item, so the context
        /// must expose that property.
        /// </summary>
        private Picker InspectionOutcome;
        private Picker AssetAction;
        private Label Inspector;
        /// <summary>
        /// Choices are added in a fixed order, from index 0 "Not Necessary" to index 4 "*Specific
        /// Date"; the date picker next to it binds to Item.NextInspectionDate.
        /// </summary>
        private Picker pckNextInspectionDate;
        private DatePicker dtNextInspectionDate;
        /// <summary>
        /// Neither label has a binding, so each shows only text that is assigned to it in code.
        /// </summary>
        private Label CurrentLat2;
        private Button CopyGPS;
        private Label SavedLatLong2;
        /// <summary>
        /// Filled by AddPhotoSlot through out parameters, with slot 1 in column 0 through slot 4 in
        /// column 3.
        /// </summary>
        private Image imgImage1;
        private Button Image1PhotoAdd;
        private Button Image1PhotoDelete;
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
        private Label lblInspectionNotes;
        /// <summary>
        /// All hidden and all placed in row 7, overlapping Inspector; SavedLat and SavedLong bind
        /// to Item.Lat and Item.Long.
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

        /// <summary>
        /// Builds the whole page in code. Toolbar items show in the order added, and every row
        /// index used below must be one of the 16 rows defined here, with row 11 sized 200 for the
        /// photo slots.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "ASSETS";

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

            double mediumSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            double largeSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));

            controlGrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 100),
                RowSpacing = 1,
                ColumnSpacing = 10
            };
            controlGrid.SetBinding(VisualElement.BackgroundColorProperty, "StatusColor");

            foreach (double height in new double[] { 40, 45, 45, 45, 45, 45, 45, 45, 40, 45, 45, 200, 50, 50, 50, 50 })
            {
                controlGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height) });
            }

            foreach (double width in new double[] { 140, 130, 130, 120 })
            {
                controlGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
            }

            AddToGrid(new Label { Text = "Asset Type", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 0);

            AssetType = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = mediumSize };
            AssetType.SetBinding(Label.TextProperty, "Item.AssetType");
            AddToGrid(AssetType, 0, 1, 3);

            AddToGrid(new Label { Text = "Asset", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 1, 0);

            AssetNo = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            AssetNo.SetBinding(Label.TextProperty, "Item.AssetNo");
            AddToGrid(AssetNo, 1, 1, 3);

            Description = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Description.SetBinding(Label.TextProperty, "Item.Description");
            AddToGrid(Description, 2, 1, 3);

            Location = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Location.SetBinding(Label.TextProperty, "Item.Location");
            AddToGrid(Location, 3, 1, 3);

            Type = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Type.SetBinding(Label.TextProperty, "Item.Type");
            AddToGrid(Type, 4, 1, 3);

            AddToGrid(new Label { Text = "Inspection Outcome", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 5, 0);

            InspectionOutcome = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            InspectionOutcome.SetBinding(Picker.SelectedItemProperty, "InspectionOutcome");
            AddToGrid(InspectionOutcome, 5, 1, 3);

            AddToGrid(new Label { Text = "Action", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 6, 0);

            AssetAction = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            AssetAction.SetBinding(Picker.SelectedItemProperty, "AssetAction");
            AddToGrid(AssetAction, 6, 1, 3);

            AddToGrid(new Label { Text = "Inspected By", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 7, 0);

            Inspector = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold };
            Inspector.SetBinding(Label.TextProperty, "Inspector");
            AddToGrid(Inspector, 7, 1);

            AddToGrid(new Label { Text = "Next Inspection Date", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center }, 8, 0);

            pckNextInspectionDate = new Picker { Title = "Select Item", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            pckNextInspectionDate.SelectedIndexChanged += pckNextInspectionDate_OnSelectedIndexChanged;
            pckNextInspectionDate.Items.Add("Not Necessary");
            pckNextInspectionDate.Items.Add("1 week");
            pckNextInspectionDate.Items.Add("1 month");
            pckNextInspectionDate.Items.Add("1 year");
            pckNextInspectionDate.Items.Add("*Specific Date");
            AddToGrid(pckNextInspectionDate, 8, 1);

            dtNextInspectionDate = new DatePicker { Format = "dd MMM yyyy", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };
            dtNextInspectionDate.SetBinding(DatePicker.DateProperty, "Item.NextInspectionDate");
            AddToGrid(dtNextInspectionDate, 8, 2, 2);

            AddToGrid(new Label { Text = "Current GPS Position", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 9, 0);

            CurrentLat2 = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = mediumSize };
            AddToGrid(CurrentLat2, 9, 1, 2);

            CopyGPS = new Button
            {
                Text = "\uF0A9",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = "fa-solid-900.ttf#Font Awesome 5 Free Solid",
                FontSize = largeSize,
                WidthRequest = 60
            };
            CopyGPS.Clicked += CopyGPS_Clicked;
            AddToGrid(CopyGPS, 9, 3);

            AddToGrid(new Label { Text = "Saved GPS Position", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 10, 0);

            SavedLatLong2 = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = mediumSize };
            AddToGrid(SavedLatLong2, 10, 1, 2);

            AddPhotoSlot(0, "Item.Image1", Image1PhotoDelete_Clicked, out imgImage1, out Image1PhotoAdd, out Image1PhotoDelete, out Image1);
            AddPhotoSlot(1, "Item.Image2", Image2PhotoDelete_Clicked, out imgImage2, out Image2PhotoAdd, out Image2PhotoDelete, out Image2);
            AddPhotoSlot(2, "Item.Image3", Image3PhotoDelete_Clicked, out imgImage3, out Image3PhotoAdd, out Image3PhotoDelete, out Image3);
            AddPhotoSlot(3, "Item.Image4", Image4PhotoDelete_Clicked, out imgImage4, out Image4PhotoAdd, out Image4PhotoDelete, out Image4);

            var notesButton = new Button { Text = "Notes", HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, WidthRequest = 140 };
            notesButton.Clicked += InspectionNotes_Clicked;
            AddToGrid(notesButton, 12, 0);

            lblInspectionNotes = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            lblInspectionNotes.SetBinding(Label.TextProperty, "Item.Notes");
            AddToGrid(lblInspectionNotes, 12, 1, 3);

            AddToGrid(new Label { Text = "Current GPS Position", HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false }, 7, 0);

            CurrentLat = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = mediumSize, IsVisible = false };
            AddToGrid(CurrentLat, 7, 1);

            CurrentLong = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, FontSize = mediumSize, IsVisible = false };
            AddToGrid(CurrentLong, 7, 2);

            AddToGrid(new Label { Text = "Saved GPS Position", HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = false }, 7, 4);

            SavedLat = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, FontSize = mediumSize, IsVisible = false };
            SavedLat.SetBinding(Label.TextProperty, "Item.Lat");
            AddToGrid(SavedLat, 7, 5);

            SavedLong = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.End, FontSize = mediumSize, IsVisible = false };
            SavedLong.SetBinding(Label.TextProperty, "Item.Long");
            AddToGrid(SavedLong, 7, 6);

            CurrentAltitude = CreateHiddenDetailLabel();
            AddToGrid(CurrentAltitude, 7, 1);

            CurrentAccuracy = CreateHiddenDetailLabel();
            AddToGrid(CurrentAccuracy, 7, 1);

            CurrentTimeStamp = CreateHiddenDetailLabel();
            AddToGrid(CurrentTimeStamp, 7, 1);

            SavedAltitude = CreateHiddenDetailLabel();
            AddToGrid(SavedAltitude, 7, 2);

            SavedAccuracy = CreateHiddenDetailLabel();
            AddToGrid(SavedAccuracy, 7, 2);

            SavedTimeStamp = CreateHiddenDetailLabel();
            AddToGrid(SavedTimeStamp, 7, 2);

            Content = new ScrollView { Content = controlGrid };
        }

        /// <summary>
        /// Row and column must be set before the view is added to the grid. Span is only set above
        /// 1 because the grid already treats a missing span as 1.
        /// </summary>
        private void AddToGrid(View view, int row, int column, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);

            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(view, columnSpan);
            }

            // Children added later sit above earlier ones in the same cell, so a photo slot's
            // buttons and entry lie over its image.
            controlGrid.Children.Add(view);
        }

        /// <summary>
        /// Stacks an image, two hidden buttons and a hidden entry in one row-11 cell, so each slot
        /// fills exactly one column. The entry keeps the bound image value without showing it.
        /// </summary>
        private void AddPhotoSlot(int column, string bindingPath, EventHandler deleteHandler, out Image image, out Button addButton, out Button deleteButton, out Entry entry)
        {
            // The 75 top margin leaves room above the picture for the buttons that share its cell.
            image = new Image
            {
                WidthRequest = 200,
                HeightRequest = 200,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 75, 0, 0)
            };
            AddToGrid(image, 11, column);

            addButton = new Button { Text = "Take Photo", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            AddToGrid(addButton, 11, column);

            deleteButton = new Button { Text = "Delete Photo", HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            // Each slot gets its own delete handler, passed in from InitializeComponent.
            deleteButton.Clicked += deleteHandler;
            AddToGrid(deleteButton, 11, column);

            entry = new Entry { IsVisible = false };
            // Entry text binds two-way by default, so a value put into the entry flows back to the
            // item's image field.
            entry.SetBinding(Entry.TextProperty, bindingPath);
            AddToGrid(entry, 11, column);
        }

        /// <summary>
        /// Returns a new label on every call, because a view can have only one parent and each
        /// field needs its own label.
        /// </summary>
        private static Label CreateHiddenDetailLabel()
        {
            // The 20-unit bottom margin lifts the label off the lower edge of its row.
            return new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 20),
                IsVisible = false
            };
        }
    }
}
