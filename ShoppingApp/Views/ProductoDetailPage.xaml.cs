/*
 * Binds a new product-detail view model each time the page appears; the view model gets no
 * controls, and the page runs no query.
 */
using ShoppingApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductoDetailPage : ContentPage
    {
        public ProductoDetailPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var VM = new ProductoDetailPageViewModel();
            BindingContext = VM;
        }
    }
}
