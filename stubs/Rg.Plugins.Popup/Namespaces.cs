// Stand-in for Rg.Plugins.Popup's Enums and Extensions namespaces: the app imports them
// (PlaygroundPopupNotes, PopupCom, PopupFF) but calls nothing in them, so each holds only a
// marker type that lets the using directives compile.
namespace Rg.Plugins.Popup.Enums
{
    internal static class NamespaceMarker { }
}

namespace Rg.Plugins.Popup.Extensions
{
    internal static class NamespaceMarker { }
}
