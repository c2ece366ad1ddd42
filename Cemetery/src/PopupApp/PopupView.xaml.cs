/*
 * A popup page whose layout comes from compiled XAML, with each named control re-exposed through a
 * public property so code outside the page can read the entries and buttons. The properties cover
 * a forename, surname and DOD entry for each of two people, plus a cancel and a save button.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupView : PopupPage
    {
        public PopupView()
        {
            // Builds the controls from the XAML and assigns the ctrl fields that the properties
            // below wrap.
            InitializeComponent();
        }

        #region Registered Controls

        public Entry Per1Forename
        {
            get { return ctrlPer1Forename; }
            // Assigning here only replaces the field reference; the control displayed on the page
            // stays the one InitializeComponent created.
            set { ctrlPer1Forename = value; }
        }

        public Entry Per1Surname
        {
            get { return ctrlPer1Surname; }
            set { ctrlPer1Surname = value; }
        }

        public Entry Per1DOD
        {
            get { return ctrlPer1DOD; }
            set { ctrlPer1DOD = value; }
        }

        public Entry Per2Forename
        {
            get { return ctrlPer2Forename; }
            set { ctrlPer2Forename = value; }
        }

        public Entry Per2Surname
        {
            get { return ctrlPer2Surname; }
            set { ctrlPer2Surname = value; }
        }

        public Entry Per2DOD
        {
            get { return ctrlPer2DOD; }
            set { ctrlPer2DOD = value; }
        }

        public Button btnCancel
        {
            get { return ctrlBtnCancel; }
            set { ctrlBtnCancel = value; }
        }

        public Button btnSave
        {
            get { return ctrlBtnSave; }
            set { ctrlBtnSave = value; }
        }
        #endregion
    }
}
