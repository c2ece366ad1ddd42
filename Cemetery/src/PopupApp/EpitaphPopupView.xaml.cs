/*
 * A popup page that loads its compiled XAML, blocks dismissal by background taps, and exposes its
 * list view and cancel button so callers can fill and wire them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PopupApp
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class EpitaphPopupView : Rg.Plugins.Popup.Pages.PopupPage
	{
		public EpitaphPopupView ()
		{
			InitializeComponent ();
			// With background taps ignored, the popup closes only when code closes it.
			CloseWhenBackgroundIsClicked = false;
		}

		public Xamarin.Forms.ListView ItemsListView {
			get { return ctrlItemsListView; }
			set { ctrlItemsListView = value; }
		}

		public Xamarin.Forms.Button btnCancel {
			get { return ctrlBtnCancel; }
			set { ctrlBtnCancel = value; }
		}
	}
}
