/*
 * A popup page for entering a failure force value, built like the comment popup: its properties
 * pass its entry and its cancel and save buttons to calling code.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupFF : Rg.Plugins.Popup.Pages.PopupPage
    {
        public PopupFF()
        {
            // Must run before any property is read, since it assigns the fields they return.
            InitializeComponent();
        }

        public Entry FailureForce
        {
            get
            {
                return ctrlFailureForce;
            }
            set
            {
                // Replacing the field does not place the new entry into the layout; the page keeps
                // showing the control created at startup.
                ctrlFailureForce = value;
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
