/*
 * Popup page with one text entry and cancel and save buttons, exposed through public properties so
 * code outside the page can reach them.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpitaphPopupFF : PopupPage
    {
        public EpitaphPopupFF()
        {
            InitializeComponent();
            // Tapping outside the popup does not dismiss it, so it closes only through other
            // means.
            CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Each property reads and writes the matching ctrl field directly.
        /// </summary>
        public Entry FailureForce
        {
            set { ctrlFailureForce = value; }
            get { return ctrlFailureForce; }
        }

        public Button btnCancel
        {
            set { ctrlBtnCancel = value; }
            get { return ctrlBtnCancel; }
        }

        public Button btnSave
        {
            set { ctrlBtnSave = value; }
            get { return ctrlBtnSave; }
        }

    }
}
