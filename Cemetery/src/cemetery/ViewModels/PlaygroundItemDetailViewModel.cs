/*
 * Holds one playground item for a detail page and uses its name as the title, which is null when
 * no item is given.
 */
using Cemetery.Models;

namespace Cemetery.ViewModels
{
    public class PlaygroundItemDetailViewModel : BaseViewModel
    {
        public PlaygroundItem Item { get; set; }
        public PlaygroundItemDetailViewModel(PlaygroundItem item = null)
        {
            Title = item?.Name;
            Item = item;
        }
    }
}
