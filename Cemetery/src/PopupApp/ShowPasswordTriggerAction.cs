using System.ComponentModel;
using Xamarin.Forms;

namespace PopupApp
{
    /// <summary>
    /// Flips HidePassword on each click of its button, and shows the icon for the next click.
    /// </summary>
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        public string ShowIcon { get; set; }
        public string HideIcon { get; set; }

        bool hidePassword = true;
        public bool HidePassword
        {
            get => hidePassword;
            set
            {
                hidePassword = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
            }
        }

        protected override void Invoke(ImageButton sender)
        {
            sender.Source = HidePassword ? ShowIcon : HideIcon;
            HidePassword = !HidePassword;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
