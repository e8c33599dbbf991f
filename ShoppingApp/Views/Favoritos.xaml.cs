/*
 * Shows the user's favourite products and lets the user reorder them by dragging. Each time the
 * page appears, a queued block awaits the static favourites query, except right after a login,
 * when it only clears the shared login flag. It then points the shared search list at
 * AllArticulos.objArt and binds a new view model built around the list view. Dropping a dragged
 * row at a different position sends the user code, the product and the one-based old and new
 * positions to getNuevoOrden.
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
    public partial class Favoritos : ContentPage
    {
        public Favoritos()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (AllArticulos.isLogin == false)
                {
                    await FavoritosViewModel.getQueryFavoritos();
                }
                else
                {
                    AllArticulos.isLogin = false;
                }
                AllArticulos.objSearch = AllArticulos.objArt;
                var VM = new FavoritosViewModel(ListViewFavoritos);
                BindingContext = VM;
            });
            // The queued block is not awaited, so this cart check may run before the favourites
            // query has finished.
            FavoritosViewModel.ComprobarCarrito();
        }

        private void ListViewFavoritos_ItemDragging(object sender, ItemDraggingEventArgs e)
        {
            Articulos arti;
            int inicial = 0;
            int final = 0;
            if (e.Action == DragAction.Drop)
            {
                inicial = e.OldIndex;
                final = e.NewIndex;
                // The list view gives zero-based indexes and one is added to each: dragging the
                // first row onto the third sends 1 and 3.
                inicial = inicial + 1;
                final = final + 1;
                arti = (Articulos)e.ItemData;
                // A row dropped back where it started sends no reorder request.
                if (inicial != final)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await FavoritosViewModel.getNuevoOrden(ActiveUser.user.Codigo, arti.Articulo, inicial, final);
                    });
                }
            }
        }

    }
}
