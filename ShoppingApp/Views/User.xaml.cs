/*
 * Page that creates a new UserViewModel as its binding context each time it appears. Pressing back
 * replaces the app's main page with a new MainPage navigation root.
 */
using ShoppingApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    public partial class User : ContentPage
    {
        public User()
        {
           InitializeComponent();           
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            UserViewModel userViewModel = new UserViewModel();
            BindingContext = userViewModel;
        }
        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new NavigationPage(new MainPage());
            // Returning true marks the press as handled, so the default back navigation does not
            // also run.
            return true;
        }
    }
}
