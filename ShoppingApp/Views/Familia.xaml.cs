/*
 * Loads product groups when the page appears and shows them in ListViewFamilias. OnAppearing
 * chooses one of four branches from IPClient.GranFamilias and the static granfam flag. In most
 * branches it awaits a query through FamiliaViewModel, rebuilds AllArticulos.objSearch from the
 * loaded groups, and binds a new FamiliaViewModel. OnDisappearing cancels the token source whose
 * token those queries received and clears the binding. State is shared through static members of
 * AllArticulos and through granfam.
 */
using ModelsDORVIVIO.Models;
using ShoppingApp.Controls;
using ShoppingApp.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Familia : ContentPage
    {
        /// <summary>
        /// Taken from source on each appearance and passed to the queries, so cancelling source in
        /// OnDisappearing signals those calls.
        /// </summary>
        private System.Threading.CancellationToken token;
        /// <summary>
        /// Static, so every Familia page sees the same value; together with IPClient.GranFamilias
        /// it picks the branch in OnAppearing.
        /// </summary>
        public static bool granfam = false;
        CancellationTokenSource source = new CancellationTokenSource();

        public Familia()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AllArticulos.notLimit = false;
            // Read before the queries start so each awaited call gets this instance's token.
            token = source.Token;

            // Queued on the main thread, so the list and binding changes happen on the UI thread;
            // OnAppearing returns before the loading finishes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // For example, GranFamilias true and granfam false loads grand families, and
                    // each becomes an entry tagged "g" whose Articulo is its Gfamilia code.
                    if (IPClient.GranFamilias && granfam == false)
                    {
                        await FamiliaViewModel.getQueryGranFamilia(token);
                        // objSearch gets a new list after the await, filled from objGranFam, so it
                        // holds only the groups from this load and a product list it was shared
                        // with stays as it was.
                        AllArticulos.objSearch = new ObservableCollection<ModelsDORVIVIO.Models.Articulos>();
                        foreach (ModelsDORVIVIO.Models.GranFamilia fam in AllArticulos.objGranFam)
                        {
                            AllArticulos.objSearch.Add(new ModelsDORVIVIO.Models.Articulos()
                            {
                                Nombre = fam.Texto,
                                Imagen = null,
                                ClaveSearch = "g",
                                Articulo = fam.Gfamilia
                            });
                        }
                        FamiliaViewModel VM = new FamiliaViewModel(ListViewFamilias);
                        this.BindingContext = VM;
                    }
                    else if (!IPClient.GranFamilias && granfam == false)
                    {
                        // Family entries are tagged "s" and carry the Familias code in Articulo,
                        // unlike the "g" entries of the branch above.
                        await FamiliaViewModel.getQueryFamilia(token);
                        AllArticulos.objSearch = new ObservableCollection<ModelsDORVIVIO.Models.Articulos>();
                        foreach (ModelsDORVIVIO.Models.Familias fam in AllArticulos.objFam)
                        {
                            AllArticulos.objSearch.Add(new ModelsDORVIVIO.Models.Articulos()
                            {
                                Nombre = fam.Texto,
                                Imagen = null,
                                ClaveSearch = "s",
                                Articulo = fam.Familia
                            });
                        }
                        FamiliaViewModel VM = new FamiliaViewModel(ListViewFamilias);
                        this.BindingContext = VM;
                    }else if (!IPClient.GranFamilias && granfam == true)
                    {
                        await FamiliaViewModel.getQueryFamilia(token);
                        AllArticulos.objSearch = new ObservableCollection<ModelsDORVIVIO.Models.Articulos>();
                        foreach (ModelsDORVIVIO.Models.Familias fam in AllArticulos.objFam)
                        {
                            AllArticulos.objSearch.Add(new ModelsDORVIVIO.Models.Articulos()
                            {
                                Nombre = fam.Texto,
                                Imagen = null,
                                ClaveSearch = "s",
                                Articulo = fam.Familia
                            });
                        }
                        FamiliaViewModel VM = new FamiliaViewModel(ListViewFamilias);
                        this.BindingContext = VM;
                    }else if (IPClient.GranFamilias && granfam == true)
                    {
                        AllArticulos.objSearch = new ObservableCollection<ModelsDORVIVIO.Models.Articulos>();
                        foreach (ModelsDORVIVIO.Models.Familias fam in AllArticulos.objFam)
                        {
                            AllArticulos.objSearch.Add(new ModelsDORVIVIO.Models.Articulos()
                            {
                                Nombre = fam.Texto,
                                Imagen = null,
                                ClaveSearch = "s",
                                Articulo = fam.Familia
                            });
                        }
                        FamiliaViewModel VM = new FamiliaViewModel(ListViewFamilias);
                        this.BindingContext = VM;
                    }
                }
                catch (System.Reflection.TargetInvocationException ex)
                {
                    // Shows both the message and the stack trace in the alert.
                    await App.Current.MainPage.DisplayAlert("Error", ex.Message + "----------" + ex.StackTrace, "OK");
                }
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (source != null)
            {
                // Signals the token handed to any query still running from OnAppearing.
                source.Cancel();
            }
            // Drops the view model so the page no longer holds the list's bound data.
            this.BindingContext = null;

        }
    }
}
