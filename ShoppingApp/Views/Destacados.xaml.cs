using System;
using System.Threading;

using ShoppingApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ShoppingApp.Controls;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Destacados : ContentPage
    {
        CancellationToken token;
        /// <summary>
        /// A new source on each appearance; OnDisappearing cancels it, so a fetch still running
        /// then does not rebind the page.
        /// </summary>
        CancellationTokenSource source = new CancellationTokenSource();

        public Destacados()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AllArticulos.notLimit = false;
            source = new CancellationTokenSource();
            token = source.Token;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A fresh login skips one refresh; clearing the flag makes the next appearance
                // fetch again.
                if (!AllArticulos.isLogin)
                {
                    await DestacadosViewModel.getQueryDestacados();
                }
                else
                {
                    AllArticulos.isLogin = false;

                }
                // Runs only after the fetch completes, or at once when it was skipped, and only
                // while the page is still shown.
                if (token.IsCancellationRequested)
                {
                    return;
                }
                DestacadosViewModel.ComprobarCarrito();
                AllArticulos.objSearch = AllArticulos.objDest;
                BindingContext = new DestacadosViewModel(ListViewDestacados);
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (source != null)
            {
                source.Cancel();
            }

            // OnAppearing builds a new view model each time.
            BindingContext = null;
        }
    }
}
