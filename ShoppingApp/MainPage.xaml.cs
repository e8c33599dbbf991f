using ShoppingApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp
{
    /// <summary>
    /// Login page; LoginViewModel works on its entries, check box and error label.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel(txtUser, lblError, txtPass, switchRecordad);
        }
    }
}
