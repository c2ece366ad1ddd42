/*
 * A popup page for entering a comment, whose properties hand its entry and its cancel and save
 * buttons to callers for reading the text and attaching handlers.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupCom : PopupPage
    {
        public PopupCom()
        {
            // Fills the control fields; the properties return null if read before this.
            InitializeComponent();            
        }

        public Entry Comment
        {
            get
            {
                return ctrlComment;
            }
            set
            {
                // Only swaps the stored reference; the control already displayed stays on the
                // page.
                ctrlComment = value;
            }
        }

        public Button btnCancel
        {
            get
            {
                return ctrlBtnCancel;
            }
            set
            {
                ctrlBtnCancel = value;
            }
        }

        public Button btnSave
        {
            get
            {
                return ctrlBtnSave;
            }
            set
            {
                ctrlBtnSave = value;
            }
        }
    }
}
