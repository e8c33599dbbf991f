/*
 * A Shell that maps the route "Carrito" to the cart view and takes control of the hardware back
 * button. The constructor creates the XAML content and then registers each route dictionary entry
 * with the static Shell routing table. When the active section is at its root page, back shows a
 * logout-or-exit dialog; otherwise it pops the top page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuInicioNovFav : Shell
    {
        /// <summary>
        /// Exposes the actual dictionary, not a snapshot; later entries are never passed to
        /// Routing.
        /// </summary>
        public Dictionary<string, Type> Routes
        {
            get { return routes; }
        }

        private Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public MenuInicioNovFav()
        {
            InitializeComponent();
            this.RegisterRoutes();
        }

        private void OnNavigated(object sender, ShellNavigatedEventArgs e)
        {

        }

        private void OnNavigating(object sender, ShellNavigatingEventArgs e)
        {

        }

        private void RegisterRoutes()
        {
            // Links the route name to the page type Routing instantiates on navigation.
            routes.Add("Carrito", typeof(Views.Carrito));

            foreach (var item in routes)
            {
                // Registration goes to the app-wide table, not to this shell alone.
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Current section's page stack inside the current shell item; the first element is its
            // root.
            IReadOnlyList<Page> stack = Shell.Current.CurrentItem.CurrentItem.Stack;
            bool ret = true;
            // At the root there is no page to pop, so the user is offered logout or exit.
            if (stack.Count() == 1)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    // Awaits the selected button text or null; only "Cerrar sesión" and "Salir"
                    // lead anywhere.
                    var salida = await DisplayActionSheet("Desea salir?", "Salir de la applicacion o cerrar sesión?", "Cancelar", "Cerrar sesión", "Salir");


                    if (salida == "Cerrar sesión")
                    {
                        if (Application.Current.MainPage.GetType() == typeof(MainPage))
                        {
                            // Only non-null entries count as pushed pages.
                            if (Shell.Current.Navigation.NavigationStack.Where(x => x != null).Any())
                            {
                                ret = base.OnBackButtonPressed();
                            }
                            else
                            {
                                // Sets a fresh NavigationPage around a new MainPage as the app
                                // root, replacing this shell.
                                Application.Current.MainPage = new NavigationPage(new MainPage());
                                ret = true;
                            }
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new MainPage());
                            ret = true;
                        }
                    }
                    else if (salida == "Salir")
                    {
                        if (Application.Current.MainPage.GetType() == typeof(MainPage))
                        {
                            if (Shell.Current.Navigation.NavigationStack.Where(x => x != null).Any())
                            {
                                ret = base.OnBackButtonPressed();
                            }
                            else
                            {
                                // Terminates the process immediately.
                                System.Diagnostics.Process.GetCurrentProcess().Kill();
                                ret = true;
                            }
                        }
                        else
                        {
                            System.Diagnostics.Process.GetCurrentProcess().Kill();
                            ret = true;
                        }
                    }
                });

                // ret is assigned only after the awaited dialog, so the true set earlier is
                // returned and the press is consumed.
                return ret;
            }
            else
            {
                // Pops one page, e.g. root plus Carrito leaves root; true stops the platform's
                // default back action.
                Device.BeginInvokeOnMainThread(async () => {
                    await Shell.Current.Navigation.PopAsync();
                });
                return true;
            }
        }
    }

}
