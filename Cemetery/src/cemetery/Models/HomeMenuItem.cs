/*
 * Pairs a menu title with a MenuItemType value used as its identifier.
 */
namespace Cemetery.Models
{
    public enum MenuItemType
    {
        Browse,
        About,
        AllotmentAbout
    }
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
