/*
 * Registers the Carrito page as a Shell route and handles the hardware back button for this menu.
 * InitializeComponent builds the XAML content before RegisterRoutes runs. When the current section
 * shows only its root page, a dialog offers logging out or leaving the app. Otherwise the top page
 * is popped. Both actions are scheduled with Device.BeginInvokeOnMainThread.
 */
using ShoppingApp.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp
{
    public partial class MenuInicioOferDestFav : Shell
    {
        /// <summary>
        /// Gives callers the live dictionary; anything they add later is not registered, because
        /// registration happens only in the constructor.
        /// </summary>
        public Dictionary<string, Type> Routes { get { return routes; } }
        private Dictionary<string, Type> routes = new Dictionary<string, Type>();
        public MenuInicioOferDestFav()
        {
            InitializeComponent();
            RegisterRoutes();
        }
        void OnNavigated(object sender, ShellNavigatedEventArgs e)
        {
        }
        void OnNavigating(object sender, ShellNavigatingEventArgs e)
        {
        }
        void RegisterRoutes()
        {
            // Routing.RegisterRoute is global, so the route name "Carrito" can be navigated to
            // from anywhere in the app once this Shell has been built.
            routes.Add("Carrito", typeof(Carrito));
            foreach (var route in routes)
                Routing.RegisterRoute(route.Key, route.Value);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            var stack = Shell.Current.CurrentItem.CurrentItem.Stack;
            bool ret = true;

            // A count of 1 means the section is at its root, so there is nothing to pop and the
            // exit dialog is offered instead.
            if (stack.Count() == 1)
            {
                // The lambda awaits the dialog before it touches ret, so this method always
                // returns true before the user answers.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string response = await DisplayActionSheet("Desea salir?", "Salir de la applicacion o cerrar sesión?", "Cancelar", "Cerrar sesión", "Salir");

                    if (response == "Cerrar sesión")
                    {
                        // Shell stacks hold the root as a null entry, so after the nulls are
                        // filtered out, Any() is true only when pages are pushed above the root.
                        if (Application.Current.MainPage.GetType() == typeof(MainPage) && Shell.Current.Navigation.NavigationStack.Where(x => x != null).Any())
                        {
                            ret = base.OnBackButtonPressed();

                        }
                        else
                        {
                            // Logging out makes a fresh MainPage the application's root page, as at the
                            // start, so the back button cannot return to the Shell.
                            Application.Current.MainPage = new NavigationPage(new MainPage());
                            ret = true;
                        }
                    }
                    else if (response == "Salir")
                    {
                        if (Application.Current.MainPage.GetType() == typeof(MainPage) && Shell.Current.Navigation.NavigationStack.Where(x => x != null).Any())
                        {
                            ret = base.OnBackButtonPressed();

                        }
                        else
                        {
                            // A phone has no main window to close: ending the process exits the app.
                            Process.GetCurrentProcess().Kill();

                            ret = true;
                        }
                    }
                });
                return ret;
            }
            // Pops the section's top page later on the main thread, while true is returned at once
            // so the platform does no back navigation of its own.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Shell.Current.Navigation.PopAsync();
            });
            return true;
        }


    }
}
