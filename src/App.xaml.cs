using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PartyBox
{
    public partial class App : Application
    {
        public App()
        {
            // Load App.xaml resources before building pages that may reference them.
            InitializeComponent();

            // The NavigationPage wrapper lets further pages be pushed.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
