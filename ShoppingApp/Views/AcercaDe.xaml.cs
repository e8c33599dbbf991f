/*
 * Code-behind for a content page that only loads its XAML layout.
 */
using Xamarin.Forms;

namespace ShoppingApp.Views
{
    public partial class AcercaDe : ContentPage
    {
        public AcercaDe()
        {
            InitializeComponent();
        }
    }
}
