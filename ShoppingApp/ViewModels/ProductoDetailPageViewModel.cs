/*
 * Backs a product detail page whose article and cart live in static state shared with the rest of
 * the app: the selected article in AllArticulos.objSelectArt, the cart lines in CarritoLista.carro
 * and the running amount in CarritoLista.Total. getQueryProducto fills objSelectArt from the
 * article API, and objSelectArt must hold an article before the view model is built, since the
 * constructor's cargarArticulo dereferences it without a guard. cargarArticulo attaches the
 * favourite and add commands to that article and resets its form fields. The add command runs
 * addCarritoForm, which looks for an existing line, may ask to replace it, and then calls
 * getArticuloCarritoQuery. That helper adds a reference line plus offer lines from the offer API,
 * or falls back to getQueryProductoCarrito for the plain article; each line these helpers add
 * raises Total by its PrecioTotal, and each line removed lowers it by the same amount.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Xamarin.Forms;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Exposes Articulo and cantCarrito to bindings and raises PropertyChanged whenever either
    /// setter runs; most other work reads and writes the static article and cart directly.
    /// </summary>
    class ProductoDetailPageViewModel : INotifyPropertyChanged
    {
        //Variables  
        //Var para mostrar articulo
        public static Articulos articuloSelec { get; set; }

        //Var para añadir al carro
        public Command ainadirAlCarro { get; set; }
        public Command FavCommand { get; set; }

        //Comandos del Xaml con variables
        public Articulos _Articulo { get; set; }
        /// <summary>
        /// After cargarArticulo this is the same instance as AllArticulos.objSelectArt, so a change
        /// made through either name changes one object. The setter raises PropertyChanged on every
        /// assignment, even when it is given the instance it already holds, and that is what lets a
        /// repeat call of cargarArticulo refresh the page.
        /// </summary>
        public Articulos Articulo
        {
            get
            {
                return _Articulo;
            }
            set
            {
                _Articulo = value;
                OnPropertyChanged("Articulo");
            }
        }
        public Command isRefreshing { get; set; }
        /// <summary>
        /// Set in the constructor to irCarro, which opens the cart page.
        /// </summary>
        public Command irAlCarro { get; set; }
        public string _cantCarrito { get; set; }
        /// <summary>
        /// Text of the cart line count. Offer lines count as well as reference lines, so one
        /// article added with two offer lines shows "3". addCarritoForm refreshes it after each tap
        /// that gets past its zero-quantity check, whatever the outcome.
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
        Entry _txtCant { get; set; }
        Entry txtCant
        {
            get
            {
                return _txtCant;
            }
            set
            {
                _txtCant = value;
                OnPropertyChanged("txtCant");
            }
        }

        //Variables de configuracion
        public bool unidadesEditables { get; set; }

        /// <summary>
        /// Order matters here. cargarArticulo prepares the shared article and binds it.
        /// ComprobarCarrito then recomputes LblAinadido with its stricter test, which counts only
        /// lines that are not offer lines, and zeroes Cant, so the page ends with that stricter
        /// result.
        /// </summary>
        public ProductoDetailPageViewModel()
        {
            // Read once, here; a later change to Configuracion.unidadesEditables does not reach a
            // view model that has already been built.
            unidadesEditables = Configuracion.unidadesEditables;
            txtCant = txtCant;

            //Pillar numero de lineas carrito
            cantCarrito = CarritoLista.carro.Count().ToString();
            //Lanzar comandos
            irAlCarro = new Command(irCarro);
            //Notificar Cambio
            OnPropertyChanged("cantCarrito");
            //Cargar articulo
            cargarArticulo();
            //Comprobar si esta dentro del carrito
            ComprobarCarrito();
        }


        /// <summary>
        /// Loads one article for the current client and leaves it in AllArticulos.objSelectArt with
        /// its display flags set; callers read the result from there, not from the task. On a
        /// failed status the previous objSelectArt is kept and an alert is shown.
        /// </summary>
        public async static Task getQueryProducto(double idArticulo)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);

                // The client code comes from ActiveUser.user. If that is null, the access throws a
                // NullReferenceException and the first outer catch shows its details.
                HttpResponseMessage resp = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + idArticulo + "&codClient=" + ActiveUser.user.Codigo);

                if (resp.IsSuccessStatusCode)
                {
                    String objetoJson = await resp.Content.ReadAsStringAsync();
                    //Conversion del Json a objeto
                    AllArticulos.objSelectArt = new Articulos();
                    // A body of "null" deserializes to null, so the first flag assignment below
                    // throws and the inner catch shows the exception text. If deserialization
                    // itself throws, objSelectArt stays the empty Articulos created just above and
                    // the outer catch shows the generic message.
                    AllArticulos.objSelectArt = JsonConvert.DeserializeObject<Articulos>(objetoJson);

                    try
                    {
                        AllArticulos.objSelectArt.isAPI = true;
                        // The empty star is the default and the filled star marks a favourite.
                        // hayFavoritos ends up mirroring IPClient.VerFavoritos, whatever the first
                        // assignment set.
                        AllArticulos.objSelectArt.favIcon = "starE32.png";
                        AllArticulos.objSelectArt.hayFavoritos = true;
                        if (AllArticulos.objSelectArt.esFav == true)
                            AllArticulos.objSelectArt.favIcon = "starF32.png";
                        //Mostrar favoritos o no
                        if (IPClient.VerFavoritos == true)
                            AllArticulos.objSelectArt.hayFavoritos = true;
                        else
                            AllArticulos.objSelectArt.hayFavoritos = false;

                        //Mostrar Imagen real
                        if (AllArticulos.objSelectArt.Imagen == null)
                            AllArticulos.objSelectArt.ImagenFormat = null;
                        else
                            AllArticulos.objSelectArt.ImagenFormat = AllArticulos.objSelectArt.Imagen;

                        //Mostrar formatos o no
                        if (IPClient.VerFormatos == true)
                        {
                            // hayFormatos is true only when formats are enabled and the list has
                            // at least two entries. A list of one has nothing to choose between,
                            // so it stays false, as does a null list.
                            if (AllArticulos.objSelectArt.listFormatos != null)
                            {
                                if (AllArticulos.objSelectArt.listFormatos.Count > 1)
                                    AllArticulos.objSelectArt.hayFormatos = true;
                                else
                                    AllArticulos.objSelectArt.hayFormatos = false;

                            }
                            else
                            {
                                AllArticulos.objSelectArt.hayFormatos = false;
                            }
                        }
                        else
                            AllArticulos.objSelectArt.hayFormatos = false;

                        // Applies only when BloquearKilos is on: weight articles get bloquearKilos
                        // false and every other unit gets true. With the setting off, the
                        // deserialized value is left as it is.
                        if (IPClient.BloquearKilos == true)
                        {
                            if (AllArticulos.objSelectArt.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                AllArticulos.objSelectArt.bloquearKilos = false;
                            else
                                AllArticulos.objSelectArt.bloquearKilos = true;
                        }





                    }
                    catch (NullReferenceException ex)
                    {
                        // Only a NullReferenceException is caught here, and its message and stack
                        // trace go into the alert.
                        await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                    }
                    
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
                }
            }
            catch (NullReferenceException ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
            catch (Exception)
            {
                // Other failures, such as a network error, a bad base address or malformed JSON,
                // get the generic loading message instead of details.
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
        }

        //Funcion para comprobar si hay un articulo dentro del carrito y así cambiar entre añadir o no
        public static void ComprobarCarrito()
        {
            // LblAinadido is true only when exactly one line that is not an offer line carries
            // this article number. For example, two reference lines of the same article in
            // different formats count 2 and give false. Cant is reset to 0 either way. A
            // NullReferenceException, for instance when no article is selected, is swallowed and
            // nothing changes.
            try
            {
                //Comprobar si el articulo esta en el carro para cambiar el boton
                if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == AllArticulos.objSelectArt.Articulo && Carrito.isNotRef == false).Count() == 1)
                {
                    AllArticulos.objSelectArt.LblAinadido = true;
                }
                else
                {
                    AllArticulos.objSelectArt.LblAinadido = false;
                }
                AllArticulos.objSelectArt.Cant = 0;
            }
            catch (NullReferenceException)
            {
            }

        }


        /// <summary>
        /// Toggles the favourite state of AllArticulos.objSelectArt rather than of obj, then sends
        /// the matching del or add request. The flag and icon flip before the request is sent. Only
        /// a thrown exception produces an alert, and it leaves the flipped state in place.
        /// </summary>
        public async static Task irFav(object obj)
        {
            Articulos aux = AllArticulos.objSelectArt;
            if (aux.esFav == true)
            {
                aux.esFav = false;
                aux.favIcon = "starE32.png";

                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);

                try
                {
                    // Favourites are changed through GET requests that carry the client code and
                    // the article number; the reply is not inspected.
                    await client.GetAsync(IPClient.Ruta + "/api/Favoritos/del?CodCliente=" + ActiveUser.user.Codigo + "&Articulo=" + aux.Articulo);
                }
                catch
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Error al borrar el favorito de " + aux.Articulo, "Vale");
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
                    await client.GetAsync(IPClient.Ruta + "/api/Favoritos/add?CodCliente=" + ActiveUser.user.Codigo + "&Articulo=" + aux.Articulo);
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Error", "Error al añadir el favorito de " + aux.Articulo, "Vale");
                }
            }


        }

        /// <summary>
        /// Resets the shared article for a fresh entry and binds it to Articulo. addCarritoForm
        /// calls it again after each replace or add so that the form clears. Its LblAinadido test
        /// counts every line with this article number, offer lines included, so its result can
        /// differ from ComprobarCarrito's.
        /// </summary>
        private void cargarArticulo()
        {
            //Comprobar si el articulo esta en el carro para cambiar el boton
            if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == AllArticulos.objSelectArt.Articulo).Count() == 1)
            {
                AllArticulos.objSelectArt.LblAinadido = true;
            }
            else
            {
                AllArticulos.objSelectArt.LblAinadido = false;
            }

            // Both section flags start hidden on each call.
            AllArticulos.objSelectArt.isSecCajas = false;

            AllArticulos.objSelectArt.isSecCant = false;


            // The page binds favourites and adding through commands stored on the article itself.
            // Each call replaces them with new Command instances.
            AllArticulos.objSelectArt.FavCommand = new Command(async () =>
            {
                await irFav(this);
            }); ;

            //Mostar precios en funcion de parametro.
            if (IPClient.OcultarPrecios == true)
                AllArticulos.objSelectArt.hayPrecios = false;
            else
                AllArticulos.objSelectArt.hayPrecios = true;

            //Añadir comando para añadir al carro y otros necesirios
            AllArticulos.objSelectArt.ainadirAlCarro = new Command(addCarritoForm);
            // Labels and emptied counters depend on the purchase unit: Peso shows Kilos and
            // Unidades, Unidades shows Unidades and Cajas, and Bolsas shows Bolsas and Cajas. Any
            // other UnidadCompra keeps its previous labels and counters.
            if (AllArticulos.objSelectArt.UnidadCompra == Articulos.UnidadesCompra.Peso)
            {
                AllArticulos.objSelectArt.nombreUni = "Kilos";
                AllArticulos.objSelectArt.nombreCajas = "Unidades";
                AllArticulos.objSelectArt.Cajas = 0;
                AllArticulos.objSelectArt.Cant = 0;
            }
            else if (AllArticulos.objSelectArt.UnidadCompra == Articulos.UnidadesCompra.Unidades)
            {
                AllArticulos.objSelectArt.nombreUni = "Unidades";
                AllArticulos.objSelectArt.nombreCajas = "Cajas";
                AllArticulos.objSelectArt.Cajas = 0;
                AllArticulos.objSelectArt.Cant = 0;
            }
            else if (AllArticulos.objSelectArt.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
            {
                AllArticulos.objSelectArt.nombreUni = "Bolsas";
                AllArticulos.objSelectArt.nombreCajas = "Cajas";
                AllArticulos.objSelectArt.Cajas = 0;
                AllArticulos.objSelectArt.Cant = 0;
            }

            //Mostrar formatos o no
            if (IPClient.VerFormatos == true)
            {
                // Same rule as in getQueryProducto: true only when formats are enabled and there
                // is more than one format.
                if (AllArticulos.objSelectArt.listFormatos != null)
                {
                    if (AllArticulos.objSelectArt.listFormatos.Count > 1)
                        AllArticulos.objSelectArt.hayFormatos = true;
                    else
                        AllArticulos.objSelectArt.hayFormatos = false;

                }
                else
                {
                    AllArticulos.objSelectArt.hayFormatos = false;
                }
            }
            else
                AllArticulos.objSelectArt.hayFormatos = false;

            // The second assignment replaces the new empty object, so Articulo ends up holding the
            // shared instance and the setter fires twice.
            Articulo = new Articulos();
            Articulo = AllArticulos.objSelectArt;
        }

        /// <summary>
        /// Runs when the add command fires. obj must be the Articulos the page passes as the
        /// command parameter, or the cast fails. There are three outcomes: nothing happens when
        /// quantity and boxes are both zero, a plain add happens when no reference line has this
        /// article and format, and otherwise the tap is compared against the existing line and may
        /// replace it.
        /// </summary>
        private void addCarritoForm(object obj)
        {
            Articulos articuloPulsado = (Articulos)obj;
            double articulo = 0;

            articulo = articuloPulsado.Articulo;

            //Obtener datos para calcular el total
            double restarprecio = 0;
            double cant = 0;

            // cant is compared against the Cantidad of the line already in the cart to detect a
            // change.
            cant = (double)articuloPulsado.Cantidad;

            // The lookups and dialogs are queued onto the main thread, so this method returns
            // before the cart changes.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // query is the existing reference line for this article and format. query1 is
                    // the first offer line that points at this article, whatever its format.
                    Articulos query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                    Articulos query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).FirstOrDefault();

                    // A tap with Cantidad 0 and Cajas 0 does nothing at all: no message and no
                    // count refresh.
                    if (cant != 0 || (articuloPulsado.Cajas != 0))
                    {
                        //Cuando el articulo existe, y se selecciona el primario
                        if (query != null && query.Articulo == articulo)
                        {
                            // Weight articles compare Cantidad first and then Cajas. The last else
                            // further down belongs to this if, so other units compare only
                            // Cantidad. For example, a unit article in the cart with Cantidad 6,
                            // tapped again with Cantidad 6 and different Cajas, gets the
                            // equal-quantity message.
                            if (articuloPulsado.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                if (query.Cantidad != cant)
                                {
                                    bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    if (reemplazar == true)
                                    {
                                        // Repeats the lookups above to collect the reference line
                                        // and, through ToList taken before any removal, every
                                        // offer line tied to the article. lineasBorradas keeps
                                        // them so they can go back if the new add fails.
                                        var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();

                                        ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos> ();

                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias)
                                            lineasBorradas.Add(referencia);

                                        // The reference line and all its offer lines leave the
                                        // cart, each taking off the total the PrecioTotal it added.
                                        foreach (var item in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(item);
                                            restarprecio = restarprecio + (double)item.PrecioTotal;
                                                
                                        }
                                        
                                        // Worked example: a reference line of 10.00 and one offer
                                        // line of 2.50 give restarprecio 12.50, so a Total of
                                        // 40.00 drops to 27.50 before the new lines are priced.
                                        CarritoLista.Total = CarritoLista.Total - restarprecio;

                                        //Comprobacion para el articulo
                                        bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                        if (!anadido)
                                        {
                                            // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                            foreach (Articulos linea in lineasBorradas)
                                            {
                                                // Restored lines are appended, so they may sit at a
                                                // different position in the cart than before.
                                                CarritoLista.carro.Add(linea);
                                            }
                                            CarritoLista.Total += restarprecio;
                                        }
                                        // Runs whether or not the add succeeded, clearing the form
                                        // and rebinding the shared article.
                                        cargarArticulo();
                                        articuloPulsado.Cant = 0;

                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old reference line take the Cant of an offer
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }

                                        // The count is refreshed after the replace so it reflects
                                        // the removed and added lines.
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                    else
                                    {
                                        // Declining leaves the cart and Total untouched; only the
                                        // entered Cant is cleared.
                                        articuloPulsado.Cant = 0;
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                }
                                else if (query.Cajas != articuloPulsado.Cajas)
                                {
                                    // Same replace sequence as above. It is reached only by weight
                                    // articles whose Cantidad matches the line in the cart but
                                    // whose Cajas differ, such as 2.5 kilos with 1 unit in the
                                    // cart and 2.5 kilos with 3 units tapped.
                                    bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    if (reemplazar == true)
                                    {
                                        var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();

                                        ObservableCollection < Articulos >  lineasBorradas = new ObservableCollection<Articulos>();
                                            
                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias)
                                            lineasBorradas.Add(referencia);
                                        
                                        foreach (var item in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(item);
                                            restarprecio = restarprecio + (double)item.PrecioTotal;
                                        }
                                        

                                        CarritoLista.Total = CarritoLista.Total - restarprecio;

                                        //Comprobacion para el articulo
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

                                        cargarArticulo();
                                        articuloPulsado.Cant = 0;

                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old reference line take the Cant of an offer
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }

                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");

                                    }
                                    else
                                    {
                                        articuloPulsado.Cant = 0;
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }

                                }
                                else
                                {
                                    // Equal values leave nothing to replace: the line stays, and
                                    // only Cant is cleared.
                                    await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");

                                    articuloPulsado.Cant = 0;
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                }
                            else
                            {
                                // For units other than weight: the same replace sequence, compared
                                // on Cantidad alone.
                                if (query.Cantidad != cant)
                                {
                                    bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    if (reemplazar == true)
                                    {
                                        var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();

                                        ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();

                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias)
                                            lineasBorradas.Add(referencia);

                                        foreach (var item in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(item);
                                            restarprecio = restarprecio + (double)item.PrecioTotal;
                                        }

                                        CarritoLista.Total = CarritoLista.Total - restarprecio;

                                        //Comprobacion para el articulo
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

                                        cargarArticulo();
                                        articuloPulsado.Cant = 0;

                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old reference line take the Cant of an offer
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }

                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");

                                    }
                                    else
                                    {
                                        articuloPulsado.Cant = 0;
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");

                                    articuloPulsado.Cant = 0;
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                }
                            }
                        }
                        else
                        {
                            // No reference line matches this article and format, so this is a
                            // plain add. The same article in another format also ends up here and
                            // gets a line of its own. This block is queued separately, so the try
                            // around it does not cover it.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                cargarArticulo();
                                articuloPulsado.Cant = 0;

                                if (anadido)
                                {
                                    // The helpers have already shown their failures, so only
                                    // success gets a message here.
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha añadido correctamente", "Vale");
                                }

                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                            });
                        }
                    }


                }
                catch (Exception ex)
                {
                    // Shows the exception text for any failure in the lookups and
                    // compare-and-replace paths above.
                    await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                }
            });
        }

        /// <summary>
        /// Asks the offer API which lines to add for article a. The first item in the reply becomes
        /// the reference line; each later one becomes an offer line linked by ArticuloReferencia.
        /// An empty reply or a failed status falls back to getQueryProductoCarrito, which adds the
        /// plain article. Returns whether the lines were added.
        /// </summary>
        public async static Task<bool> getArticuloCarritoQuery(Articulos a)
        {
            // cont numbers every reply item, priced or not, and only item 1 can become the
            // reference line. If item 1 has Precio 0 it is skipped, so no reference line is added
            // and item 2 still becomes an offer line.
            int cont = 0;
            try
            {
                //Query para comporbar los descuentos de un articulo
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                
                // Decimal commas in Cantidad become points, so 1,5 under a comma-decimal culture
                // is sent as 1.5. Cajas is sent as written.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + a.Articulo + "&codCliente=" + ActiveUser.user.Codigo + "&cantUnidades=" + a.Cantidad.ToString().Replace(',', '.') + "&cantCajas=" + a.Cajas);



                if (response.IsSuccessStatusCode)
                {
                    // A body of "null" gives a null collection, and Count below then throws; the
                    // outer catch shows the error and returns false.
                    ObservableCollection<Articulos> query = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(await response.Content.ReadAsStringAsync());


                    // An empty list means the offer API returned no lines, so the plain article is
                    // added instead.
                    if (query.Count() != 0)
                    {
                        //Solo hacer si hay algun articulo en la query
                        foreach (var item in query)
                        {
                            cont++;
                            //Datos para el acceso por API al articulo
                            item.isAPI = true;
                            try
                            {
                                // Items priced 0 never enter the cart or the total.
                                if (item.Precio != 0)
                                {
                                    if (cont == 1)
                                    {
                                        // This decides which counter the reference line copies.
                                        // With both Cant and Cajas set, only Cant is copied; with
                                        // Cant 0 or null, Cajas is copied; with Cajas 0 or null,
                                        // Cant is copied. For example, Cant 3 with Cajas 0 gives
                                        // item.Cant 3, and Cant 0 with Cajas 2 gives item.Cajas 2.
                                        if (a.Cant != null && a.Cant != 0 && a.Cajas != null && a.Cajas != 0)
                                        {
                                            item.Cant = a.Cant;
                                        }
                                        else
                                        {
                                            if (a.Cant == 0 || a.Cant == null)
                                            {
                                                item.Cajas = a.Cajas;
                                            }
                                            else if (a.Cajas == 0 || a.Cajas == null)
                                            {
                                                item.Cant = a.Cant;
                                            }

                                        }

                                        if (IPClient.VerFormatos == true)
                                        {
                                            item.formato = a.formato;
                                        }
                                        else
                                        {
                                            item.formato = null;
                                        }


                                        //Comprobacion para bolsas
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                                            item.bolsas = true;

                                        //Comprobacion para kilos
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                            if (item.Cantidad == null || item.Cantidad == 0)
                                                item.unidadesC = true;
                                            else if (item.Cajas == 0 || item.Cajas == null)
                                                item.kilos = true;
                                        //Comprobacion para unidad
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                                            item.normal = true;

                                        item.isRef = true;
                                        item.isNotRef = false;
                                        // Sets formato to the requested one whatever VerFormatos
                                        // holds, so the reference line always carries a.formato,
                                        // which is the value addCarritoForm matches existing lines
                                        // on.
                                        item.formato = a.formato;

                                        //Añadir al carro y calculo del precio total
                                        CarritoLista.Total += (double)item.Precio * (double)a.Cantidad;
                                        item.PrecioTotal = (double)item.Precio * (double)a.Cantidad;
                                        
                                    }
                                    else
                                    {
                                        // Later items are offer lines: isNotRef true marks them,
                                        // and each is priced at its own Precio times the same
                                        // requested Cantidad.
                                        item.normal = true;
                                        item.isRef = false;
                                        item.isNotRef = true;
                                        if (item.Precio == 0)
                                        {
                                            item.PrecioTotal = 0;
                                        }
                                        else
                                        {
                                            CarritoLista.Total += (double)item.Precio * (double)a.Cantidad;
                                            item.PrecioTotal = (double)item.Precio * (double)a.Cantidad;
                                        }
                                            
                                    }
                                    item.isCant = true;
                                    CarritoLista.carro.Add(item);
                                }
                            }
                            catch (NullReferenceException ex)
                            {
                                // A NullReferenceException on one item is shown, and the loop goes
                                // on with the next, so the method can still return true.
                                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                            }
                        }
                        
                    }
                    else
                    {
                        // An empty reply, or a non-success status below, hands the work to
                        // getQueryProductoCarrito, and its result is returned as it is.
                        return await getQueryProductoCarrito(a);
                    }



                }
                else
                {
                    return await getQueryProductoCarrito(a);
                }
            }
            catch (Exception ex)
            {

                // Network errors, bad JSON and the null-body case end here with false.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                return false;
            }
            // Reached after the loop even when every item had Precio 0 and nothing was added.
            return true;

        }

        /// <summary>
        /// Adds the article itself as a reference line at its list price, with no offer lines. The
        /// unit flags come from the requested article aux, not from the reply. Returns whether it
        /// was added.
        /// </summary>
        public async static Task<bool> getQueryProductoCarrito(Articulos aux)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);

                // Uses the same article endpoint as getQueryProducto, but the result goes into a
                // new cart line and objSelectArt is left alone.
                HttpResponseMessage resp = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo + "&codClient=" + ActiveUser.user.Codigo);

                if (resp.IsSuccessStatusCode)
                {
                    String objetoJson = await resp.Content.ReadAsStringAsync();
                    //Conversion del Json a objeto
                    Articulos carritoAux = JsonConvert.DeserializeObject<Articulos>(objetoJson);
                    carritoAux.isAPI = true;
                    carritoAux.isRef = true;
                    carritoAux.isNotRef = false;
                    // Priced at the list Precio times the requested Cantidad, with the same amount
                    // stored as PrecioTotal so a later replace can subtract it.
                    CarritoLista.Total += (double)carritoAux.Precio * (double)aux.Cantidad;
                    carritoAux.PrecioTotal = (double)carritoAux.Precio * (double)aux.Cantidad;
                    carritoAux.isCant = true;
                    //Mostrar formatos o no
                    if (IPClient.VerFormatos == true)
                    {
                        carritoAux.formato = aux.formato;
                    }
                    else
                    {
                        carritoAux.formato = null;
                    }

                    //Comprobacion para bolsas
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                        carritoAux.bolsas = true;

                    //Comprobacion para kilos
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Peso)
                        if (aux.Cantidad == null || aux.Cantidad == 0)
                            carritoAux.unidadesC = true;
                        else if (aux.Cajas == 0 || aux.Cajas == null)
                            carritoAux.kilos = true;

                    //Comprobacion para unidad
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                        carritoAux.normal = true;


                    // Same copy rule as the reference line in getArticuloCarritoQuery: Cant when
                    // both counters are set, otherwise whichever one is nonzero.
                    if (aux.Cant != null && aux.Cant != 0 && aux.Cajas != null && aux.Cajas != 0)
                    {
                        carritoAux.Cant = aux.Cant;
                    }
                    else
                    {
                        if (aux.Cant == 0 || aux.Cant == null)
                            carritoAux.Cajas = aux.Cajas;
                        else if (aux.Cajas == 0 || aux.Cajas == null)
                            carritoAux.Cant = aux.Cant;

                    }

                    CarritoLista.carro.Add(carritoAux);
                    return true;

                }
                else
                {
                    // A non-success status shows the loading message and falls through to return
                    // false.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
                }
            }
            catch (NullReferenceException ex)
            {
                // A body of "null" leaves carritoAux null, so the first assignment throws and the
                // details are shown; nothing has been added to Total by then.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            return false;
        }

        /// <summary>
        /// Each call pushes a new Carrito page onto the current main page's navigation without
        /// awaiting it.
        /// </summary>
        private void irCarro()
        {
            Application.Current.MainPage.Navigation.PushAsync(new Carrito());
        }

        //Cosas necesarias para el Notify de los datos

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Takes the caller's member name by default. The setters in this class use
            // OnPropertyChanged below with explicit names instead. With no subscribers, nothing is
            // raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
