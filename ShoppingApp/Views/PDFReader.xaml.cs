/*
 * Gives the PDF page a new view model each time it appears and removes it when the page
 * disappears.
 */
using Syncfusion.SfPdfViewer.XForms;
using ShoppingApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PDFReader : ContentPage
    {
        public PDFReader()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var VM = new PDFReaderViewModel();
            BindingContext = VM;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the context drops the bindings, so the next appearance starts from a new
            // view model.
            BindingContext = null;
        }
    }
}
