/*
 * Popup login page whose XAML controls are exposed through public properties, so outside code can
 * set the title, wire the buttons and read the inputs; the page itself only hides the message
 * label on appearing and on edits, and moves focus to the password box.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InspectorLogin : Rg.Plugins.Popup.Pages.PopupPage
    {
        public InspectorLogin()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lblMessage.IsVisible = false;
            // A SelectedIndex of -1 means nothing is picked, so focus jumps to the password only
            // when an inspector is already chosen.
            if(pckInspector.SelectedIndex > -1)
                txtPassword.Focus();
        }

        public Label lblTitle { get => ctrlTitle; set => ctrlTitle = value; }

        public Label lblMessage { get => ctrlLblMessage; set => ctrlLblMessage = value; }

        public Button btnLogin { get => ctrlBtnLogin; set => ctrlBtnLogin = value; }

        public Button btnCancel { get => ctrlBtnCancel; set => ctrlBtnCancel = value; }

        public Picker pckInspector { get => ctrlPckInspector; set => ctrlPckInspector = value; }

        public Entry txtPassword { get => ctrlTxtPassword; set => ctrlTxtPassword = value; }

        public Entry txtProductId { get => ctrlTxtProductId; set => ctrlTxtProductId = value; }

        void txtPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing clears any message shown earlier.
            lblMessage.IsVisible = false;
        }

        void ctrlPckInspector_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblMessage.IsVisible = false;
        }
    }
}
