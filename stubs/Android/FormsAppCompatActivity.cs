// Stand-in for Xamarin.Forms' Android activity (FormsAppCompatActivity.LoadApplication): "shows"
// the application without renderers. Each page that comes on screen (the main page, a page
// pushed on a NavigationPage, a pushed modal) is platform-enabled and sent Appearing; the page
// it covers, or a page leaving, is sent Disappearing. Alerts go to Shown, which answers them.
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;

        protected void LoadApplication(Application application)
        {
            Shown.Listen();
            if (_application != null)
                Unhook(_application);
            _application = application;
            Application.SetCurrentApplication(application);
            application.PropertyChanging += OnMainPageChanging;
            application.PropertyChanged += OnMainPageChanged;
            application.ModalPushed += OnModalPushed;
            application.ModalPopped += OnModalPopped;
            Show(application.MainPage);
        }

        private void Unhook(Application application)
        {
            application.PropertyChanging -= OnMainPageChanging;
            application.PropertyChanged -= OnMainPageChanged;
            application.ModalPushed -= OnModalPushed;
            application.ModalPopped -= OnModalPopped;
        }

        private void OnMainPageChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Hide(_application.MainPage);
        }

        private void OnMainPageChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Show(_application.MainPage);
        }

        private void OnModalPushed(object sender, ModalPushedEventArgs e)
        {
            var stack = _application.MainPage?.Navigation.ModalStack;
            Hide(stack != null && stack.Count > 1 ? stack[stack.Count - 2] : _application.MainPage);
            Show(e.Modal);
        }

        private void OnModalPopped(object sender, ModalPoppedEventArgs e)
        {
            Hide(e.Modal);
            var stack = _application.MainPage?.Navigation.ModalStack;
            Show(stack != null && stack.Count > 0 ? stack[stack.Count - 1] : _application.MainPage);
        }

        private void OnPushed(object sender, NavigationEventArgs e)
        {
            var stack = ((NavigationPage)sender).Navigation.NavigationStack;
            if (stack.Count > 1)
                Hide(stack[stack.Count - 2]);
            Show(e.Page);
        }

        private void OnPopped(object sender, NavigationEventArgs e)
        {
            Hide(e.Page);
            Show(((NavigationPage)sender).CurrentPage);
        }

        // Appearing reaches a container's current page through the container itself.
        private void Show(Page page)
        {
            if (page == null)
                return;
            Enable(page);
            ((IPageController)page).SendAppearing();
        }

        private void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                navigation.Pushed -= OnPushed;
                navigation.Pushed += OnPushed;
                navigation.Popped -= OnPopped;
                navigation.Popped += OnPopped;
            }
            if (page is IPageContainer<Page> container && container.CurrentPage != null)
                Enable(container.CurrentPage);
        }

        private static void Hide(Page page)
        {
            if (page != null)
                ((IPageController)page).SendDisappearing();
        }
    }
}
