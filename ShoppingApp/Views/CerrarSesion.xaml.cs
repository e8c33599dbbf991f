using System;
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class CerrarSesion : ContentPage
    {
        public CerrarSesion()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage.DisplayAlert("Info", "Cerrar sesión completado", "Vale");
            // The alert is not awaited, so the login page replaces the Shell without waiting for
            // it to be dismissed.
            Application.Current.MainPage = new NavigationPage(new MainPage());
        }
    }
}
