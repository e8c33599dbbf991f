/*
 * Runs a page that lists products on offer. It fetches the offer products for the active user's
 * customer code from a web API, sets display flags on each item and binds the items to a
 * Syncfusion list view. It also handles adding to the cart, toggling favourites and going to the
 * product details or the cart. The static getQueryOfertas fills AllArticulos.objArt, and the
 * constructor reads that collection through the virtual Lista, so the fetch has to finish before
 * the view model is built. The list view, the cart lines in CarritoLista.carro and the running
 * CarritoLista.Total are static, so every instance and helper shares them. When a product is
 * added, the offer endpoint is asked first and the plain product endpoint is the fallback; a
 * replaced line is taken out with its price before the new lines are priced in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ShoppingApp.Controls;
using ModelsDORVIVIO.Models;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Syncfusion.ListView.XForms;
using System.Collections.ObjectModel;
using Xamarin.Essentials;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Bindings learn of changes to cantCarrito, hayItems and hayNotItems through
    /// INotifyPropertyChanged. Subclasses can override Lista and LastItem to reuse the loading,
    /// cart and favourite logic on another collection and scroll slot.
    /// </summary>
    class OfertasViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so each constructor call replaces it. Every handler of every instance, and the
        /// static helpers' callers, then act on the list view most recently passed in.
        /// </summary>
        public static SfListView ListViewOfertas;

        public event PropertyChangedEventHandler PropertyChanged;

        // Command que controla el boton de añadir al carrito
        public Command ainadirAlCarro { get; set; }
        // Command que controla el tap de la imatge del producto y te lleva al detalle de dicho producto
        public Command TapCommand { get; set; }
        // Command que marca o desmarca el producto como favorito
        public Command FavCommand { get; set; }
        // Command que lleva al carrito
        public Command irAlCarro { get; set; }

        //Numero de articulos que hay en el carrito
        public string _cantCarrito { get; set; }
        //Controlar si se pueden cambiar las unidades en el editor
        public bool unidadesEditables { get; set; }
        //Numero de articulos que hay en el carrito
        public string cantCarrito
        {
            // Holds text and not a number, because it is bound for display; it is filled from
            // CarritoLista.carro.Count().ToString().
            get => _cantCarrito;
            set
            {
                // The public _cantCarrito auto-property is the backing store. Writing to it
                // directly raises no change event; only this setter notifies bindings.
                _cantCarrito = value;
                OnPropertyChanged("cantCarrito");

            }
        }

        //Controlar los listas de datos vacios
        public bool _hayItems { get; set; }
        /// <summary>
        /// Only the constructor sets this and hayNotItems, and it always sets them to opposite
        /// values: one drives the list and the other drives the empty-list message.
        /// </summary>
        public bool hayItems
        {
            get => _hayItems;
            set { _hayItems = value; OnPropertyChanged("hayItems"); }
        }

        //Controlar los listas de datos vacios
        public bool _hayNotItems { get; set; }
        public bool hayNotItems
        {
            get => _hayNotItems;
            set { _hayNotItems = value; OnPropertyChanged("hayNotItems"); }
        }

        /// <summary>
        /// The list the page shows; NovedadesViewModel and DestacadosViewModel show theirs.
        /// </summary>
        protected virtual ObservableCollection<Articulos> Lista => AllArticulos.objArt;

        /// <summary>
        /// The row to scroll back to on this page.
        /// </summary>
        protected virtual double LastItem
        {
            // The position lives in static CarritoLista, so it survives leaving the page and
            // building a new view model when the user comes back.
            get => CarritoLista.LastItemOferta;
            set => CarritoLista.LastItemOferta = value;
        }

        //Controlar los datos al cargar la página
        public OfertasViewModel(SfListView ListViewOfertas)
        {
            // Read once at construction; a later change to Configuracion.unidadesEditables reaches
            // the page only when the view model is rebuilt.
            unidadesEditables = Configuracion.unidadesEditables;
            // The static field has to be set before cargarOfertas, irDetails, irFav and
            // addCarritoForm run, because they all use it and not the parameter.
            OfertasViewModel.ListViewOfertas = ListViewOfertas;
            ListViewOfertas.IsEnabled = false;
            OfertasViewModel.ListViewOfertas = ListViewOfertas;
            ListViewOfertas.IsEnabled = true;

            // Page-level commands, bound by the page itself. Each item gets its own
            // ainadirAlCarro, TapCommand and FavCommand later in cargarOfertas.
            irAlCarro = new Command(irCarro);

            TapCommand = new Command(irDetails);
            FavCommand = new Command(irFav);

            // Counts cart lines, not units: a main line plus one reference line for the same
            // product shows "2".
            cantCarrito = CarritoLista.carro.Count().ToString();
            OnPropertyChanged("cantCarrito");

            // The list must already be set, and the empty message shows only when it holds no
            // items.
            if (Lista.Count == 0)
            {
                // The setter already notifies, so the extra OnPropertyChanged call only raises the
                // same event a second time.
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
                //Cargar el listview async en el main thread para evitar problemas con el resto de elementos
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Queued on the main thread and not awaited, so the constructor goes on with
                    // the scroll logic without waiting for the items to be bound.
                    cargarOfertas();
                });
            }

            ListViewOfertas.IsEnabled = true;
            // Keeps this page's saved row, clears the rows of all three list pages, then restores
            // only this page's. For example, Oferta 12 and Novedades 5 become Oferta 12 and
            // Novedades 0, so another page opened later starts at its top.
            double lastItem = LastItem;
            CarritoLista.LastItemOferta = 0;
            CarritoLista.LastItemDestacados = 0;
            CarritoLista.LastItemNovedades = 0;
            LastItem = lastItem;
            // LastItem is the row index saved by irDetails. 0 is the top, so no scroll is needed
            // then.
            if (LastItem != 0)
            {
                // The stored value comes from IndexOf in irDetails, so the cast to int loses
                // nothing; the true argument asks the list to animate the scroll.
                ListViewOfertas.LayoutManager.ScrollToRowIndex((int)LastItem, true);
            }
        }

        //Query ofertas
        public static async Task getQueryOfertas()
        {
            // Generic offers are fetched when OfertasGenericas is set, otherwise the offers for
            // this customer. Both send the customer code as id. On an error status
            // AllArticulos.objArt keeps its previous contents and no alert is shown.
            if (IPClient.OfertasGenericas)
            {
                // The ?? keeps the old collection when the helper returns null. Assigning a new
                // collection does not rebind ListViewOfertas; the page shows it only after
                // cargarOfertas runs.
                AllArticulos.objArt = await getQueryArticulos("/api/ArticulosOferta/Genericas?id=") ?? AllArticulos.objArt;
            }
            else
            {
                AllArticulos.objArt = await getQueryArticulos("/api/ArticulosOferta?id=") ?? AllArticulos.objArt;
            }
        }

        /// <summary>
        /// Fetches the products of ruta for the customer and prepares them for the list; null on an
        /// error status or a failure.
        /// </summary>
        protected static async Task<ObservableCollection<Articulos>> getQueryArticulos(string ruta)
        {
            // Stays null when the status is not a success or when an exception is thrown before
            // the body is parsed; the caller treats null as "keep what you had".
            ObservableCollection<Articulos> lista = null;
            try
            {
                // A new HttpClient is built for each call. The path is Ruta, then ruta, then the
                // customer code: ruta "/api/ArticulosOferta?id=" with code 7 requests Ruta +
                // "/api/ArticulosOferta?id=7".
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + ruta + ActiveUser.user.Codigo.ToString());

                if (response.IsSuccessStatusCode)
                {
                    string resultado = await response.Content.ReadAsStringAsync();
                    // A new collection is returned, so a list still bound to the old one shows
                    // nothing new until cargarOfertas assigns ItemsSource again.
                    lista = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(resultado);

                    // If the body deserialises to null, this loop throws. The outer catch then
                    // shows the alert and null is returned.
                    foreach (var item in lista)
                    {
                        // A NullReferenceException on one item shows an alert and the loop moves
                        // on to the next item. Any other exception jumps to the outer catch, and
                        // the list, already assigned, is returned with only some items prepared.
                        try
                        {
                            item.isAPI = true;
                            item.Cant = item.Cant;
                            // Every item starts with the empty star and switches to the filled
                            // star only when the server marked it as a favourite.
                            item.favIcon = "starE32.png";
                            item.hayFavoritos = true;
                            if (item.esFav == true)
                            {
                                item.favIcon = "starF32.png";
                            }
                            // This decides hayFavoritos: the true set just above is always
                            // overwritten, so the star shows only when VerFavoritos is on.
                            if (IPClient.VerFavoritos)
                            {
                                item.hayFavoritos = true;
                            }
                            else
                            {
                                item.hayFavoritos = false;
                            }
                            //Cargar las imagenes
                            if (item.Imagen == null)
                            {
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
                            //Calcular oferta
                            if (IPClient.OcultarPrecios)
                            {
                                // With prices hidden, the offer text is dropped as well, so no
                                // price can show through it.
                                item.OfertaTxt = null;
                            }
                            else
                            {
                                if (item.OfertaTxt != null)
                                {
                                    // The verbatim string matches the literal four characters
                                    // backslash, r, backslash, n, as sent in the JSON text, and
                                    // turns them into a real line break: "2x1\r\nHasta agotar"
                                    // becomes two lines.
                                    item.OfertaTxt = item.OfertaTxt.Replace(@"\r\n", Environment.NewLine);
                                    // A single pass over the text, so runs of spaces only shrink:
                                    // four spaces become two, and two become one.
                                    item.OfertaTxt = item.OfertaTxt.Replace("  ", " ");
                                    // Joins the number to its symbol: "5 €" becomes "5€" and "10
                                    // %" becomes "10%".
                                    item.OfertaTxt = item.OfertaTxt.Replace(" €", "€");
                                    item.OfertaTxt = item.OfertaTxt.Replace(" %", "%");
                                }
                            }
                            // When BloquearKilos is off, bloquearKilos keeps the value that came
                            // in the JSON; when it is on, only weight-sold items get false.
                            if (IPClient.BloquearKilos)
                            {
                                if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                {
                                    item.bloquearKilos = false;
                                }
                                else
                                {
                                    item.bloquearKilos = true;
                                }
                            }
                        }
                        catch (NullReferenceException ex)
                        {
                            // Shows the raw message and stack trace to the user.
                            await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
            return lista;
        }

        /// <summary>
        /// Static entry point for callers without an instance; it always works on
        /// AllArticulos.objArt, never on a subclass's list.
        /// </summary>
        public static void ComprobarCarrito()
        {
            ComprobarCarrito(AllArticulos.objArt);
        }

        /// <summary>
        /// Marks each product of the list that already has a main cart line (isNotRef false) and
        /// clears every quantity editor by setting Cant to 0. Reference lines do not mark an item.
        /// </summary>
        protected static void ComprobarCarrito(ObservableCollection<Articulos> lista)
        {
            foreach (Articulos item in lista)
            {
                // Only article and isNotRef are compared, not the format. So a main line in any
                // format marks the item, while addCarritoForm matches the format too.
                if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == item.Articulo && Carrito.isNotRef == false).Count() >= 1)
                {
                    item.LblAinadido = true;
                }
                else
                {
                    item.LblAinadido = false;
                }
                // Runs for every item, marked or not, so every quantity editor is cleared whenever
                // the cart is checked.
                item.Cant = 0;

            }
        }

        //Ir a Details page
        private void irDetails(object obj)
        {
            // The list stays disabled while the product is fetched, so a second tap cannot start
            // another fetch and navigation.
            ListViewOfertas.IsEnabled = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                Articulos aux = (Articulos)obj;
                // The detail page reads what this call loads, so it must finish before PushAsync.
                await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);
                ListViewOfertas.IsEnabled = true;
                // Saves the tapped row's index in the bound collection through LastItem before
                // navigating, so the constructor can scroll back to it when the page is rebuilt.
                LastItem = (ListViewOfertas.ItemsSource as ObservableCollection<Articulos>).ToList().IndexOf(aux);
                await Application.Current.MainPage.Navigation.PushAsync(new Views.ProductoDetailPage());
            });
        }

        //Ir a favoritos page
        public void irFav(object obj)
        {
            ListViewOfertas.IsEnabled = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                Articulos aux = (Articulos)obj;

                // The flag and icon change before the request. Only a thrown exception shows the
                // alert; the response status is not read, and esFav keeps its new value either
                // way.
                if (aux.esFav == true)
                {
                    aux.esFav = false;
                    aux.favIcon = "starE32.png";
                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(IPClient.IP);

                    try
                    {
                        // The request has the form /api/Favoritos/del?CodCliente=7&Articulo=123,
                        // with the customer and article codes filled in.
                        await client.GetAsync(IPClient.Ruta + "/api/Favoritos/del?CodCliente=" + ActiveUser.user.Codigo.ToString() + "&Articulo=" + aux.Articulo.ToString());
                    }
                    catch
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Error al borrar el favorito de " + aux.Articulo.ToString(), "Vale");
                    }
                }
                else
                {
                    aux.esFav = true;
                    aux.favIcon = "starF32.png";
                    HttpClient client = new HttpClient();
                    client.BaseAddress = new Uri(IPClient.IP);

                    try
                    {
                        // Same request as the removal, on the add path.
                        await client.GetAsync(IPClient.Ruta + "/api/Favoritos/add?CodCliente=" + ActiveUser.user.Codigo.ToString() + "&Articulo=" + aux.Articulo.ToString());
                    }
                    catch (Exception ex)
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Error al añadir el favorito de " + aux.Articulo.ToString(), "Vale");
                    }

                }
            });
            ListViewOfertas.IsEnabled = true;
        }

        //Cargar el lyaout
        private void cargarOfertas()
        {
            // Walks the virtual Lista, so a subclass prepares its own collection with this same
            // code.
            foreach (Articulos art in Lista)
            {
                //Cargar el comando nuevo en los items del listview
                art.ainadirAlCarro = new Command(addCarritoForm);
                // Both extra input sections start closed each time the list loads.
                art.isSecCajas = false;
                art.isSecCant = false;

                //Ocultar precios
                if (IPClient.OcultarPrecios)
                {
                    art.hayPrecios = false;
                }
                else
                {
                    art.hayPrecios = true;
                }

                //Cambiar el boton del articulo en funcion de tu unidad
                if (art.UnidadCompra == Articulos.UnidadesCompra.Peso)
                {
                    art.nombreUni = "Kilos";
                    art.nombreCajas = "Unidades";
                    art.Cajas = 0;
                    art.Cant = 0;
                }
                else if (art.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                {
                    art.nombreUni = "Unidades";
                    art.nombreCajas = "Cajas";
                    art.Cajas = 0;
                    art.Cant = 0;
                }
                else if (art.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                {
                    art.nombreUni = "Bolsas";
                    art.nombreCajas = "Cajas";
                    art.Cajas = 0;
                    art.Cant = 0;
                }

                //Ocultar Formatos
                if (IPClient.VerFormatos)
                {
                    //Mostrar formatos
                    if (art.listFormatos != null)
                    {
                        if (art.listFormatos.Count > 1)
                        {
                            art.hayFormatos = true;
                        }
                        else
                        {
                            art.hayFormatos = false;
                        }
                    }
                    else
                    {
                        art.hayFormatos = false;
                    }
                }
                else
                {
                    art.hayFormatos = false;
                }

                // Replaces any commands left from an earlier load, so they point at the current
                // instance.
                art.TapCommand = new Command(irDetails);
                art.FavCommand = new Command(irFav);
            }

            // Runs after the quantities are zeroed, as on the Catalogo page. The in-cart marks are
            // in place before the list is bound.
            ComprobarCarrito(Lista);

            // Clearing ItemsSource first makes the list rebind even when the list is the same
            // collection instance as before.
            ListViewOfertas.ItemsSource = null;
            ListViewOfertas.ItemsSource = Lista;
        }

        //Añadir al carrrito Form
        private void addCarritoForm(object obj)
        {
            double articulo = 0;
            double cant = 0;

            //Deshabilitar el listview para evitar errores raros
            ListViewOfertas.IsEnabled = false;

            // The parameter must be an Articulos item, because the cast throws for anything else.
            Articulos articuloPulsado = (Articulos)obj;
            articulo = articuloPulsado.Articulo;
            double restarprecio = 0;

            // Cantidad is what the later checks and the server request use; Cant is only ever
            // cleared here after the tap is handled.
            cant = (double)articuloPulsado.Cantidad;

            Device.BeginInvokeOnMainThread(async () =>
            {
                //Query y cálculo de precios
                //Saber consulta anterior
                Articulos query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();

                //Saber si hay referencia
                Articulos query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).FirstOrDefault();

                // Nothing was typed in either field, so the cart is left alone and the list is
                // only re-enabled.
                if (cant == 0 && articuloPulsado.Cajas == 0)
                {
                    ListViewOfertas.IsEnabled = true;
                }
                else
                {
                    //Esta duplicado el producto
                    if (query != null && query.Articulo == articulo)
                    {
                        //Controlar exepcion de afegir la mateixa quantitat
                        if (articuloPulsado.UnidadCompra == Articulos.UnidadesCompra.Peso)
                        {
                            if (query.Cantidad != cant)
                            {
                                // DisplayAlert returns true for the accept button, here "Si".
                                if (await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No") == true)
                                {
                                    //Sobreescribir artiulo
                                    var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                    var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();
                                    ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                    lineasBorradas.Add(principal);
                                    foreach (Articulos referencia in referencias)
                                    {
                                        lineasBorradas.Add(referencia);
                                    }
                                    // Every removed line, reference lines too, takes off the
                                    // PrecioTotal it added, before getArticuloCarritoQuery adds
                                    // the new lines' amount back.
                                    foreach (var item in lineasBorradas)
                                    {
                                        CarritoLista.carro.Remove(item);
                                        restarprecio = restarprecio + (double)item.PrecioTotal;
                                    }

                                    // Takes out everything the removed lines added. For example, a
                                    // main line worth 10 and a reference worth 2 take Total from
                                    // 50 to 38; if the new lines are worth 14, Total ends at 52.
                                    CarritoLista.Total -= restarprecio;

                                    // Adds the new lines and their price to carro and Total, and
                                    // tells whether anything was added.
                                    bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                    if (!anadido)
                                    {
                                        // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                        foreach (Articulos linea in lineasBorradas)
                                        {
                                            // Put back at the end of carro, so after a failed
                                            // replace these lines can sit in a different position
                                            // than before.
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
                                    // Refreshes the header counter, which the replace can change
                                    // when the new reply has more or fewer reference lines.
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                    ListViewOfertas.IsEnabled = true;
                                }
                                else
                                {
                                    //Borrar cantidad editor
                                    articuloPulsado.Cant = 0;
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                    ListViewOfertas.IsEnabled = true;
                                }
                            }
                            //Cajas y unidades
                            else if (query.Cajas != articuloPulsado.Cajas)
                            {
                                // Same replace steps as the Cantidad branch above, triggered by a
                                // different box count.
                                if (await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No") == true)
                                {
                                    //Sobreescribir artiulo
                                    var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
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

                                    CarritoLista.Total -= restarprecio;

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
                                    ListViewOfertas.IsEnabled = true;
                                }
                                else
                                {
                                    //Borrar cantidad editor
                                    articuloPulsado.Cant = 0;
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                    ListViewOfertas.IsEnabled = true;
                                }
                            }
                            else
                            {
                                // Reached when both Cantidad and Cajas match the existing line, so
                                // there is nothing to replace.
                                await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                ListViewOfertas.IsEnabled = true;

                            }
                        }
                        else
                        {
                            // For other units only Cantidad is compared: a different box count
                            // with the same Cantidad gets the "equal" message below.
                            if (query.Cantidad != cant)
                            {
                                // Same remove, re-query and restore steps as in the weight
                                // branches.
                                if (await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No") == true)
                                {
                                    //Sobreescribir artiulo
                                    var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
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
                                    // Same subtraction as in the weight branch; the new lines'
                                    // price is added back inside getArticuloCarritoQuery.
                                    CarritoLista.Total -= restarprecio;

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
                                    ListViewOfertas.IsEnabled = true;
                                }
                                else
                                {
                                    //Borrar cantidad editor
                                    articuloPulsado.Cant = 0;
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                    ListViewOfertas.IsEnabled = true;
                                }
                            }
                            else
                            {
                                // Same message as in the weight branch: the quantity matches the
                                // line already in the cart.
                                await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                ListViewOfertas.IsEnabled = true;

                            }
                        }
                    }
                    else
                    {
                        // No main line matches, so this is a plain add; it is queued again on the
                        // main thread, after the current lambda has finished.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The editor is cleared whether or not the add succeeded; the success
                            // message shows only when lines were added.
                            bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                            articuloPulsado.Cant = 0;
                            if (anadido)
                            {
                                await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha añadido correctamente", "Vale");
                            }
                            cantCarrito = CarritoLista.carro.Count().ToString();
                            OnPropertyChanged("cantCarrito");
                            ListViewOfertas.IsEnabled = true;
                        });

                    }
                }

            });
        }
        
        //Sacar información del articulo al carrito; dice si se ha añadido
        public static async Task<bool> getArticuloCarritoQuery(Articulos a)
        {
            // Numbers the returned items; the first one is built as the main line and the rest as
            // reference lines.
            int cont = 0;
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                // Cantidad is turned into text and any comma becomes a dot, so a device with a
                // comma decimal separator sends 1,5 as 1.5; Cajas is sent as it is.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + (a.Articulo).ToString() + "&codCliente=" + ActiveUser.user.Codigo.ToString() + "&cantUnidades=" + a.Cantidad.ToString().Replace(',', '.') + "&cantCajas=" + a.Cajas.ToString());
                if (response.IsSuccessStatusCode)
                {
                    string resultado = await response.Content.ReadAsStringAsync();

                    ObservableCollection<Articulos> objArt = new ObservableCollection<Articulos>();
                    objArt = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(resultado);
                    // An empty offer reply means the product has no offer, so the plain product
                    // endpoint prices it instead.
                    if (objArt.Count() != 0)
                    {
                        //Busqueda de los articulos también introduciendo las referencias.
                        foreach (var item in objArt)
                        {
                            // Counts the item before the price check, so an item with Precio 0
                            // still takes a position in the count.
                            cont++;

                            item.isAPI = true;
                            try
                            {
                                // Lines with Precio 0 are not added to the cart or to Total.
                                if (item.Precio != 0)
                                {
                                    //Poner los valores estaticos en el programa ordenado
                                    if (cont == 1)
                                    {
                                        // Copies the user's entry. If both Cant and Cajas are set,
                                        // Cant is kept; if Cant is empty, Cajas is copied (Cant 0
                                        // and Cajas 2 give Cajas 2); otherwise Cant is copied
                                        // (Cant 3 and Cajas 0 give Cant 3).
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

                                        // These flags choose how the cart shows the line: bags,
                                        // kilos, loose units or plain units.
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                                        {
                                            item.bolsas = true;
                                        }
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                        {
                                            // Uses the Cantidad and Cajas of the returned item;
                                            // getQueryProductoCarrito uses the tapped item's
                                            // values for the same decision.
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

                                        // The main line gets isNotRef false, which is what
                                        // ComprobarCarrito and addCarritoForm search for.
                                        item.isRef = true;
                                        item.isNotRef = false;

                                        item.formato = a.formato;

                                        // Priced with the tapped quantity: Precio 2.5 and Cantidad
                                        // 4 add 10 to Total, and PrecioTotal stores the same 10,
                                        // so a later replace can take exactly that back out.
                                        CarritoLista.Total += (double)item.Precio * (double)a.Cantidad;
                                        item.PrecioTotal = (double)item.Precio * (double)a.Cantidad;
                                        
                                    }//El lloc de la referencia està al reves que el normal
                                    else
                                    {
                                        // Reference lines are marked isNotRef true, so the
                                        // duplicate checks find them through ArticuloReferencia
                                        // and not through Articulo.
                                        item.normal = true;
                                        item.isRef = false;
                                        item.isNotRef = true;
                                        if (item.Precio == 0)
                                        {
                                            item.PrecioTotal = 0;
                                        }
                                        else
                                        {
                                            // Reference lines are also priced with the tapped
                                            // product's Cantidad, not with a quantity of their
                                            // own.
                                            CarritoLista.Total += (double)item.Precio * (double)a.Cantidad;
                                            item.PrecioTotal = (double)item.Precio * (double)a.Cantidad;
                                        }
                                    }

                                    //Calcular unidades, cada caja te cambia el numero de unidades.
                                    if (item.Cajas > 0 && item.UnidadesCaja > 0)
                                    {
                                        if (item.Cant == null || item.Cant == 0)
                                        {
                                            item.Cant = item.Cajas * item.UnidadesCaja; ;
                                        }
                                    }

                                    // Set on every line added, main or reference.
                                    item.isCant = true;
                                    // PrecioTotal is set before the add, so whatever later removes
                                    // this line can subtract it.
                                    CarritoLista.carro.Add(item);
                                }
                            }
                            catch (NullReferenceException ex)
                            {
                                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                            }
                        }
                    }
                    else
                    {
                        //Si la consulta da nula
                        return await getQueryProductoCarrito(a);
                    }


                }
                else
                {
                    //Si la consulta da nula
                    return await getQueryProductoCarrito(a);
                }

            }
            catch (Exception ex)
            {
                // Any failure outside the per-item catch shows the raw error and reports that
                // nothing was added.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                return false;
            }
            // Reached once the offer reply has been processed; both fallback paths return before
            // this point.
            return true;
        }

        //Query si no hay oferta; dice si se ha añadido
        public static async Task<bool> getQueryProductoCarrito(Articulos aux)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                // The customer parameter here is spelled codClient, unlike the offer endpoint's
                // codCliente.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo.ToString() + "&codClient=" + ActiveUser.user.Codigo.ToString());
                if (response.IsSuccessStatusCode)
                {
                    string resultado = await response.Content.ReadAsStringAsync();

                    // The endpoint returns a single product, so at most one line, a main line, is
                    // added.
                    Articulos objArt = JsonConvert.DeserializeObject<Articulos>(resultado);

                    objArt.isAPI = true;

                    objArt.isRef = true;
                    objArt.isNotRef = false;
                    // Priced like the offer path: Precio times the tapped Cantidad, added to Total
                    // and kept in PrecioTotal for later subtraction.
                    CarritoLista.Total += (double)objArt.Precio * (double)aux.Cantidad;
                    objArt.PrecioTotal = (double)objArt.Precio * (double)aux.Cantidad;
                    objArt.isCant = true;
                    if (IPClient.VerFormatos)
                    {
                        objArt.formato = aux.formato;
                    }
                    else
                    {
                        objArt.formato = null;
                    }

                    // Unlike the offer path, these flags follow the tapped item's UnidadCompra,
                    // Cantidad and Cajas, not the returned product's.
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                    {
                        objArt.bolsas = true;
                    }
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Peso)
                    {
                        if (aux.Cantidad == 0 || aux.Cantidad == null)
                        {
                            objArt.unidadesC = true;
                        }
                        else if (aux.Cajas == 0 || aux.Cajas == null)
                        {
                            objArt.kilos = true;
                        }
                    }
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                    {
                        objArt.normal = true;
                    }

                    // Same rule as the offer path for which of Cant or Cajas is copied onto the
                    // line.
                    if (aux.Cant != null && aux.Cant != 0 && aux.Cajas != null && aux.Cajas != 0)
                    {
                        objArt.Cant = aux.Cant;
                    }
                    else if (aux.Cant == 0 || aux.Cant == null)
                    {
                        objArt.Cajas = aux.Cajas;
                    }
                    else if (aux.Cajas == 0 || aux.Cajas == null)
                    {
                        objArt.Cant = aux.Cant;
                    }
                    CarritoLista.carro.Add(objArt);
                    return true;
                }
                else
                {
                    // An error status shows a generic message and falls through to return false.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
                }
            }
            catch (NullReferenceException ex)
            {
                // Null references show the raw message and trace; every other exception shows the
                // generic message, and both return false.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            return false;
        }

        //Ir a carrito
        private void irCarro()
        {
            // The navigation task is not awaited; the method returns as soon as the push starts.
            Application.Current.MainPage.Navigation.PushAsync(new Views.Carrito());
        }

        //Refrescar pagina
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With CallerMemberName, a call made from inside a property setter passes that
            // property's name without spelling it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Every change notification in this class goes through this method, so a subclass can
            // override it to see or add to them.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
