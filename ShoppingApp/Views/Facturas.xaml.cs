/*
 * On appearing, this page awaits the static FacturasViewModel query on the main thread and only
 * afterwards binds a new view model to ListViewFacturas.
 */
using ShoppingApp.ViewModels;
using System;
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class Facturas : ContentPage
    {
        public Facturas()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The queued lambda lets OnAppearing return at once, so BindingContext is assigned
            // later.
            Device.BeginInvokeOnMainThread(async () => {
                await FacturasViewModel.getQueryFacturas();
                BindingContext = new FacturasViewModel(ListViewFacturas);
            });
        }
    }
}
