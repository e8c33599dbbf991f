/*
 * Runs the favourites page of the shop. It reads the customer's favourite articles from the shared
 * AllArticulos.objArt collection, prepares each one for display and binds the collection to a
 * static SfListView. Tapping an article opens its detail page, and the star toggles the favourite
 * through the web API. The add button sends the article to addCarritoForm, which checks the shared
 * CarritoLista.carro cart for a duplicate line before it calls getArticuloCarritoQuery. That
 * helper asks the offer endpoint first and falls back to getQueryProductoCarrito; both add lines
 * to the cart and their price to CarritoLista.Total. The constructor only reads
 * AllArticulos.objArt, so the collection must already hold the favourites, as getQueryFavoritos
 * leaves it.
 */
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Clase que contiene y gestiona la vista y los datos de Favoritos
    /// </summary>
    class FavoritosViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Listview de la vista
        /// </summary>
        public static SfListView ListViewFavoritos;

        /// <summary>
        /// Raised by the setters of cantCarrito, hayItems and hayNotItems, and by
        /// OnPropertyChanged, so that bindings on the page refresh.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public Command ainadirAlCarro { get; set; }
        /// <summary>
        /// Page-level commands created in the constructor: TapCommand opens the details, FavCommand
        /// toggles the favourite and irAlCarro opens the cart. cargarOfertas also gives each
        /// article its own commands bound to the same handlers.
        /// </summary>
        public Command TapCommand { get; set; }
        public Command FavCommand { get; set; }
        public Command irAlCarro { get; set; }
        /// <summary>
        /// Backing value for cantCarrito. Writing it directly raises no change notification, so the
        /// view only updates through cantCarrito.
        /// </summary>
        public string _cantCarrito { get; set; }
        /// <summary>
        /// The number of cart lines, shown as text. The constructor sets it, and each
        /// addCarritoForm path that can change the cart sets it again from
        /// CarritoLista.carro.Count().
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
                OnPropertyChanged("cantCarrito");
            }
        }
        /// <summary>
        /// Backing value for hayItems. Like _cantCarrito, writing it directly notifies nothing.
        /// </summary>
        public bool _hayItems { get; set; }
        /// <summary>
        /// True when favourites exist. The constructor is the only place that sets it, always
        /// together with hayNotItems set to the opposite value, so the page can show one view or
        /// the other.
        /// </summary>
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

        /// <summary>
        /// Constructor de la clase
        /// Icializamos los elementos de a página
        /// </summary>
        /// <param name="ListViewFavoritos"></param>
        public FavoritosViewModel(SfListView ListViewFavoritos)
        {
            // The list view is kept in a static field. The static helpers and every instance's
            // handlers therefore work on whichever list the most recently built view model passed
            // in.
            FavoritosViewModel.ListViewFavoritos = ListViewFavoritos;
            FavoritosViewModel.ListViewFavoritos.IsEnabled = false;

            FavoritosViewModel.ListViewFavoritos.IsEnabled = true;

            irAlCarro = new Command(irCarro);
            TapCommand = new Command(irDetails);
            FavCommand = new Command(irFav);

            // The cart counter starts from the current size of the shared cart; for example, three
            // lines give "3".
            cantCarrito = CarritoLista.carro.Count().ToString();

            OnPropertyChanged("cantCarrito");
            // An empty favourites collection only switches the visibility flags. The articles are
            // prepared and bound only when at least one exists.
            if (AllArticulos.objArt.Count == 0)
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
                // Preparation and binding are queued on the main UI thread, because cargarOfertas
                // assigns ItemsSource on the list view control.
                Device.BeginInvokeOnMainThread(async () => {
                    cargarOfertas();
                });
            }
            FavoritosViewModel.ListViewFavoritos.IsEnabled = true;

            // The scroll positions stored for the Destacados and Novedades lists are cleared.
            // LastItemOferta is kept: irDetails sets it to the index of the tapped article, so
            // coming back from the detail page scrolls to that row.
            CarritoLista.LastItemDestacados = 0;
            CarritoLista.LastItemNovedades = 0;

            // No scroll is made when the stored index is 0, the top row.
            if (CarritoLista.LastItemOferta != 0)
            {
                FavoritosViewModel.ListViewFavoritos.LayoutManager.ScrollToRowIndex((int)CarritoLista.LastItemOferta, true);
            }
        }

        /// <summary>
        /// Función que actualiza en la API el orden de los articulos favoritos del cliente.
        /// </summary>
        /// <param name="CodCliente"></param>
        /// <param name="Articulo"></param>
        /// <param name="inicial"></param>
        /// <param name="final"></param>
        /// <returns></returns>
        public static async Task getNuevoOrden(int CodCliente, double Articulo, int inicial, int final)
        {
            // Sends the move of a favourite from position inicial to position final to the API as
            // a GET query. The query holds the active user's code, the article and both positions.
            // A non-success status or any exception is shown in an alert and is not rethrown, so
            // the returned task always completes normally.
            HttpClient client = new HttpClient();

            try
            {
                client.BaseAddress = new Uri(IPClient.IP);

                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Favoritos/Orden?CodCliente=" + ActiveUser.user.Codigo.ToString() + "&Articulo=" + Articulo.ToString() + "&inicial=" + inicial.ToString() + "&final=" + final.ToString() + "");

                // Only the status code is checked; the response body is not read.
                if (!response.IsSuccessStatusCode)
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "Error al actualizar el orden", "Vale");

                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error al actualizar el orden --- " + e.Message, "Vale");
            }
        }

        /// <summary>
        /// Función que consulta los artículos favoritos del cliente.
        /// </summary>
        /// <returns></returns>
        public static async Task getQueryFavoritos()
        {
            try
            {

                // Downloads the active user's favourites and replaces the shared
                // AllArticulos.objArt collection with them, then sets the display flags on each
                // article. A non-success status returns and leaves the previous collection in
                // place. An exception shows an alert with its message and stack trace, then
                // returns.
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);

                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Favoritos?CodCliente=" + ActiveUser.user.Codigo.ToString() + "");

                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();

                    AllArticulos.objArt = new ObservableCollection<Articulos>();
                    AllArticulos.objArt = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(responsestring);
                    foreach (Articulos item in AllArticulos.objArt)
                    {
                        // A NullReferenceException while preparing one article shows an alert, and
                        // the loop moves on to the next article.
                        try
                        {
                            item.isAPI = true;
                            item.Cant = item.Cant;
                            // Every article starts with the first star icon. It gets the other
                            // icon only when the API marked it esFav.
                            item.favIcon = "starE32.png";
                            item.hayFavoritos = true;

                            if (item.esFav) item.favIcon = "starF32.png";

                            // hayFavoritos follows the VerFavoritos setting and overrides the true
                            // value set a few lines above.
                            if (IPClient.VerFavoritos)
                            {
                                item.hayFavoritos = true;
                            }
                            else
                            {
                                item.hayFavoritos = false;
                            }

                            //Si no hay imagen no cargar, si existe, cargar la imagen y mandarla a la vista.
                            if (item.Imagen == null)
                            {
                                // A null Imagen and an empty Imagen both count as no image. They
                                // differ only in ImagenFormat, which stays null or empty.
                                item.ImagenFormat = null;
                                item.hasNotImage = true;
                                item.hasImage = false;
                            }
                            else if (item.Imagen == "")
                            {
                                item.ImagenFormat = item.Imagen;
                                item.hasNotImage = true;
                                item.hasImage = false;
                            }
                            else
                            {
                                item.ImagenFormat = item.Imagen;
                                item.hasNotImage = false;
                                item.hasImage = true;
                            }

                            // With OcultarPrecios on, the offer text is removed as well as the
                            // prices.
                            if (IPClient.OcultarPrecios)
                            {
                                item.OfertaTxt = null;
                            }
                            else
                            {
                                if ((item.OfertaTxt != null))
                                {
                                    // A literal backslash-r-backslash-n sequence in the text
                                    // becomes a real line break. Each later replace runs once, so
                                    // "5  €" turns into "5 €" and then "5€", while three spaces in
                                    // a row shrink only to two.
                                    item.OfertaTxt = item.OfertaTxt.Replace("\\r\\n", Environment.NewLine);
                                    item.OfertaTxt = item.OfertaTxt.Replace("  ", " ");
                                    item.OfertaTxt = item.OfertaTxt.Replace(" €", "€");
                                    item.OfertaTxt = item.OfertaTxt.Replace(" %", "%");
                                }
                            }
                        }
                        catch (NullReferenceException e)
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");

                return;
            }
        }

        /// <summary>
        /// Función que recorre los artículos que hay añadidos al carrito para poner a true el "LblAinadido" de los artículos iguales y que los botones se comporten como corresponde
        /// </summary>
        public static void ComprobarCarrito()
        {
            // Marks an article as already in the cart when the cart holds at least one main line
            // (isNotRef false) with the same article code, whatever its formato. Reference lines
            // alone do not count. It also clears each article's Cant. With an empty cart, every
            // article ends up unmarked.
            foreach (Articulos item in AllArticulos.objArt)
            {
                if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == item.Articulo && Carrito.isNotRef == false).Count() >= 1)
                {
                    item.LblAinadido = true;
                }
                else
                {
                    item.LblAinadido = false;
                }
                item.Cant = 0;
            }
        }

        /// <summary>
        /// Función que carga el formulario de detalles del producto seleccionado
        /// </summary>
        /// <param name="obj"></param>
        private void irDetails(object obj)
        {
            // Disabled so that no further taps register while the product is fetched. It is
            // enabled again just before the detail page is pushed.
            FavoritosViewModel.ListViewFavoritos.IsEnabled = false;

            Device.BeginInvokeOnMainThread(async () => {
                Articulos articulo = (Articulos)obj;
                await ProductoDetailPageViewModel.getQueryProducto(articulo.Articulo);
                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                // Stores the position of the tapped article in the current ItemsSource for the
                // scroll-back in the constructor. IndexOf returns -1 if the article is no longer
                // in that collection.
                CarritoLista.LastItemOferta = (FavoritosViewModel.ListViewFavoritos.ItemsSource as ObservableCollection<Articulos>).ToList().IndexOf(articulo);
                await Application.Current.MainPage.Navigation.PushAsync(new ProductoDetailPage());
            });
        }

        /// <summary>
        /// Función que marca un artículo como favorito o no favorito y sube el cambio a la API.
        /// </summary>
        /// <param name="obj"></param>
        public void irFav(object obj)
        {
            // The favourite flag and the star icon change locally before the request is sent. Only
            // an exception from the request raises an alert. The status code of the add or del
            // call is not checked, so the local state stays changed in either case.
            FavoritosViewModel.ListViewFavoritos.IsEnabled = false;
            Device.BeginInvokeOnMainThread(async () => {
                Articulos articulo = (Articulos)obj;

                // An article that is already a favourite is removed through the del endpoint; any
                // other article is added through the add endpoint.
                if (articulo.esFav)
                {
                    articulo.esFav = false;
                    articulo.favIcon = "starE32.png";
                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(IPClient.IP);

                    try
                    {
                        await client.GetAsync(IPClient.Ruta + "/api/Favoritos/del?CodCliente=" + ActiveUser.user.Codigo.ToString() + "&Articulo=" + articulo.Articulo.ToString() + "");
                    }
                    catch
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Error al borrar el favorito de " + articulo.Articulo.ToString() + "", "Vale");
                    }
                }
                else
                {
                    articulo.esFav = true;
                    articulo.favIcon = "starF32.png";

                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(IPClient.IP);

                    try
                    {
                        await client.GetAsync(IPClient.Ruta + "/api/Favoritos/add?CodCliente=" + ActiveUser.user.Codigo.ToString() + "&Articulo=" + articulo.Articulo.ToString() + "");
                    }
                    catch (Exception e)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Error al añadir el favorito de " + articulo.Articulo.ToString() + "", "Vale");
                    }
                }

            });
            FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
        }

        /// <summary>
        /// Función que añade todos los artículos de la colección AllArticulos y sus comandos y informaciones
        /// </summary>
        private void cargarOfertas()
        {
            //Cargar la coleccion de articulos de la oferta y añadirles todo lo necesario (accesible desde cualquier parte)
            foreach (Articulos item in AllArticulos.objArt)
            {
                // Each article gets its own add-to-cart command bound to addCarritoForm. That
                // method casts its parameter to Articulos, so the binding has to pass the article
                // itself.
                item.ainadirAlCarro = new Command(addCarritoForm);
                item.isSecCajas = false;
                item.isSecCant = false;

                //Comprobar si hay que mostrar o no los precios
                if (IPClient.OcultarPrecios)
                {
                    // hayPrecios is the inverse of the OcultarPrecios setting.
                    item.hayPrecios = false;
                }
                else
                {
                    item.hayPrecios = true;
                }

                //Comprobar si tiene unidades por caja o unidades de compra

                if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                {
                    // Weight articles are counted in Kilos, with Unidades as the second measure.
                    // Unidades and Bolsas articles use Cajas as the second measure. These three
                    // cases zero both counters; any other UnidadCompra value keeps its names and
                    // its Cajas untouched.
                    item.nombreUni = "Kilos";
                    item.nombreCajas = "Unidades";
                    item.Cajas = 0; //subcampo al que afectan los botones
                    item.Cant = 0; // campo que se enviara a la API
                }
                else if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                {
                    item.nombreUni = "Unidades";
                    item.nombreCajas = "Cajas";
                    item.Cajas = 0;
                    item.Cant = 0;
                }
                else if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                {
                    item.nombreUni = "Bolsas";
                    item.nombreCajas = "Cajas";
                    item.Cajas = 0;
                    item.Cant = 0;
                }

                //Comprobar si hay que mostrar o no formatos
                if (IPClient.VerFormatos)
                {
                    // The format picker shows only when VerFormatos is on and the article has more
                    // than one format. A list with a single format gives false, and so does a null
                    // list.
                    if (item.listFormatos != null)
                    {
                        if (item.listFormatos.Count > 1)
                        {
                            item.hayFormatos = true;
                        }
                        else item.hayFormatos = false;
                    }
                    else item.hayFormatos = false;
                }
                else item.hayFormatos = false;

                // The per-article TapCommand and FavCommand run the same handlers as the
                // page-level commands.
                item.TapCommand = new Command(irDetails);
                item.FavCommand = new Command(irFav);
            }
            // Runs after the quantities are zeroed, as on the Catalogo page. LblAinadido reflects
            // the cart before the items are rebound.
            ComprobarCarrito();
            // Clearing ItemsSource before assigning the same collection makes the list view bind
            // again even though the reference has not changed, so the flags set above are drawn.
            FavoritosViewModel.ListViewFavoritos.ItemsSource = null;
            FavoritosViewModel.ListViewFavoritos.ItemsSource = AllArticulos.objArt;
        }

        /// <summary>
        /// Función que añade el artículo en el formulario con sus datos añadidos en los spinners y las cantidades.
        /// Ademas guarda el artículo seleccionado en el combobox de formatos.
        /// Si el articulo seleccionado ya hay sido añadido anteriormente salta un mensaje de diálogo
        /// </summary>
        /// <param name="obj"></param>
        private void addCarritoForm(object obj)
        {
            // Decides what to do with the quantity chosen for a favourite. Nothing happens when
            // Cantidad and Cajas are both zero. A replace prompt appears when the cart already
            // holds a main line of the same article and formato with a different amount, and a
            // notice appears when the amount is equal. Otherwise the article is added through
            // getArticuloCarritoQuery. Every branch that can change the cart ends by refreshing
            // cantCarrito and enabling the list view again.
            double articulo = 0;
            double cant = 0;
            FavoritosViewModel.ListViewFavoritos.IsEnabled = false;

            Articulos articuloPulsado = (Articulos)obj;

            articulo = articuloPulsado.Articulo;
            // restarprecio adds up the PrecioTotal of the lines removed during a replace, so that
            // the same amount can be put back if the add fails.
            double restarprecio = 0;

            cant = (double)articuloPulsado.Cantidad;

            Device.BeginInvokeOnMainThread(async () =>
            {
                //Comprobar que el articulo no haya sido ya añadido en el carrito
                Articulos query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                // query1 is a reference line (isNotRef true) whose ArticuloReferencia is this
                // article. Both lookups run before anything is removed, so they reflect the cart
                // as it was at the tap.
                Articulos query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).FirstOrDefault();

                // Zero in both fields means nothing was chosen: the list view is enabled again and
                // the cart is left alone.
                if (cant == 0 && articuloPulsado.Cajas == 0)
                {
                    FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                }
                else if (query != null && query.Articulo == articulo)
                {
                    // For weight articles, Cantidad and Cajas are both compared, in that order.
                    // For the other units only Cantidad is compared, so a change in Cajas alone
                    // ends in the equal-quantity notice.
                    if (articuloPulsado.UnidadCompra == Articulos.UnidadesCompra.Peso)
                    {
                        if (query.Cantidad != cant)
                        {
                            // DisplayAlert with two buttons returns true for "Si", and that answer
                            // starts the replace.
                            Boolean reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                            if (reemplazar)
                            {
                                // principal is looked up with the same filter as query, so it is
                                // the same main line. The article's reference lines are gathered
                                // with it into lineasBorradas.
                                Articulos principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();
                                ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                lineasBorradas.Add(principal);
                                foreach (Articulos referencia in referencias)
                                {
                                    lineasBorradas.Add(referencia);
                                }
                                // The main line and its reference lines leave the cart, and each
                                // takes off the PrecioTotal it added to the total.
                                foreach (var item in lineasBorradas)
                                {
                                    CarritoLista.carro.Remove(item);
                                    restarprecio = restarprecio + (double)item.PrecioTotal;
                                }
                                // Worked case: a main line with PrecioTotal 12 and one reference
                                // line with 3 give restarprecio 15, so a Total of 40 drops to 25
                                // before the new lines add their own amounts.
                                CarritoLista.Total = CarritoLista.Total - restarprecio;

                                // The replacement is requested only after the old lines are out,
                                // so the helper works on a cart without them.
                                bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                if (!anadido)
                                {
                                    // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                    foreach (Articulos linea in lineasBorradas)
                                    {
                                        CarritoLista.carro.Add(linea);
                                    }
                                    // When the add fails, the lines come back and the Total
                                    // returns to its value before the replace, 40 in the example
                                    // above.
                                    CarritoLista.Total += restarprecio;
                                }
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    // Only here, once replaced, does the old main line take the Cant of a reference
                                    // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                    if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                    {
                                        query.Cant = query.Cant + query1.Cant;
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                }
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                                return;
                            }
                            else
                            {
                                // Declining the prompt leaves the cart unchanged; only the
                                // article's Cant is cleared.
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                                return;
                            }
                        }
                        else if (query.Cajas != articuloPulsado.Cajas)
                        {
                            // Reached for weight articles whose Cantidad matches but whose Cajas
                            // differs. The replace steps are the same as in the branch above.
                            Boolean reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                            if (reemplazar)
                            {
                                Articulos principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();
                                ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                lineasBorradas.Add(principal);
                                foreach (Articulos referencia in referencias)
                                {
                                    lineasBorradas.Add(referencia);
                                }
                                foreach (var item in lineasBorradas)
                                {
                                    CarritoLista.carro.Remove(item);
                                    restarprecio = restarprecio + (double)item.PrecioTotal;
                                }
                                CarritoLista.Total = CarritoLista.Total - restarprecio;

                                bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                if (!anadido)
                                {
                                    // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                    foreach (Articulos linea in lineasBorradas)
                                    {
                                        CarritoLista.carro.Add(linea);
                                    }
                                    CarritoLista.Total += restarprecio;
                                }
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    // Only here, once replaced, does the old main line take the Cant of a reference
                                    // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                    if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                    {
                                        query.Cant = query.Cant + query1.Cant;
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                }
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                                return;
                            }
                            else
                            {
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                                return;
                            }
                        }
                        else
                        {
                            // Cantidad and Cajas are both equal, so the existing line stays and
                            // the user is told to change the amount first.
                            await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                            articuloPulsado.Cant = 0;
                            cantCarrito = CarritoLista.carro.Count().ToString();
                            OnPropertyChanged("cantCarrito");
                            FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                            return;
                        }
                    }
                    else
                    {
                        // Non-weight articles go through the same replace sequence, decided by
                        // Cantidad alone.
                        if (query.Cantidad != cant)
                        {
                            Boolean reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                            if (reemplazar)
                            {
                                Articulos principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();
                                ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                lineasBorradas.Add(principal);
                                foreach (Articulos referencia in referencias)
                                {
                                    lineasBorradas.Add(referencia);
                                }
                                foreach (var item in lineasBorradas)
                                {
                                    CarritoLista.carro.Remove(item);
                                    restarprecio = restarprecio + (double)item.PrecioTotal;
                                }
                                CarritoLista.Total = CarritoLista.Total - restarprecio;

                                bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                if (!anadido)
                                {
                                    // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                    foreach (Articulos linea in lineasBorradas)
                                    {
                                        CarritoLista.carro.Add(linea);
                                    }
                                    CarritoLista.Total += restarprecio;
                                }
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    // Only here, once replaced, does the old main line take the Cant of a reference
                                    // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                    if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                    {
                                        query.Cant = query.Cant + query1.Cant;
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                }
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                                return;
                            }
                            else
                            {
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                                return;
                            }
                        }
                        else
                        {
                            // Cantidad is equal, so nothing is replaced and the list view is
                            // enabled again.
                            await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                            articuloPulsado.Cant = 0;
                            cantCarrito = CarritoLista.carro.Count().ToString();
                            OnPropertyChanged("cantCarrito");
                            FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                            return;
                        }
                    }
                }
                else
                {
                    // No main line with this article and formato is in the cart, so the article is
                    // added directly. The success alert appears only when the helper reports that
                    // it added something.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                        // Cant is cleared after the add, whether or not the add succeeded.
                        articuloPulsado.Cant = 0;

                        if (anadido)
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha añadido correctamente", "Vale");
                        }
                        cantCarrito = CarritoLista.carro.Count().ToString();
                        OnPropertyChanged("cantCarrito");
                        FavoritosViewModel.ListViewFavoritos.IsEnabled = true;
                    });
                }
            });
        }

        /// <summary>
        /// Función que busca en la API el artículo seleccionado para añadirlo al carrito
        /// </summary>
        /// <param name="a"></param>
        /// <returns>Si se ha añadido</returns>
        public static async Task<bool> getArticuloCarritoQuery(Articulos a)
        {
            // Asks the offer endpoint which lines this article and quantity produce. The first
            // line returned becomes the main cart line, and any later lines become reference
            // lines. An empty list or a non-success status falls back to getQueryProductoCarrito
            // and returns its result, while an exception shows an alert and returns false.
            // Otherwise the method returns true once the loop ends, even when every returned line
            // had a zero price and none was added.
            int cont = 0;
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                // Cantidad is sent with a dot as its decimal separator, so a culture that prints
                // 1,5 sends 1.5.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + a.Articulo + "&codCliente=" + ActiveUser.user.Codigo + "&cantUnidades=" + a.Cantidad.ToString().Replace(',', '.') + "&cantCajas=" + a.Cajas + "");

                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();

                    ObservableCollection<Articulos> query = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(responsestring);

                    if (query.Count() == 0)
                    {
                        return await getQueryProductoCarrito(a);
                    }
                    else
                    {
                        //Añadir los articulos en el observablecollection del carrito
                        foreach (Articulos item in query)
                        {
                            // cont counts every returned line, including zero-priced lines that
                            // are skipped. So only the first line of the response can become the
                            // main line.
                            cont++;
                            item.isAPI = true;
                            try
                            {
                                if (item.Precio != 0)
                                {
                                    if (cont == 1)
                                    {
                                        // Cant is copied when both Cant and Cajas are set, or when
                                        // only Cant is set. Cajas is copied when Cant is zero or
                                        // null; for example, Cant 0 with Cajas 2 copies Cajas 2.
                                        if (a.Cant != null && a.Cant != 0 && a.Cajas != null && a.Cajas != 0)
                                        {
                                            item.Cant = a.Cant;
                                        }
                                        else if (a.Cant == 0 || a.Cant == null)
                                        {
                                            item.Cajas = a.Cajas;
                                        }
                                        else if (a.Cajas == 0 || a.Cajas == null)
                                        {
                                            item.Cant = a.Cant;
                                        }

                                        if (IPClient.VerFormatos)
                                        {
                                            item.formato = a.formato;
                                        }
                                        else
                                        {
                                            item.formato = null;
                                        }
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                                        {
                                            item.bolsas = true;
                                        }
                                        // For weight articles, unidadesC is set when the returned
                                        // line has no Cantidad; otherwise kilos is set when it has
                                        // no Cajas. When both are present, neither flag is set.
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                        {
                                            if (item.Cantidad == 0 || item.Cantidad == null)
                                            {
                                                item.unidadesC = true;
                                            }
                                            else if (item.Cajas == 0 || item.Cajas == null)
                                            {
                                                item.kilos = true;
                                            }
                                        }
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                                        {
                                            item.normal = true;
                                        }
                                        item.isRef = true;
                                        item.isNotRef = false;
                                        item.formato = a.formato;
                                        // Each priced line adds Precio times the requested
                                        // Cantidad to the cart total and stores the same amount as
                                        // PrecioTotal, which addCarritoForm subtracts on a
                                        // replace. Precio 2.5 with Cantidad 4 adds 10.
                                        CarritoLista.Total = CarritoLista.Total + ((double)item.Precio * (double)a.Cantidad);
                                        item.PrecioTotal = ((double)item.Precio * (double)a.Cantidad);
                                    }
                                    else
                                    {
                                        // Later lines get isNotRef true, the flag that
                                        // addCarritoForm filters on when it gathers reference
                                        // lines.
                                        item.normal = true;
                                        item.isRef = false;
                                        item.isNotRef = true;
                                        if (item.Precio == 0)
                                        {
                                            item.PrecioTotal = 0;
                                        }
                                        else
                                        {
                                            CarritoLista.Total = CarritoLista.Total + ((double)item.Precio * (double)a.Cantidad);
                                            item.PrecioTotal = ((double)item.Precio * (double)a.Cantidad);
                                        }

                                    }
                                    // When boxes were given and Cant is still empty, Cant is
                                    // derived as Cajas times UnidadesCaja; 3 boxes of 12 give 36.
                                    if (item.Cajas > 0)
                                    {
                                        if (item.UnidadesCaja > 0)
                                        {
                                            if (item.Cant == 0 || item.Cant == null)
                                            {
                                                item.Cant = item.Cajas * item.UnidadesCaja;
                                            }
                                        }
                                    }
                                    item.isCant = true;

                                    // Only lines with a nonzero Precio reach the cart.
                                    CarritoLista.carro.Add(item);
                                }
                            }
                            catch (NullReferenceException e)
                            {
                                // A NullReferenceException on one line shows an alert, and the
                                // loop continues with the next line.
                                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
                            }
                        }
                    }

                }
                else
                {
                    return await getQueryProductoCarrito(a);
                }

            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Función que busca en la API el artículo selccionado y lo añade a la cesta.
        /// En caso de no recibir nigun dato salta un mensaje de error.
        /// </summary>
        /// <param name="aux"></param>
        /// <returns>Si se ha añadido</returns>
        public static async Task<bool> getQueryProductoCarrito(Articulos aux)
        {
            try
            {
                // Fallback that fetches the single article and adds it to the cart as a main line,
                // adding Precio times Cantidad to the total. It returns true only after the line
                // is in the cart. A non-success status or any exception shows an alert and returns
                // false.
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);

                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo.ToString() + "&codClient=" + ActiveUser.user.Codigo.ToString() + "");

                if (response.IsSuccessStatusCode)
                {
                    string responsestring = await response.Content.ReadAsStringAsync();

                    // This endpoint answers with one article object, not the list that the offer
                    // endpoint returns.
                    Articulos linea = JsonConvert.DeserializeObject<Articulos>(responsestring);

                    linea.isAPI = true;
                    linea.isRef = true;
                    linea.isNotRef = false;

                    // The amount follows the same rule as the offer path: Precio 3 with Cantidad 2
                    // adds 6 to the Total and to PrecioTotal.
                    CarritoLista.Total = CarritoLista.Total + ((double)linea.Precio * (double)aux.Cantidad);
                    linea.PrecioTotal = ((double)linea.Precio * (double)aux.Cantidad);
                    linea.isCant = true;
                    if (IPClient.VerFormatos)
                    {
                        linea.formato = aux.formato;
                    }
                    else
                    {
                        linea.formato = null;
                    }
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                    {
                        linea.bolsas = true;
                    }
                    // Here the weight flags follow the requested article aux, not the returned
                    // line.
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Peso)
                    {
                        if (aux.Cantidad == 0 || aux.Cantidad == null)
                        {
                            linea.unidadesC = true;
                        }
                        else if (aux.Cajas == 0 || aux.Cajas == null)
                        {
                            linea.kilos = true;
                        }
                    }
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                    {
                        linea.normal = true;
                    }
                    // Same Cant and Cajas rule as in getArticuloCarritoQuery: with Cant 3 and
                    // Cajas 0 the line gets Cant 3.
                    if (aux.Cant != null && aux.Cant != 0 && aux.Cajas != null && aux.Cajas != 0)
                    {
                        linea.Cant = aux.Cant;
                    }
                    else if (aux.Cant == 0 || aux.Cant == null)
                    {
                        linea.Cajas = aux.Cajas;
                    }
                    else if (aux.Cajas == 0 || aux.Cajas == null)
                    {
                        linea.Cant = aux.Cant;
                    }

                    CarritoLista.carro.Add(linea);
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
                }

            }
            catch (NullReferenceException e)
            {
                // A NullReferenceException shows its details, while any other exception shows a
                // generic loading message.
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            return false;
        }

        /// <summary>
        /// Función que carga la página del carrito
        /// </summary>
        private void irCarro()
        {
            // The push is not awaited, so the method returns while the cart page is still being
            // shown.
            Application.Current.MainPage.Navigation.PushAsync(new Views.Carrito());
        }

        /// <summary>
        /// Takes the property name from the calling member when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for an explicit name. The property setters above call it after
        /// storing their value.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
