using System.Collections.Generic;
using Xamarin.Forms;

namespace Enterprise.Behaviors
{
    /// <summary>
    /// Keeps an entry's text in the shape of its Mask: each X takes one typed character, and the
    /// other characters of the mask are put in between as they are reached.
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        private IDictionary<int, char> positions;
        private string mask = "";

        public string Mask
        {
            get => mask;
            set
            {
                mask = value;
                positions = new Dictionary<int, char>();
                for (int i = 0; i < mask.Length; i++)
                    if (mask[i] != 'X')
                        positions[i] = mask[i];
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            string text = entry.Text;
            if (string.IsNullOrWhiteSpace(text) || positions == null)
                return;

            if (text.Length > mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            foreach (var position in positions)
            {
                if (text.Length >= position.Key + 1 && text[position.Key] != position.Value)
                    text = text.Insert(position.Key, position.Value.ToString());
            }

            if (entry.Text != text)
                entry.Text = text;
        }
    }
}

namespace Cemetery.Views
{
    /// <summary>
    /// The same mask, under the namespace that PopupView's XAML names.
    /// </summary>
    public class MaskedBehavior : Enterprise.Behaviors.MaskedBehavior
    {
    }
}
