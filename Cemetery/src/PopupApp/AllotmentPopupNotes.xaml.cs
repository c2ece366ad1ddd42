/*
 * Popup page for writing notes, with optional dictation. The speech service is looked up once in
 * the constructor, and any lookup error is kept to block dictation later. Recognized text arrives
 * through MessagingCenter messages and is appended to the editor, which also refreshes the
 * remaining-character label. The title, editor and both buttons are exposed as properties so code
 * outside the page can reach them.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using cemetery;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllotmentPopupNotes : PopupPage
    {
        ISpeechToText _speechRecognitionInstance;
        /// <summary>
        /// Stays empty unless resolving the speech service threw; a non-empty value makes the
        /// Record button show an alert instead of starting dictation.
        /// </summary>
        string SpeechError = "";

        public AllotmentPopupNotes()
        {
            InitializeComponent();
            // Tapping outside the popup leaves it open, so notes are closed only through the
            // page's own controls.
            CloseWhenBackgroundIsClicked = false;
            try
            {
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }
            catch (Exception ex)
            {
                SpeechError = ex.Message;
            }
            // Two "STT" subscriptions with different sender types, ISpeechToText and
            // IMessageSender, both feed the same append routine.
            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT",
            delegate (ISpeechToText sender, string args)
            {
                SpeechToTextFinalResultReceived(args);
            });
            // "Final" re-enables the Record button, which is disabled on iOS while dictation runs.
            MessagingCenter.Subscribe<ISpeechToText>(this, "Final",
            delegate (ISpeechToText sender)
            {
                btnSpeech.IsEnabled = true;
            });
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT",
            delegate (IMessageSender sender, string args)
            {
                SpeechToTextFinalResultReceived(args);
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Puts the caret in the notes editor as soon as the popup shows.
            this.ctrlNotes.Focus();
        }

        public Label lblTitle
        {
            get
            {
                return ctrlTitle;
            }
            set
            {
                ctrlTitle = value;
            }
        }

        public Editor txtNotes
        {
            get
            {
                return ctrlNotes;
            }
            set
            {
                ctrlNotes = value;
            }
        }

        public Button btnNotesCancel
        {
            get
            {
                return ctrlBtnNotesCancel;
            }
            set
            {
                ctrlBtnNotesCancel = value;
            }
        }

        public Button btnNotesSave
        {
            get
            {
                return ctrlBtnNotesSave;
            }
            set
            {
                ctrlBtnNotesSave = value;
            }
        }

        void ctrlNotes_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateCharCount();
        }

        void SpeechToTextFinalResultReceived(string args)
        {
            // Avoids a leading blank line: empty text plus "hello" gives "hello", while "a" plus
            // "b" gives "a", a newline, then "b".
            if (string.IsNullOrEmpty(ctrlNotes.Text))
            {
                ctrlNotes.Text = ctrlNotes.Text + args;
            }
            else
            {
                ctrlNotes.Text = ctrlNotes.Text + Environment.NewLine + args;
            }
            UpdateCharCount();
        }

        void UpdateCharCount()
        {
            // With no positive MaxLength the label is left unchanged.
            if (ctrlNotes.MaxLength > 0)
            {
                int count = ctrlNotes.MaxLength - ctrlNotes.Text.Length;
                // Clamped so overflow never shows a negative count: MaxLength 200 with 205
                // characters gives -5, which is shown as 0.
                if (count < 0) { count = 0; }
                lblCharactersRemaining.Text = count.ToString() + " Character(s) Remaining";
            }
        }

        void SpeechToText_Clicked(System.Object sender, System.EventArgs e)
        {
            if (SpeechError == "")
            {
                try
                {
                    _speechRecognitionInstance.StartSpeechToText();
                }
                catch (Exception ex)
                {
                    // A failure to start dictation is appended to the notes themselves, and Record
                    // stays enabled.
                    ctrlNotes.Text = ctrlNotes.Text + Environment.NewLine + ex.Message;
                    return;
                }
                // Only iOS disables the button here, and it is re-enabled by the "Final" message.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    btnSpeech.IsEnabled = false;
                }
            }
            else
            {
                this.DisplayAlert("Ops", "Speech to Text Error: "+SpeechError, "OK");
            }
        }
    }
}
