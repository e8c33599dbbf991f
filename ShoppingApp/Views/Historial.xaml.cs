using Syncfusion.ListView.XForms;
using System;
using System.Collections.ObjectModel;
using ShoppingApp.ViewModels;
using ShoppingApp.Controls;
using ModelsDORVIVIO.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Historial : ContentPage
    {
        public Historial()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set before the queued work, so it is already true when the view model is built.
            AllArticulos.notLimit = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Right after login the query is skipped once and the flag is reset.
                if (AllArticulos.isLogin == false)
                {
                    await HistoricosViewModel.getQueryHistorico();
                }
                else
                {
                    AllArticulos.isLogin = false;
                }

                // The search list is rebuilt as a new list from the history, carrying only name,
                // image and product code, so a product list it was shared with stays as it was.
                AllArticulos.objSearch = new ObservableCollection<Articulos>();
                foreach (ArticuloHistorico historico in AllArticulos.objHist)
                {
                    AllArticulos.objSearch.Add(new Articulos() { Nombre = historico.Nombre, Imagen = historico.Imagen, Articulo = historico.Articulo });
                }
                var VM = new HistoricosViewModel(listViewHistoricos);
                BindingContext = VM;
            });
        }

    }
}
