/*
 * Each time this page appears, it swaps the shared AllArticulos.objSearch for a new empty
 * collection and only then binds a freshly built CBLectorViewModel, so the view model is created
 * after the reset.
 */
using System.Collections.ObjectModel;
using ModelsDORVIVIO.Models;
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class CBLector : ContentPage
    {
        public CBLector()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AllArticulos.objSearch = new ObservableCollection<Articulos>();
            BindingContext = new CBLectorViewModel();
        }
    }
}
