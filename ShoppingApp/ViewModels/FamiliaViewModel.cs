/*
 * Drives a two-level category browser: optional top-level groups in AllArticulos.objGranFam and
 * groups in AllArticulos.objFam, each drilled into by fetching from the web API into those static
 * collections and pushing a new page. The static flag Familia.granfam carries the chosen level
 * between page instances: irFamilias sets it before pushing a new Familia page, whose view model
 * then shows objFam and clears it. Choosing a group fetches its articles into objCat and opens
 * Catalogo. The constructor also shows the cart count from CarritoLista.carro and wires the
 * command that opens Carrito.
 */
using ModelsDORVIVIO.Models;
using ModelsDORVIVIO.Utils;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Catalogo = ShoppingApp.Views.Catalogo;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ShoppingApp.ViewModels
{
    class FamiliaViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Its IsEnabled is turned off while a fetch and navigation triggered from a row are
        /// running, and turned back on in every branch afterwards.
        /// </summary>
        private ListView ListViewFamilias;
        public event PropertyChangedEventHandler PropertyChanged;
        public Command verProducto { get; set; }
        public Command irAlCarro { get; set; }
        public string _cantCarrito { get; set; }
        /// <summary>
        /// Number of items in CarritoLista.carro as text; the constructor raises the change under
        /// this name itself right after setting it.
        /// </summary>
        public string cantCarrito
        {
            get
            {
                return _cantCarrito;
            }

            set
            {
                _cantCarrito = value;

                OnPropertyChanged("cantCarritoa");
            }
        }

        public bool _hayItems { get; set; }
        public bool hayItems
        {
            get
            {
                return _hayItems;
            }

            set
            {
                _hayItems = value;
                OnPropertyChanged("hayItems");
            }
        }
        public bool _hayNotItems { get; set; }
        public bool hayNotItems
        {
            get
            {
                return _hayNotItems;
            }

            set
            {
                _hayNotItems = value;
                OnPropertyChanged("hayNotItems");
            }
        }
        public FamiliaViewModel(ListView ListViewFamilias)
        {
            // Resets the shared catalogue position each time this page's view model is built.
            CarritoLista.LastItemCatalogo = 0;

            this.ListViewFamilias = ListViewFamilias;
            this.ListViewFamilias.IsEnabled = false;
            this.ListViewFamilias.IsEnabled = true;
            irAlCarro = new Command(irCarro);
            cantCarrito = CarritoLista.carro.Count().ToString();
            OnPropertyChanged("cantCarrito");
            // Picks the list to show. With GranFamilias false, objFam is shown. With it true and
            // granfam false, the top-level objGranFam is shown. With it true and granfam true (set
            // by irFamilias), objFam is shown. For example, a Familia page pushed from irFamilias
            // lands in the third case.
            if (IPClient.GranFamilias == true)
            {
                if (ShoppingApp.Views.Familia.granfam == false)
                {
                    if (AllArticulos.objGranFam.Count == 0)
                    {
                        hayItems = false;
                        OnPropertyChanged("hayItems");
                        hayNotItems = true;
                        OnPropertyChanged("hayNotItems");
                    }
                    else
                    {
                        hayItems = true;
                        OnPropertyChanged("hayItems");
                        hayNotItems = false;
                        OnPropertyChanged("hayNotItems");
                        cargarGranFamilia();
                    }
                }
                else
                {
                    if (AllArticulos.objFam.Count == 0)
                    {
                        hayItems = false;
                        OnPropertyChanged("hayItems");
                        hayNotItems = true;
                        OnPropertyChanged("hayNotItems");
                    }
                    else
                    {
                        // The flag is cleared only when objFam has rows, so a later Familia page
                        // built from scratch shows top-level groups again; with an empty objFam it
                        // stays true.
                        ShoppingApp.Views.Familia.granfam = false;
                        hayItems = true;
                        OnPropertyChanged("hayItems");
                        hayNotItems = false;
                        OnPropertyChanged("hayNotItems");
                        cargarFamilia();
                    }

                }

            }
            else
            {
                if (AllArticulos.objFam.Count == 0)
                {
                    hayItems = false;
                    OnPropertyChanged("hayItems");
                    hayNotItems = true;
                    OnPropertyChanged("hayNotItems");
                }
                else
                {
                    hayItems = true;
                    OnPropertyChanged("hayItems");
                    hayNotItems = false;
                    OnPropertyChanged("hayNotItems");
                    cargarFamilia();
                }
            }
            this.ListViewFamilias.IsEnabled = true;

        }
        /// <summary>
        /// Gives each top-level group the handler that drills into its groups, and sets its row
        /// flags opposite to the ones cargarFamilia sets. The OnPropertyChanged calls here are
        /// raised on this view model, not on the items.
        /// </summary>
        private void cargarGranFamilia()
        {
            foreach (GranFamilia granFamilia in AllArticulos.objGranFam)
            {
                granFamilia.VerFamilias = new Command(irFamilias);
                granFamilia.hayGranFamilias = true;
                OnPropertyChanged("hayGranFamilias");
                granFamilia.hayNotGranFamilias = false;
                OnPropertyChanged("hayNotGranFamilias");
            }
            UIHandler.RunOnUI(() =>
            {
                ListViewFamilias.BeginRefresh();
                ListViewFamilias.ItemsSource = null;
                ListViewFamilias.ItemsSource = AllArticulos.objGranFam;
                ListViewFamilias.EndRefresh();
            });

        }
        /// <summary>
        /// The list is disabled at once, before the queued main-thread work runs. An empty result
        /// and a failed request both show the same alert. Only a non-empty objFam sets granfam and
        /// pushes a new Familia page, whose constructor then takes the objFam branch.
        /// </summary>
        private void irFamilias(Object obj)
        {
            ListViewFamilias.IsEnabled = false;
            GranFamilia granFamilia = (GranFamilia)obj;
            Device.BeginInvokeOnMainThread(async () =>
            {
                ListViewFamilias.BeginRefresh();
                if (await getQueryFamiliaNum(granFamilia.Gfamilia))
                {
                    if (AllArticulos.objFam.Count == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Info", "La categoria esta vacia", "Vale");
                        ListViewFamilias.IsEnabled = true;
                    }
                    else
                    {
                        ShoppingApp.Views.Familia.granfam = true;
                        await Application.Current.MainPage.Navigation.PushAsync(new Familia());

                        ListViewFamilias.IsEnabled = true;

                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "La categoria esta vacia", "Vale");
                    ListViewFamilias.IsEnabled = true;
                }
                ListViewFamilias.EndRefresh();

            });

        }
        /// <summary>
        /// Replaces objFam with the groups under the given top-level group and returns true only on
        /// a success status. Any other status returns false without an alert and leaves objFam as
        /// it was. An exception shows an alert and returns false.
        /// </summary>
        public static async Task<bool> getQueryFamiliaNum(int gfamilia)
        {
            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Familia/GranFamilia?gfamilia=" + gfamilia);
                if (response.IsSuccessStatusCode)
                {
                    var serializedObject = await response.Content.ReadAsStringAsync();
                    AllArticulos.objFam = new ObservableCollection<Familias>();
                    AllArticulos.objFam = JsonConvert.DeserializeObject<ObservableCollection<Familias>>(serializedObject);
                    return true;
                }
                return false;
              }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                return false;
            }

        }
        /// <summary>
        /// Same pattern for the whole top-level list: no query parameters, and objGranFam is only
        /// replaced on a success status. Errors show an alert and the task completes normally.
        /// </summary>
        public static async Task getQueryGranFamilia(CancellationToken Token)
        {

            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/GranFamilia");

                if (response.IsSuccessStatusCode)
                {
                    var serializedObject = await response.Content.ReadAsStringAsync();
                    AllArticulos.objGranFam = new ObservableCollection<GranFamilia>();
                    AllArticulos.objGranFam = JsonConvert.DeserializeObject<ObservableCollection<GranFamilia>>(serializedObject);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
        }
        /// <summary>
        /// Gives each group the handler that opens its articles, and sets its row flags opposite to
        /// those of top-level rows.
        /// </summary>
        private void cargarFamilia()
        {
            foreach (Familias familia in AllArticulos.objFam)
            {
                familia.verProductos = new Command(irCategoria);
                familia.hayGranFamilias = false;
                OnPropertyChanged("hayGranFamilias");
                familia.hayNotGranFamilias = true;
                OnPropertyChanged("hayNotGranFamilias");
            }
            UIHandler.RunOnUI(() =>
            {
                ListViewFamilias.BeginRefresh();
                ListViewFamilias.ItemsSource = null;
                ListViewFamilias.ItemsSource = AllArticulos.objFam;
                ListViewFamilias.EndRefresh();
            });
        }
        /// <summary>
        /// Fetches every group without a filter; on success objFam is replaced, otherwise it keeps
        /// its previous contents.
        /// </summary>
        public static async Task getQueryFamilia(CancellationToken Token)
        {

            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Familia");

                if (response.IsSuccessStatusCode)
                {
                    var serializedObject = await response.Content.ReadAsStringAsync();
                    AllArticulos.objFam = new ObservableCollection<Familias>();
                    AllArticulos.objFam = JsonConvert.DeserializeObject<ObservableCollection<Familias>>(serializedObject);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
        }
        /// <summary>
        /// Loads the chosen group's articles into objCat. An empty list or a false result shows an
        /// alert and re-enables the list. Otherwise granfam is set to true and a Catalogo page is
        /// pushed.
        /// </summary>
        private void irCategoria(Object obj)
        {
            ListViewFamilias.IsEnabled = false;
            Familias familia = (Familias)obj;
            Device.BeginInvokeOnMainThread(async () =>
            {
                ListViewFamilias.BeginRefresh();

                if (await getQueryCatalogo(familia.Familia))
                {
                    if (AllArticulos.objCat.Count == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Info", "La categoria esta vacia", "Vale");
                        ListViewFamilias.IsEnabled = true;
                    }
                    else
                    {
                        ShoppingApp.Views.Familia.granfam = true;
                        await Application.Current.MainPage.Navigation.PushAsync(new Catalogo());
                        ListViewFamilias.IsEnabled = true;

                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "La categoria esta vacia", "Vale");
                    ListViewFamilias.IsEnabled = true;
                }
                ListViewFamilias.EndRefresh();

            });

        }
        /// <summary>
        /// Pushes the cart page without awaiting it and without the busy flag, so repeated taps can
        /// push it more than once.
        /// </summary>
        private void irCarro()
        {
            Application.Current.MainPage.Navigation.PushAsync(new Carrito());

        }
        /// <summary>
        /// Requests the articles of group idFam for ActiveUser.user.Codigo and prepares their image
        /// fields. Returns true only when the request succeeded and every article was processed. A
        /// non-success status shows an alert and returns false. Any exception outside the
        /// per-article catch returns false with no alert.
        /// </summary>
        public static async Task<bool> getQueryCatalogo(int idFam)
        {

            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/ArtFam?id=" + ActiveUser.user.Codigo + "&idFam=" + idFam);

                if (response.IsSuccessStatusCode)
                {
                    var serializedObject = await response.Content.ReadAsStringAsync();
                    // Clear empties the previous collection instance, so anything still bound to
                    // it sees it emptied before the new collection is assigned.
                    AllArticulos.objCat.Clear();
                    AllArticulos.objCat = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(serializedObject);
                    foreach (Articulos a in AllArticulos.objCat)
                    {
                        try
                        {
                            #region configuracionImg
                            a.isAPI = true;
                            a.Cant = a.Cant;
                            // A null Imagen and an empty one both count as having no image; they
                            // differ only in ImagenFormat being null or empty. For example, an
                            // empty Imagen gives ImagenFormat empty, hasNotImage true and hasImage
                            // false.
                            if (a.Imagen == null)
                            {
                                a.ImagenFormat = null;
                                a.hasNotImage = true;
                                a.hasImage = false;
                            }
                            else if (a.Imagen == "")
                            {
                                a.ImagenFormat = a.Imagen;
                                a.hasNotImage = true;
                                a.hasImage = false;
                            }
                            else
                            {
                                a.ImagenFormat = a.Imagen;
                                a.hasNotImage = false;
                                a.hasImage = true;
                            }
                            #endregion

                        }
                        catch (NullReferenceException ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                            return false;
                        }
                    }
                    return true;
                }
                await Application.Current.MainPage.DisplayAlert("Info", "No se puede acceder a la categoria", "Vale");
                return false;


            }
            catch (Exception)
            {
                return false;
            }

        }
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Raises PropertyChanged with the given name; the null-conditional call does nothing when
        /// there are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
