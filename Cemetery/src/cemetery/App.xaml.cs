/*
 * Sets up the app by registering three data stores with the dependency service, then opening the
 * menu page if the licence check reports registration, or the serial page otherwise.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cemetery.Views;
using Cemetery.Services;

namespace Cemetery
{
	public partial class App : Application
	{

		public App ()
		{
            InitializeComponent();
            // The stores are registered before any page is built, so they already exist when the
            // first page is created.
            DependencyService.Register<MockDataStore>();
            DependencyService.Register<AllotmentDataStore>();
            DependencyService.Register<AssetDataStore>();              

            Licencing licencing = new Licencing();

            if (licencing.IsRegistered)
                MainPage = new NewMenuPage();
            else
                MainPage = new Serial();
            
        }

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			
		}
	}
}
