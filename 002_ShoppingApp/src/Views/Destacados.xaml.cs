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
        /// One source per page instance; once OnDisappearing cancels it, it stays cancelled on
        /// later appearances.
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
                // Runs only after the fetch completes, or at once when it was skipped.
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
