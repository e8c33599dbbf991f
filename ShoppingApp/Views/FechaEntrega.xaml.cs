/*
 * Binds a delivery-date view model that is given the combo box and the date picker; for one
 * installation id it swaps the visible controls so that only the date picker is shown.
 */
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FechaEntrega : ContentPage
    {
        public FechaEntrega()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var VM = new FechaEntregaViewModel(comboFecha, pickerFecha);
            BindingContext = VM;

            // Other installations keep the visibility set in the XAML.
            if (IPClient.IDinstalacion == "60214")
            {
                stackFecha.IsVisible = true;
                labelFecha.IsVisible = false;
                comboFecha.IsVisible = false;

                pickerFecha.IsVisible = true;
                pickerFecha.IsEnabled = true;
                // Selects the combo's second entry and focuses the picker, so the date is entered
                // through the picker.
                comboFecha.SelectedIndex = 1;
                pickerFecha.Focus();
            }
        }
    }
}
