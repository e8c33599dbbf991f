/*
 * Each time this page appears, its binding context is rebuilt, and the view model is handed the
 * page's listViewCarrito and btnAinadir controls directly.
 */
using ShoppingApp.ViewModels;
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class Carrito : ContentPage
    {
        public Carrito()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = new CarritoViewModel(listViewCarrito, btnAinadir);
        }
    }
}
