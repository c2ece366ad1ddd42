/*
 * A popup form of hazard and asset checkboxes whose tappable labels toggle the matching box, with
 * Cancel and Save buttons. The constructor builds the controls from the XAML, and the public
 * properties let other code reach those controls. Tapping a label sends its gesture's
 * CommandParameter to the tap handler, which finds the CheckBox of that name and flips it.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace PopupApp
{
    public partial class AssetPopupView : PopupPage
    {
        public AssetPopupView()
        {
            InitializeComponent();
            // Taps on the dimmed background do not dismiss the popup, so it closes only through
            // code, such as handlers on its buttons.
            CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Each property reads or replaces the XAML-named control behind it, so code outside this
        /// page can inspect the checked state or swap the control.
        /// </summary>
        public CheckBox chkAsbestos { get { return ctrlAsbestos; } set { ctrlAsbestos = value; } }
        public CheckBox chkBonfires { get { return ctrlBonfires; } set { ctrlBonfires = value; } }
        public CheckBox chkBoundary { get { return ctrlBoundary; } set { ctrlBoundary = value; } }
        public CheckBox chkCarpets { get { return ctrlCarpets; } set { ctrlCarpets = value; } }
        public CheckBox chkCompostBins { get { return ctrlCompostBins; } set { ctrlCompostBins = value; } }
        public CheckBox chkFencing { get { return ctrlFencing; } set { ctrlFencing = value; } }
        public CheckBox chkFertiliser { get { return ctrlFertiliser; } set { ctrlFertiliser = value; } }
        public CheckBox chkFirePrevention { get { return ctrlFirePrevention; } set { ctrlFirePrevention = value; } }
        public CheckBox chkFixtures { get { return ctrlFixtures; } set { ctrlFixtures = value; } }
        public CheckBox chkFuel { get { return ctrlFuel; } set { ctrlFuel = value; } }
        public CheckBox chkGates { get { return ctrlGates; } set { ctrlGates = value; } }
        public CheckBox chkGlass { get { return ctrlGlass; } set { ctrlGlass = value; } }
        public CheckBox chkHedging { get { return ctrlHedging; } set { ctrlHedging = value; } }
        public CheckBox chkPaths { get { return ctrlPaths; } set { ctrlPaths = value; } }
        public CheckBox chkPonds { get { return ctrlPonds; } set { ctrlPonds = value; } }
        public CheckBox chkRefuse { get { return ctrlRefuse; } set { ctrlRefuse = value; } }
        public CheckBox chkSigns { get { return ctrlSigns; } set { ctrlSigns = value; } }
        public CheckBox chkStructures { get { return ctrlStructures; } set { ctrlStructures = value; } }
        public CheckBox chkTrees { get { return ctrlTrees; } set { ctrlTrees = value; } }
        public CheckBox chkTripHazards { get { return ctrlTripHazards; } set { ctrlTripHazards = value; } }
        public CheckBox chkVermin { get { return ctrlVermin; } set { ctrlVermin = value; } }
        public CheckBox chkWaterSupply { get { return ctrlWaterSupply; } set { ctrlWaterSupply = value; } }
        public CheckBox chkWaterStorage { get { return ctrlWaterStorage; } set { ctrlWaterStorage = value; } }
        public CheckBox chkOther { get { return ctrlOther; } set { ctrlOther = value; } }
        public Button btnCancel { get { return ctrlBtnCancel; } set { ctrlBtnCancel = value; } }
        public Button btnSave { get { return ctrlBtnSave; } set { ctrlBtnSave = value; } }

        /// <summary>
        /// Precondition: the sender is a Label whose first gesture recognizer is a
        /// TapGestureRecognizer, or the casts throw InvalidCastException.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Label radioLabel = (Label)sender;
            // The parameter must equal a CheckBox's x:Name; for example, "ctrlFuel" selects
            // ctrlFuel.
            Object ctrlName = ((TapGestureRecognizer)radioLabel.GestureRecognizers[0]).CommandParameter;
            // FindByName returns null for an unknown name, and the next line then throws
            // NullReferenceException.
            CheckBox chk = this.FindByName<CheckBox>(ctrlName.ToString());
            // Flipping rather than setting means each tap alternates the state, for example
            // unchecked to checked, then back.
            chk.IsChecked = !chk.IsChecked;
        }
    }
}
