/*
 * Binds a new order-notes view model, given the notes text control, each time the page appears.
 */
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ObserPedido : ContentPage
    {
        public ObserPedido()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var VM = new ObserPedidoViewModel(txtObser);
            BindingContext = VM;
        }
    }
}
