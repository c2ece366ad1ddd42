/*
 * A popup page whose controls are declared in XAML and reached through public properties, so
 * calling code can read and set each checkbox and wire up the Cancel and Save buttons. Tapping a
 * label toggles the checkbox that the label's tap recognizer names in its CommandParameter. A tap
 * on the background does not close the page.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    public partial class PlaygroundPopupView : PopupPage
    {
        public PlaygroundPopupView()
        {
            InitializeComponent();
            // This is set after InitializeComponent, so a tap on the dimmed area outside the
            // content leaves the popup open.
            CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Each property wraps a field generated from an x:Name in the XAML. Its setter only swaps
        /// the field reference and does not change the control shown on the page.
        /// </summary>
        public Xamarin.Forms.CheckBox chkAsbestos { get { return ctrlAsbestos; } set { ctrlAsbestos = value; } }
        public Xamarin.Forms.CheckBox chkBonfires { get { return ctrlBonfires; } set { ctrlBonfires = value; } }
        public Xamarin.Forms.CheckBox chkBoundary { get { return ctrlBoundary; } set { ctrlBoundary = value; } }
        public Xamarin.Forms.CheckBox chkCarpets { get { return ctrlCarpets; } set { ctrlCarpets = value; } }
        public Xamarin.Forms.CheckBox chkCompostBins { get { return ctrlCompostBins; } set { ctrlCompostBins = value; } }
        public Xamarin.Forms.CheckBox chkFencing { get { return ctrlFencing; } set { ctrlFencing = value; } }
        public Xamarin.Forms.CheckBox chkFertiliser { get { return ctrlFertiliser; } set { ctrlFertiliser = value; } }
        public Xamarin.Forms.CheckBox chkFirePrevention { get { return ctrlFirePrevention; } set { ctrlFirePrevention = value; } }
        public Xamarin.Forms.CheckBox chkFixtures { get { return ctrlFixtures; } set { ctrlFixtures = value; } }
        public Xamarin.Forms.CheckBox chkFuel { get { return ctrlFuel; } set { ctrlFuel = value; } }
        public Xamarin.Forms.CheckBox chkGates { get { return ctrlGates; } set { ctrlGates = value; } }
        public Xamarin.Forms.CheckBox chkGlass { get { return ctrlGlass; } set { ctrlGlass = value; } }
        public Xamarin.Forms.CheckBox chkHedging { get { return ctrlHedging; } set { ctrlHedging = value; } }
        public Xamarin.Forms.CheckBox chkPaths { get { return ctrlPaths; } set { ctrlPaths = value; } }
        public Xamarin.Forms.CheckBox chkPonds { get { return ctrlPonds; } set { ctrlPonds = value; } }
        public Xamarin.Forms.CheckBox chkRefuse { get { return ctrlRefuse; } set { ctrlRefuse = value; } }
        public Xamarin.Forms.CheckBox chkSigns { get { return ctrlSigns; } set { ctrlSigns = value; } }
        public Xamarin.Forms.CheckBox chkStructures { get { return ctrlStructures; } set { ctrlStructures = value; } }
        public Xamarin.Forms.CheckBox chkTrees { get { return ctrlTrees; } set { ctrlTrees = value; } }
        public Xamarin.Forms.CheckBox chkTripHazards { get { return ctrlTripHazards; } set { ctrlTripHazards = value; } }
        public Xamarin.Forms.CheckBox chkVermin { get { return ctrlVermin; } set { ctrlVermin = value; } }
        public Xamarin.Forms.CheckBox chkWaterSupply { get { return ctrlWaterSupply; } set { ctrlWaterSupply = value; } }
        public Xamarin.Forms.CheckBox chkWaterStorage { get { return ctrlWaterStorage; } set { ctrlWaterStorage = value; } }
        public Xamarin.Forms.CheckBox chkOther { get { return ctrlOther; } set { ctrlOther = value; } }
        /// <summary>
        /// These expose the buttons so callers can attach their own handlers.
        /// </summary>
        public Xamarin.Forms.Button btnCancel { get { return ctrlBtnCancel; } set { ctrlBtnCancel = value; } }
        public Xamarin.Forms.Button btnSave { get { return ctrlBtnSave; } set { ctrlBtnSave = value; } }

        /// <summary>
        /// The sender must be a Label whose first gesture recognizer is a TapGestureRecognizer.
        /// Otherwise the cast throws, or the `as` gives null and reading CommandParameter throws.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Get the checkbox associated with that CommandParameter
            var ctrlId = (((Xamarin.Forms.Label)sender).GestureRecognizers[0] as Xamarin.Forms.TapGestureRecognizer).CommandParameter;
            // CommandParameter must hold the x:Name of a CheckBox in this page, for example
            // "ctrlFencing". If no element has that name, null comes back and the next line
            // throws.
            var checkbox = this.FindByName<Xamarin.Forms.CheckBox>(ctrlId.ToString());
            // Flipping the current value makes a label tap behave like a tap on the box itself, so
            // two taps restore the original state.
            checkbox.IsChecked = !checkbox.IsChecked;
        }
    }
}
