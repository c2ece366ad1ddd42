/*
 * A popup page of checkboxes with Cancel and Save buttons, whose XAML-named controls are exposed
 * through public properties so other code can read or swap them. Tapping a label flips the
 * checkbox named by that label's tap gesture parameter, and tapping outside the popup does not
 * close it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllotmentPopupView : PopupPage
    {
        public AllotmentPopupView()
        {
            // This must run first, since it builds the XAML and assigns the ctrl fields that the
            // properties below return; before it they are null.
            InitializeComponent();
            //This property specifies whether popup should be closed when the outer area of the popup is clicked
            CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Each property wraps a field generated from an x:Name. The setter only replaces the field
        /// reference, so the control shown on the page stays the same.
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
        /// The sender must be a Label whose first gesture recognizer is a TapGestureRecognizer, or
        /// the casts throw InvalidCastException.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // The CommandParameter carries a control name such as "ctrlFencing". If it is null,
            // ToString throws.
            var checkBoxName = ((TapGestureRecognizer)((Label)sender).GestureRecognizers[0]).CommandParameter;
            // This returns null when no element has that name in the page's namescope, and the
            // next line then throws NullReferenceException.
            var typecheckbox = this.FindByName<CheckBox>(checkBoxName.ToString());
            // Flipping the value here lets the label text act as a second tap target for the same
            // box.
            typecheckbox.IsChecked = !typecheckbox.IsChecked;

        }
    }
}
