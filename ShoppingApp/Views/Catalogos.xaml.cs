/*
 * Clears the shared notLimit flag that Catalogo sets to true, then runs the static catalog query
 * on the main thread and binds a new view model only after it completes.
 */
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;
using System;
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class Catalogos : ContentPage
    {
        public Catalogos()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AllArticulos.notLimit = false;
            // OnAppearing returns before the query finishes, and the previous binding context
            // remains until the lambda resumes.
            Device.BeginInvokeOnMainThread(async() => {
                await CatalogosViewModel.getQueryCatalogos();
                BindingContext = new CatalogosViewModel(ListViewCatalogos);
            });
        }
    }
}
