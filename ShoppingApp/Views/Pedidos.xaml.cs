/*
 * Lists orders: each time the page appears, it awaits the static orders query and only then binds
 * a new view model built around the list view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ShoppingApp.ViewModels;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pedidos : ContentPage
    {
        public Pedidos()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Runs on every appearance, because no login flag is checked here.
                await PedidosViewModel.GetQueryPedidos();
                var VM = new PedidosViewModel(ListViewPedidos);
                BindingContext = VM;
            });
        }
    }
}
