/*
 * Popup page with a comment entry and Cancel and Save buttons, exposed so calling code can read
 * the text and wire up the buttons.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EpitaphPopupCom : Rg.Plugins.Popup.Pages.PopupPage
    {
        public EpitaphPopupCom()
        {
            InitializeComponent();

            // Tapping the background outside the popup does not dismiss it.
            CloseWhenBackgroundIsClicked = false;

        }

        /// <summary>
        /// These wrap the XAML-named controls so code outside the page can reach them.
        /// </summary>
        public Entry Comment { get => ctrlComment; set => ctrlComment = value; }
        public Button btnCancel {get => ctrlBtnCancel; set => ctrlBtnCancel = value; }
        public Button btnSave { get => ctrlBtnSave; set => ctrlBtnSave = value; }
    }
}
