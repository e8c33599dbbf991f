/*
 * Shell for the featured-items menu. It registers the "Carrito" route to the Carrito page and
 * handles hardware back. When the current section is deeper than its root, back pops one page. At
 * the root an action sheet offers logging out, which returns to a new MainPage, or exiting, which
 * kills the process.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ShoppingApp.Views;
using ShoppingApp.ViewModels;

using System.Linq;
using ShoppingApp.Controls;

namespace ShoppingApp
{
    public partial class MenuInicioDestacados : Xamarin.Forms.Shell
    {
        /// <summary>
        /// Returns the same dictionary instance. Anything added later is not registered, since
        /// routes are passed to Routing.RegisterRoute only during construction.
        /// </summary>
        public Dictionary<string, System.Type> Routes { get { return routes; } }
        private Dictionary<string, System.Type> routes = new Dictionary<string, System.Type>();

        public MenuInicioDestacados()
        {
            InitializeComponent();
            RegisterRoutes();

        }

        private void OnNavigated(object sender, ShellNavigatedEventArgs e)
        {
        }

        private void OnNavigating(object sender, ShellNavigatingEventArgs e)
        {
            
        }

        /// <summary>
        /// Adds the "Carrito" route and registers each dictionary entry with Shell routing.
        /// </summary>
        private void RegisterRoutes()
        {
            routes.Add("Carrito", typeof(Carrito));

            foreach (var item in routes)
            {
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Stack of the current section; one entry means the user is at its root page.
            var stack = Shell.Current.CurrentItem.CurrentItem.Stack;

            bool navigationSucces = true;

            if (stack.Count() == 1)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Acts only on "Cerrar sesión" or "Salir"; "Cancelar" or any other result
                    // leaves everything unchanged.
                    string choice = await DisplayActionSheet("Desea salir?", "Salir de la applicacion o cerrar sesión?", "Cancelar", "Cerrar sesión", "Salir");

                    if (choice == "Cerrar sesión")
                    {
                        // The base back handling is used only when the app's MainPage is a
                        // MainPage and the shell's stack holds a non-null page.
                        if (Application.Current.MainPage.GetType() == typeof(MainPage)
                            && Shell.Current.Navigation.NavigationStack.Where(x => x != null).Any())
                        {
                            navigationSucces = base.OnBackButtonPressed();
                        }
                        else
                        {
                            // Logging out drops this shell and restarts from a new MainPage inside
                            // a NavigationPage.
                            Application.Current.MainPage = new NavigationPage(new MainPage());
                            navigationSucces = true;
                        }

                    }
                    else if (choice == "Salir")
                    {
                        if (Application.Current.MainPage.GetType() == typeof(MainPage)
                            && Shell.Current.Navigation.NavigationStack.Where(x => x != null).Any())
                        {
                            navigationSucces = base.OnBackButtonPressed();
                        }
                        else
                        {
                            // Exiting ends the process immediately.
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                            navigationSucces = true;
                        }
                    }

                });
            }
            else
            {
                // The pop is queued on the UI thread, so the page is removed after this method
                // returns.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Shell.Current.Navigation.PopAsync();
                });
                navigationSucces = true;
            }

            // The flag starts true and the queued work runs later, so true is returned every time
            // and the platform never applies its own back action.
            return navigationSucces;
        }
    }
}
