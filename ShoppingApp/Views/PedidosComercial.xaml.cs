/*
 * Lists the sales-rep's orders: each time the page appears, it awaits the static orders query and
 * then binds a new view model wrapping the list view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ShoppingApp.ViewModels;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidosComercial : ContentPage
    {
        public PedidosComercial()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The view model is built only after this query has finished.
                await PedidosComercialViewModel.GetQueryPedidos();
                var VM = new PedidosComercialViewModel(ListViewPedidos);
                BindingContext = VM;
            });
        }
    }
}
