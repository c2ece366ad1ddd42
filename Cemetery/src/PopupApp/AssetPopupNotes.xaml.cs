/*
 * Shows a popup for editing notes, where typed or dictated text updates a remaining-character
 * label. The constructor looks up the platform speech service and subscribes to messages. "STT"
 * results from either sender type are appended to the editor, and "Final" re-enables the speech
 * button. Clicking the speech button starts dictation. If the service lookup threw, it shows the
 * stored error instead. Public properties expose the XAML controls to other code.
 */
using System;
using cemetery;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp {
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class AssetPopupNotes : PopupPage {
        ISpeechToText _speechRecognitionInstance;
        /// <summary>
        /// Stays empty unless the lookup throws; SpeechToText_Clicked checks it before using the
        /// service.
        /// </summary>
        string SpeechError = "";

        public AssetPopupNotes() {
            InitializeComponent();

            // Tapping outside the popup does not close it.
            this.CloseWhenBackgroundIsClicked = false;

            try {
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            } catch (Exception Ex) {
                SpeechError = Ex.Message;
            }

            //Speech recognition
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });

            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) => {
                btnSpeech.IsEnabled = true;
            });

            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) => {
                SpeechToTextFinalResultReceived(args);
            });
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            ctrlNotes.Focus();
        }


        public Label lblTitle {
            get { return ctrlTitle; }
            set { ctrlTitle = value; }
        }
        public Editor txtNotes {
            get { return ctrlNotes; }
            set { ctrlNotes = value; }
        }
        public Button btnNotesCancel {
            get { return ctrlBtnNotesCancel; }
            set { ctrlBtnNotesCancel = value; }
        }
        public Button btnNotesSave {
            get { return ctrlBtnNotesSave; }
            set { ctrlBtnNotesSave = value; }
        }

        void ctrlNotes_TextChanged(object sender, TextChangedEventArgs e) {
            UpdateCharCount();

        }

        private void SpeechToTextFinalResultReceived(string args) {
            // For example, an empty editor plus "hello" gives "hello", while "a" plus "hello"
            // gives "a", a newline, then "hello", so each result starts its own line.
            if (string.IsNullOrEmpty(ctrlNotes.Text)) {  //set based on the current text in comments
                ctrlNotes.Text += args;
            } else {
                ctrlNotes.Text += Environment.NewLine + args;
            }

            UpdateCharCount();
        }

        private void UpdateCharCount() {

            // A MaxLength of zero or less leaves the label unchanged. With MaxLength 100 and 30
            // characters, the label reads "70 Character(s) Remaining"; a negative result shows 0.
            if (ctrlNotes.MaxLength > 0) {
                int charCount = ctrlNotes.MaxLength - ctrlNotes.Text.Length;
                if (charCount < 0) {
                    charCount = 0;
                }
                lblCharactersRemaining.Text = charCount.ToString() + " Character(s) Remaining";
            }
        }


        void SpeechToText_Clicked(object sender, EventArgs e) {
            if (SpeechError == "") {

                try {
                    _speechRecognitionInstance.StartSpeechToText();
                } catch (Exception Ex) {
                    // The error text goes into the notes and the button stays enabled.
                    ctrlNotes.Text += Environment.NewLine + Ex.Message;
                    return;
                }

                // On iOS the button stays disabled until a "Final" message arrives.
                if (Device.RuntimePlatform == Device.iOS) {
                    btnSpeech.IsEnabled = false;
                }

            } else {
                DisplayAlert("Ops", "Speech to Text Error: " + SpeechError, "OK");
            }
        }
    }
}
