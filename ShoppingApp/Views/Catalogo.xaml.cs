/*
 * On appearing, this page sets the shared notLimit flag and points objSearch at the same object as
 * objCat before binding a new view model.
 */
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class Catalogo : ContentPage
    {
        public Catalogo()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AllArticulos.notLimit = true;
            AllArticulos.objSearch = AllArticulos.objCat;
            BindingContext = new CatalogoViewModel(ListViewCatalogo);
            // Runs after BindingContext is assigned, so the new view model already exists when the
            // check happens.
            CatalogoViewModel.ComprobarCarrito();
        }
    }
}
