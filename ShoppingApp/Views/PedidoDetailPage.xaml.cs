/*
 * Shows the lines of one order. On every appearance it awaits the static line query, with no
 * login-flag check, and only then binds a new view model to the list view.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ShoppingApp.ViewModels;
using ModelsDORVIVIO.Models;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PedidoDetailPage : ContentPage
    {
        public PedidoDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PedidoDetailPageViewModel.GetQueryLineas();
                var VM = new PedidoDetailPageViewModel(ListViewLineas);
                BindingContext = VM;
            });
        }

        /// <summary>
        /// Clears the binding so the page holds no view model while it is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            BindingContext = null;
        }
    }
}
