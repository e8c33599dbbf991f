/*
 * Binds a fresh history-list view model, given the list view, each time the page appears, and
 * loads no data itself.
 */
using ShoppingApp.ViewModels;
using Syncfusion.ListView.XForms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaHistoricos : ContentPage
    {
        public ListaHistoricos()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var VM = new ListaHistoricosViewModel(listViewHistoricos);
            BindingContext = VM;
        }
    }
}
