/*
 * Runs the startup loading step and picks the app's start page. Constructing the view model starts
 * the work. It fetches the parameter record from the API into IPClient.CatVisibles, then reads
 * four visibility flags on IPClient. Those flags choose which start menu to show and which static
 * query preloads its data. Finally it replaces Application.Current.MainPage. Progress is reported
 * through valorProgreso: 0.1 when the work starts, 0.9 once the data for the chosen page is in,
 * and 1.0 at the end.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ShoppingApp.Controls;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ModelsDORVIVIO.Models;

namespace ShoppingApp.ViewModels
{
    class LoadingViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Backing store for valorProgreso; assigning it directly changes the value without raising
        /// PropertyChanged, so bound progress bars only move when valorProgreso itself is set.
        /// </summary>
        public double _valorProgreso { get; set; }
        /// <summary>
        /// Progress fraction between 0.0 and 1.0; each set raises PropertyChanged with this
        /// property's name.
        /// </summary>
        public double valorProgreso
        {
            get => _valorProgreso;
            set
            {
                _valorProgreso = value;
                NotifyPropertyChanged("valorProgreso");
            }
        }

        public LoadingViewModel()
        {
            valorProgreso = 0.0;
            // Starting the load here means creating the view model is enough to kick it off; the
            // constructor does not wait for the fetch or the page swap.
            CargarDatos();
        }

        private void CargarDatos()
        {
            // Sets AllArticulos.isLogin before any query runs; every branch below sets it again
            // just before swapping the page.
            AllArticulos.isLogin = true;
            this.valorProgreso = 0.1;
            // The body runs on the UI thread because it ends by replacing
            // Application.Current.MainPage.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // Awaited first so IPClient.CatVisibles is refreshed before any page is chosen; if
                // the request throws, an alert is shown and the flags are read as they already
                // stand.
                await getParametro();
                           
                // The branches test VerNovedades, VerOfertas, VerDestacados and VerFavoritos, and
                // each of the sixteen combinations reaches exactly one branch. The preloaded data
                // follows a fixed priority: offers when VerOfertas is set, else favourites when
                // VerFavoritos is set, else new products, else featured, and the history query
                // when all four are off. For example, offers off with featured and favourites on
                // loads favourites and shows MenuInicioDestFav.
                if (!IPClient.VerNovedades && IPClient.VerOfertas && !IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    await OfertasViewModel.getQueryOfertas();
                    // The 0.9 step is set after the page's data arrives but before the new page is
                    // assigned, the same in every branch.
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    // Assigning MainPage replaces the whole page tree, so the loading screen is
                    // not left underneath the menu.
                    Application.Current.MainPage = new MenuInicioOfertas();
                }
                else if (IPClient.VerNovedades && !IPClient.VerOfertas && !IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    await NovedadesViewModel.getQueryNovedades();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioNovedades();
                }
                else if (!IPClient.VerNovedades && !IPClient.VerOfertas && IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    await DestacadosViewModel.getQueryDestacados();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioDestacados();
                }
                // No Shell has offers, new products and favourites without featured ones: that installation gets this one too.
                else if (IPClient.VerNovedades && IPClient.VerOfertas && !IPClient.VerDestacados)
                {
                    await OfertasViewModel.getQueryOfertas();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioOferNov();
                }
                else if (IPClient.VerNovedades && !IPClient.VerOfertas && IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    await NovedadesViewModel.getQueryNovedades();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioNovDest();
                }
                else if (!IPClient.VerNovedades && IPClient.VerOfertas && IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    await OfertasViewModel.getQueryOfertas();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioOferDest();
                }
                else if (IPClient.VerNovedades && IPClient.VerOfertas && IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    await OfertasViewModel.getQueryOfertas();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicio();
                }
                else if (IPClient.VerNovedades && IPClient.VerOfertas && IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await OfertasViewModel.getQueryOfertas();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioOferDestNovFav();
                }
                else if (!IPClient.VerNovedades && IPClient.VerOfertas && IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await OfertasViewModel.getQueryOfertas();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioOferDestFav();
                }
                else if (!IPClient.VerNovedades && !IPClient.VerOfertas && IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await FavoritosViewModel.getQueryFavoritos();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioDestFav();
                }
                else if (!IPClient.VerNovedades && !IPClient.VerOfertas && !IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await FavoritosViewModel.getQueryFavoritos();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioFav();
                }
                else if (!IPClient.VerNovedades && IPClient.VerOfertas && !IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await OfertasViewModel.getQueryOfertas();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioOferFav();
                }
                else if (IPClient.VerNovedades && !IPClient.VerOfertas && !IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await FavoritosViewModel.getQueryFavoritos();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioNovFav();
                }
                else if (IPClient.VerNovedades && !IPClient.VerOfertas && IPClient.VerDestacados && IPClient.VerFavoritos)
                {
                    await FavoritosViewModel.getQueryFavoritos();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioNovDestFav();
                }
                else if(!IPClient.VerNovedades && !IPClient.VerOfertas && !IPClient.VerDestacados && !IPClient.VerFavoritos)
                {
                    // With nothing visible, the history query is the only data preloaded before
                    // MenuInicioNada.
                    await HistoricosViewModel.getQueryHistorico();
                    this.valorProgreso = 0.9;
                    AllArticulos.isLogin = true;
                    Application.Current.MainPage = new MenuInicioNada();
                }
                // Runs after whichever branch was taken, so the bar reaches 1.0 only once the new
                // MainPage is already in place.
                this.valorProgreso = 1.0;
            });
        }

        /// <summary>
        /// Requests IPClient.Ruta + /api/Parametro from IPClient.IP and stores the result in
        /// IPClient.CatVisibles; a non-success status leaves CatVisibles as it was.
        /// </summary>
        public async Task getParametro()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Parametro");
                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    IPClient.CatVisibles = new Parametros();
                    // Replaces the empty Parametros from the line above with the server's JSON,
                    // deserialized by Newtonsoft.
                    IPClient.CatVisibles = JsonConvert.DeserializeObject<Parametros>(json);

                }
            }
            catch (Exception e)
            {
                // The exception is reported with its message and stack trace and then swallowed,
                // so CargarDatos still goes on to choose a start page.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
            }
        }

        /// <summary>
        /// Fills the name from the calling member when none is given; the setter above passes its
        /// name explicitly instead.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
