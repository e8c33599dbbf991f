/*
 * Page that sets a new LoadingViewModel as its binding context every time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp
{
	public partial class Loading : ContentPage
	{
		public Loading()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = new ViewModels.LoadingViewModel();
        }
	}
}
