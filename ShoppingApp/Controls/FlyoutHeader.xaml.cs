/*
 * Flyout header view; after InitializeComponent creates imgApp, it loads the image file named by
 * Estilos.Logo plus ".png".
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Controls
{
    public partial class FlyoutHeader : ContentView
    {
        public FlyoutHeader()
        {
            InitializeComponent();

            imgApp.Source = ImageSource.FromFile(Estilos.Logo + ".png");

        }
    }
}
