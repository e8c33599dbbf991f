/*
 * Shows new products. Each time the page appears, notLimit is set to false, and a queued block
 * awaits the novelties query unless a login has just happened, in which case it only clears the
 * login flag. It then checks the cart, points the shared search list at AllArticulos.objNov and
 * binds a new view model to the list view.
 */
using System;
using ShoppingApp.ViewModels;
using ShoppingApp.Controls;
using Syncfusion.ListView.XForms;
using ModelsDORVIVIO.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Novedades : ContentPage
    {
        public Novedades()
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
                    await NovedadesViewModel.getQueryNovedades();
                }
                else
                {
                    AllArticulos.isLogin = false;
                }
                // Unlike on the favourites and offers pages, the cart check runs inside the block,
                // after the query.
                NovedadesViewModel.ComprobarCarrito();
                AllArticulos.objSearch = AllArticulos.objNov;
                var VM = new NovedadesViewModel(ListViewNovedades);
                BindingContext = VM;
            });
        }
    }
}
