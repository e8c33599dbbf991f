/*
 * Shows the lines of one sales-rep order. Each time the page appears, it awaits the line query and
 * then binds a new view model to the list view, and it clears the binding when the page
 * disappears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ShoppingApp.ViewModels;
using ModelsDORVIVIO.Models;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoComercialDetailPage : ContentPage
    {
        public PedidoComercialDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // There is no login-flag check here: the lines are queried again on every
                // appearance.
                await PedidoComercialDetailPageViewModel.GetQueryLineas();
                var VM = new PedidoComercialDetailPageViewModel(ListViewLineas);
                BindingContext = VM;
            });
        }

        /// <summary>
        /// The next appearance queries again and rebinds.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BindingContext = null;
        }
    }
}
