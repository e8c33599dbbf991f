/*
 * Shows offers, following the same steps as the favourites page: notLimit is set to false, the
 * offers query is awaited unless a login has just happened, and a view model is bound to the list
 * view.
 */
using Syncfusion.ListView.XForms;
using System;
using ShoppingApp.ViewModels;
using ShoppingApp.Controls;
using ModelsDORVIVIO.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ofertas : ContentPage
    {
        public Ofertas()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AllArticulos.notLimit = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (AllArticulos.isLogin == false)
                {
                    await OfertasViewModel.getQueryOfertas();
                }
                else
                {
                    AllArticulos.isLogin = false;
                }
                // Search works on AllArticulos.objArt here, not on a list of offers.
                AllArticulos.objSearch = AllArticulos.objArt;
                var VM = new OfertasViewModel(ListViewOfertas);
                BindingContext = VM;
            });
            // Runs without waiting for the queued block, as on the favourites page.
            OfertasViewModel.ComprobarCarrito();
        }

    }
}
