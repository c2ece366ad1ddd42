/*
 * A popup page for typing notes that can also fill the note editor by speech dictation. The
 * constructor asks DependencyService for the platform's ISpeechToText and subscribes to
 * MessagingCenter messages. "STT" messages append recognized text to the editor, and "Final"
 * re-enables the speech button. Clicking that button starts dictation unless getting the service
 * failed, in which case the stored error is shown in an alert instead. Public properties give
 * outside code access to the XAML controls.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Contracts;
using cemetery;

namespace PopupApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PlaygroundPopupNotes : PopupPage
    {

        private ISpeechToText _speechRecognitionInstance;
        /// <summary>
        /// An empty string means the service lookup succeeded; SpeechToText_Clicked checks for
        /// exactly "" before starting dictation.
        /// </summary>
        private string SpeechError = "";

        public PlaygroundPopupNotes()
        {
            InitializeComponent();

            // Background taps do not dismiss the popup.
            CloseWhenBackgroundIsClicked = false;

            #region SpeechToText

            try
            {
                //  Instance of the platform specific SpeechToText class
                _speechRecognitionInstance = DependencyService.Get<ISpeechToText>();
            }
            catch (Exception ex)
            {
                // The message is kept so the error is reported when the user presses the speech
                // button, not while the page is being built.
                SpeechError = ex.Message;
            }

            //  https://docs.microsoft.com/en-us/xamarin/xamarin-forms/enterprise-application-patterns/messagingcenter

            MessagingCenter.Subscribe<ISpeechToText, string>(this, "STT", (sender, args) =>
            {
                SpeechToTextFinalResultReceived(args);
            });

            // This undoes the iOS-only disable in SpeechToText_Clicked once recognition signals it
            // has finished.
            MessagingCenter.Subscribe<ISpeechToText>(this, "Final", (sender) =>
            {
                btnSpeech.IsEnabled = true;
            });

            // The same "STT" message name is also accepted from IMessageSender senders, and those
            // results are appended the same way.
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) =>
            {
                SpeechToTextFinalResultReceived(args);
            });

            #endregion

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //  Set the focus on the desired control
            ctrlNotes.Focus();

        }

        #region Properties
        /// <summary>
        /// Each property reads and replaces the XAML-generated field of the same control.
        /// </summary>
        public Label lblTitle
        {
            get { return ctrlTitle; }  //  this. is not needed here
            set { ctrlTitle = value; }
        }


        public Editor txtNotes
        {
            get { return ctrlNotes; }
            set { ctrlNotes = value; }
        }

        public Button btnNotesCancel
        {
            get { return ctrlBtnNotesCancel; }
            set { ctrlBtnNotesCancel = value; }
        }

        public Button btnNotesSave
        {
            get { return ctrlBtnNotesSave; }
            set { ctrlBtnNotesSave = value; }
        }
        #endregion

        #region Events
        private void ctrlNotes_TextChanged(object sender, TextChangedEventArgs e)
        {

        }




        /// <summary>
        /// Only a non-empty editor gets a line break first, so no text starts with a blank line;
        /// for example, "buy milk" then "call home" gives "buy milk", a newline, then "call home".
        /// </summary>
        private void SpeechToTextFinalResultReceived(string args)
        {
            //  Append speech to text
            if (string.IsNullOrEmpty(ctrlNotes.Text))
            {
                ctrlNotes.Text = ctrlNotes.Text + args;
            }
            else
            {
                ctrlNotes.Text = ctrlNotes.Text + Environment.NewLine + args;
            }
        }

        private void UpdateCharCount()
        {
            // A MaxLength of zero or less leaves the label unchanged. With MaxLength 200 and 250
            // characters, the result is clamped from -50 to 0.
            if (ctrlNotes.MaxLength > 0)
            {
                int charRemaining = ctrlNotes.MaxLength - ctrlNotes.Text.Length;
                if (charRemaining < 0)
                {
                    charRemaining = 0;
                }
                lblCharactersRemaining.Text = charRemaining + " Character(s) Remaining";
            }
        }

        private void SpeechToText_Clicked(object sender, EventArgs e)
        {
            if (SpeechError == "")
            {
                try
                {
                    _speechRecognitionInstance.StartSpeechToText();
                }
                catch (Exception ex)
                {
                    // A failure to start dictation is written into the notes on a new line rather
                    // than shown in an alert, and the button stays enabled.
                    ctrlNotes.Text = ctrlNotes.Text + Environment.NewLine + ex.Message;
                    return;
                }

                //Disable IOS btnSpeech button until speech to text comes back. When app comes back, then enable btnSpeech
                if (Device.RuntimePlatform == Device.iOS)
                {
                    btnSpeech.IsEnabled = false;
                }
            }
            else
            {
                DisplayAlert("Ops", "Speech to Text Error: " + SpeechError, "OK");
            }
        }
        #endregion


    }
}
