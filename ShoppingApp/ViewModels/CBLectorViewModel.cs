/*
 * Drives a barcode-lookup screen: it scans a code with the camera, fetches the matching article
 * from the server and lets the user add it to the shared cart. A scan only stores its text in the
 * static resultado; the constructor then reads it through cargarDatos, which calls getQueryCB,
 * prepares the fetched article with cargarArticulo and ComprobarCarrito, and flips isVisible and
 * isNotVisible. The add command runs addCarritoForm, which either adds new lines through
 * getArticuloCarritoQuery (falling back to getQueryProductoCarrito) or, when the article and
 * format already have a main line, asks before replacing that line and its offer lines. State is
 * shared through static members of AllArticulos, CarritoLista and IPClient: the cart list, its
 * running Total, the server address and display switches. addCarritoForm refreshes cantCarrito
 * after each cart change it makes, so the bound count stays current.
 */
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using ShoppingApp.Controls;
using ShoppingApp.Views;


namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// View model bound to the barcode screen; its setters raise PropertyChanged so bound controls
    /// refresh when the shown article, scan text, visibility flags or cart count change.
    /// </summary>
    class CBLectorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Last scanned text, shared by every instance because it is static. The scanner callback
        /// in abrirLector writes it and the constructor reads it, and cargarDatos is called only
        /// from the constructor, so a scan is looked up only when a new instance is built.
        /// </summary>
        public static string resultado;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Opens the camera scanner through abrirLector.
        /// </summary>
        public Command codBarras { get; set; }
        /// <summary>
        /// Pushes the cart page through irCarro.
        /// </summary>
        public Command irAlCarro { get; set; }
        /// <summary>
        /// Public backing store for Articulo; setting it directly raises no change notification, so
        /// code that needs the view to refresh goes through Articulo.
        /// </summary>
        public Articulos _Articulo { get; set; }
        /// <summary>
        /// Article shown on screen; cargarArticulo sets it to the shared AllArticulos.objCBArt.
        /// </summary>
        public Articulos Articulo { get { return _Articulo; } set { _Articulo = value; OnPropertyChanged(nameof(Articulo)); } }
        public string _result { get; set; }
        /// <summary>
        /// Scanned text shown on screen; it is set once from resultado in the constructor.
        /// </summary>
        public string result
        {
            get { return _result; }
            set
            {
                _result = value; OnPropertyChanged(nameof(result));
            }
        }
        public bool _isVisible { get; set; }
        /// <summary>
        /// True only after a lookup found the article; every path in cargarDatos sets it as the
        /// opposite of isNotVisible.
        /// </summary>
        public bool isVisible 
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value; OnPropertyChanged(nameof(isVisible));
            }
        }
        public bool _isNotVisible { get; set; }
        /// <summary>
        /// True when there is no code, when the code is the not-entered marker, or when the lookup
        /// failed.
        /// </summary>
        public bool isNotVisible
        {
            get { return _isNotVisible; }
            set
            {
                _isNotVisible = value; OnPropertyChanged(nameof(isNotVisible));
            }
        }

        public string _cantCarrito { get; set; }
        /// <summary>
        /// Number of lines in CarritoLista.carro as text, not the sum of quantities; each line,
        /// offer lines included, counts once.
        /// </summary>
        public string cantCarrito
        {
            get { return _cantCarrito; }
            set { _cantCarrito = value; OnPropertyChanged(nameof(cantCarrito)); }
        }


        /// <summary>
        /// Sets up the commands, copies the last scan into result and the current cart line count
        /// into cantCarrito, then starts the lookup; the constructor returns before that lookup
        /// finishes.
        /// </summary>
        public CBLectorViewModel()
        {
            codBarras = new Command(abrirLector);
            irAlCarro = new Command(irCarro);
            // result may be null or the not-entered marker, exactly as resultado holds it.
            result = resultado;
            cantCarrito = CarritoLista.carro.Count().ToString();
            OnPropertyChanged(nameof(cantCarrito));
            cargarDatos();
        }


        /// <summary>
        /// Chooses which half of the screen to show from resultado. With no code, or with the
        /// not-entered marker, the not-found state is set at once. Otherwise the lookup is queued
        /// on the main thread, so until it ends isVisible and isNotVisible both keep their default
        /// false.
        /// </summary>
        private void cargarDatos()
        {
            if (string.IsNullOrEmpty(resultado))
            {
                isNotVisible = true;
                isVisible = false;
                return;
            }
            else if (resultado == "Código no introducido")
            {
                isNotVisible = true;
                isVisible = false;
                return;
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                       // getQueryCB fills AllArticulos.objCBArt and has already shown an alert
                       // whenever it returns false.
                       var encontrado = await getQueryCB(resultado);
                       if (encontrado)
                       {


                           // The fetched article's add command is pointed at addCarritoForm, which
                           // casts its command parameter to Articulos.
                           AllArticulos.objCBArt.ainadirAlCarro = new Command(addCarritoForm);


                           // cargarArticulo has to run after the lookup, because it reads the
                           // newly stored objCBArt and publishes it through Articulo.
                           cargarArticulo();
                           // ComprobarCarrito works on AllArticulos.objSelectArt, not on the
                           // scanned objCBArt, and clears that object's Cant.
                           ComprobarCarrito();
                           isNotVisible = false;
                           isVisible = true;
                           

                       }
                       else
                       {
                           isNotVisible = true;
                           isVisible = false;
                       }
                });
            }
            
        }

        /// <summary>
        /// Prepares the scanned article for the form: it sets labels, counters and visibility flags
        /// on AllArticulos.objCBArt, then assigns it to Articulo, which raises the change for the
        /// view.
        /// </summary>
        private void cargarArticulo()
        {
            // The added label shows only when exactly one cart line has this article number,
            // whatever its format or offer flag; with two lines, say one per format, the count is
            // 2 and the label stays hidden.
            if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == AllArticulos.objCBArt.Articulo).Count() == 1)
            {
                AllArticulos.objCBArt.LblAinadido = true;

            }
            else
            {
                AllArticulos.objCBArt.LblAinadido = false;
            }
            
            AllArticulos.objCBArt.ainadirAlCarro = new Command(addCarritoForm);


            // Both secondary input sections start hidden each time the article is prepared.
            AllArticulos.objCBArt.isSecCajas = false;
            AllArticulos.objCBArt.isSecCant = false;

            // Prices are shown unless the shared OcultarPrecios switch is on.
            if (IPClient.OcultarPrecios == true)
            {
                AllArticulos.objCBArt.hayPrecios = false;
            }
            else
            {
                AllArticulos.objCBArt.hayPrecios = true;
            }

            AllArticulos.objCBArt.isAPI = true;

            // Unit labels follow UnidadCompra: weight reads kilos against units, units against
            // boxes, bags against boxes. Each of these three also clears Cajas and Cant; for any
            // other UnidadCompra the labels and counters are left as they were.
            if (AllArticulos.objCBArt.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Peso)
            {
                AllArticulos.objCBArt.nombreUni = "Kilos";
                AllArticulos.objCBArt.nombreCajas = "Unidades";
                AllArticulos.objCBArt.Cajas = 0;
                AllArticulos.objCBArt.Cant = 0;

            }
            else if (AllArticulos.objCBArt.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Unidades)
            {
                AllArticulos.objCBArt.nombreUni = "Unidades";
                AllArticulos.objCBArt.nombreCajas = "Cajas";
                AllArticulos.objCBArt.Cajas = 0;
                AllArticulos.objCBArt.Cant = 0;

            }
            else if (AllArticulos.objCBArt.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Bolsas)
            {
                AllArticulos.objCBArt.nombreUni = "Bolsas";
                AllArticulos.objCBArt.nombreCajas = "Cajas";
                AllArticulos.objCBArt.Cajas = 0;
                AllArticulos.objCBArt.Cant = 0;

            }

            // The format picker is shown only when formats are enabled and the article has more
            // than one format; a null list or a single format hides it.
            if (IPClient.VerFormatos == true)
            {
                if (AllArticulos.objCBArt.listFormatos != null)
                {
                    if (AllArticulos.objCBArt.listFormatos.Count > 1)
                    {
                        AllArticulos.objCBArt.hayFormatos = true;
                    }
                    else
                    {
                        AllArticulos.objCBArt.hayFormatos = false;
                    }
                }
                else
                {
                    AllArticulos.objCBArt.hayFormatos = false;
                }

            }
            else
            {
                AllArticulos.objCBArt.hayFormatos = false;
            }

            Articulo = new Articulos();
            // Articulo now refers to the same object as objCBArt, so edits made through the form
            // change the shared article.
            Articulo = AllArticulos.objCBArt;
        }



        /// <summary>
        /// Fetches the article whose barcode is resultado and stores it in AllArticulos.objCBArt.
        /// Returns true only when the server answers with success and the body deserializes to an
        /// article; each false path shows an alert first.
        /// </summary>
        public async Task<bool> getQueryCB(string resultado)
        {
            try
            {
                // The base address comes from the shared IPClient settings, and Ruta is put in
                // front of the path of the request.
                var http = new HttpClient();
                http.BaseAddress = new Uri(IPClient.IP);

                // The scanned text is escaped, so it stays one query value.
                HttpResponseMessage response = await http.GetAsync(IPClient.Ruta + "/api/Articulos/QR?barra=" + Uri.EscapeDataString(resultado));

                if (response.IsSuccessStatusCode)
                {

                    AllArticulos.objCBArt = new Articulos();



                    // A body of JSON null deserializes to null, so the Imagen read below throws
                    // NullReferenceException; the inner catch turns that into the no-such-article
                    // message.
                    AllArticulos.objCBArt = JsonConvert.DeserializeObject<Articulos>(await response.Content.ReadAsStringAsync());
                    try
                    {
                        // ImagenFormat ends up equal to Imagen, null when Imagen is null.
                        if (AllArticulos.objCBArt.Imagen == null)
                        {
                            AllArticulos.objCBArt.ImagenFormat = null;
                        }
                        else
                        {
                            AllArticulos.objCBArt.ImagenFormat = AllArticulos.objCBArt.Imagen;
                        }
                    }
                    catch (NullReferenceException)
                    {
                        await Application.Current.MainPage.DisplayAlert("Info", "No existe ningun articulo con este código", "Vale");
                        return false;
                    }

                    return true;

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga del articulo", "Vale");
                }

                return false;

            }
            catch (NullReferenceException e)
            {
                // Any other null reference in the request shows the exception message and stack
                // trace to the user.
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
                return false;

            }
            catch (Exception)
            {
                // Any other failure, such as a malformed address or a network error, ends in the
                // same generic alert as an error status.
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga del articulo", "Vale");
                return false;
            }
        }

        /// <summary>
        /// Ensures camera permission: checks it, asks once if it is not granted, then checks again.
        /// Returns true only when the second check says Granted, so a refused request returns
        /// false.
        /// </summary>
        public static async Task<bool> PERMISOS()
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
            }
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
            {
                return false;
            }

            return true;

        }


        /// <summary>
        /// Opens the scanner page once camera permission is granted. The scan is not looked up
        /// here: the handler only stores the text in resultado and pops the page.
        /// </summary>
        private void abrirLector()
        {

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await PERMISOS())
                {
                    // Only QR, Code 128 and EAN-13 symbologies are passed to the scanner as
                    // possible formats.
                    MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions();
                    List<BarcodeFormat> formatos = new List<BarcodeFormat>();

                    formatos.Add(BarcodeFormat.QR_CODE);
                    formatos.Add(BarcodeFormat.CODE_128);
                    formatos.Add(BarcodeFormat.EAN_13);

                    options.PossibleFormats = formatos;


                    ZXingScannerPage scanPage = new ZXingScannerPage(options);
                    scanPage.Title = "Scanner";
                    // The handler stores the text and closes the page; the lookup waits for a new
                    // instance of this view model.
                    scanPage.OnScanResult += (result) =>
                    {
                        // Stop analysis until we navigate away so we don't keep reading barcodes
                        scanPage.IsScanning = false;



                        // The write to resultado and the pop are queued together on the main
                        // thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // An empty reading leaves resultado null, which cargarDatos later
                            // treats as no code.
                            if (string.IsNullOrEmpty(result.Text))
                            {
                                resultado = null;
                                await Application.Current.MainPage.Navigation.PopAsync();
                            }
                            else
                            {
                                resultado = result.Text;
                                await Application.Current.MainPage.Navigation.PopAsync();
                            }

                        });


                    };

                    // Navigate to our scanner page
                    await Application.Current.MainPage.Navigation.PushAsync(scanPage);
                }
                else
                {
                    // Without camera permission the scanner page is never pushed.
                    await Application.Current.MainPage.DisplayAlert("Error", "Se debe aceptar el permiso de camara antes de poder descargar", "Aceptar");
                }
            });








        } //LECTOR CODIGO DE BARRAS


        /// <summary>
        /// Sets the added label of AllArticulos.objSelectArt and clears its Cant. The label is true
        /// only when exactly one main line (isNotRef false) in the cart has the same article
        /// number; offer lines are not counted.
        /// </summary>
        public static void ComprobarCarrito()
        {
            try
            {
                // Both isAPI branches apply the same test, so the label does not depend on where
                // the article came from.
                if (AllArticulos.objSelectArt.isAPI == false)
                {
                    if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == AllArticulos.objSelectArt.Articulo && !Carrito.isNotRef).Count() == 1)
                    {
                        AllArticulos.objSelectArt.LblAinadido = true;

                    }
                    else
                    {
                        AllArticulos.objSelectArt.LblAinadido = false;

                    }
                }
                else if (AllArticulos.objSelectArt.isAPI == true)
                {
                    if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == AllArticulos.objSelectArt.Articulo && !Carrito.isNotRef).Count() == 1)
                    {
                        AllArticulos.objSelectArt.LblAinadido = true;

                    }
                    else
                    {
                        AllArticulos.objSelectArt.LblAinadido = false;

                    }
                }
                

                // Cant is cleared only when nothing threw before it; a null objSelectArt or cart
                // ends in the empty catch and leaves everything unchanged.
                AllArticulos.objSelectArt.Cant = 0;
            }
            catch (NullReferenceException)
            {

            }

        }

        /// <summary>
        /// Handles a tap on the add button for the article passed as parameter. With no main line
        /// for that article and format it adds fresh lines; with one, it compares amounts and asks
        /// before replacing the main line and all its offer lines. All cart work runs on the main
        /// thread after the tap.
        /// </summary>
        private void addCarritoForm(Object obj)
        {
            // restarprecio sums the PrecioTotal of the lines removed during a replacement, so the
            // same amount can be taken off CarritoLista.Total and, on failure, put back.
            double articulo = 0;
            double restarprecio = 0;
            double cant = 0;

            var articuloPulsado = (Articulos)obj;
            articulo = articuloPulsado.Articulo;
            

            // Cantidad must have a value or .Value throws.
            cant = articuloPulsado.Cantidad.Value;

            Device.BeginInvokeOnMainThread(async () =>
            {

                // query is the main line for this article and format; query1 is the first offer
                // line (isNotRef true) whose ArticuloReferencia is this article, in any format.
                // Both are read before any dialog.
                Articulos query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                Articulos query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).FirstOrDefault();



                // With zero quantity and zero boxes the tap does nothing: no line is added, Cant
                // is not reset and cantCarrito is not refreshed.
                if (cant == 0 && articuloPulsado.Cajas == 0)
                {


                }
                else if (query != null && query.Articulo == articulo)
                {
                    // For weight articles both Cantidad and Cajas are compared; other units
                    // compare only Cantidad. Example: a weight line with Cantidad 2 and Cajas 1,
                    // tapped again with Cantidad 2 and Cajas 3, reaches the second prompt.
                    if (articuloPulsado.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Peso)
                    {
                        if (query.Cantidad != cant)
                        {
                            // reemplazar is true only when the user picks the first button.
                            var reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                            if (reemplazar == true)
                            {
                                // The lines are looked up again after the dialog, so the removal
                                // uses the cart as it stands when the user answers.
                                var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();

                                ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                lineasBorradas.Add(principal);
                                foreach (Articulos referencia in referencias)
                                {
                                    lineasBorradas.Add(referencia);
                                }
                                // The main line and every linked offer line are removed, each
                                // taking off the total the PrecioTotal it added. The replacement
                                // lines are then re-added and priced by getArticuloCarritoQuery.
                                foreach (Articulos articles in lineasBorradas)
                                {
                                    CarritoLista.carro.Remove(articles);
                                    restarprecio = restarprecio + (double)articles.PrecioTotal;
                                }



                                // Worked example: a main line with PrecioTotal 12.5 and one offer
                                // line with 2.5 give restarprecio 15, so a Total of 100 drops to
                                // 85; a new line of Precio 5 and Cantidad 3 brings it back to 100,
                                // and on failure the 15 is added back instead.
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
                                // cargarArticulo recomputes the added label and clears the form
                                // counters of the scanned article now that the cart changed.
                                cargarArticulo();
                                // The tapped article's Cant is cleared whether or not the
                                // replacement succeeded.
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    // Only here, once replaced, does the old main line take the Cant of a reference
                                    // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                    if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                    {
                                        query.Cant += query1.Cant;
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                }
                                // cantCarrito counts lines, so one main line and two offer lines
                                // replaced by a single main line lower it by two.
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged(nameof(cantCarrito));
                            }
                            else
                            {
                                // Declining changes no cart line; only the tapped article's Cant
                                // is cleared.
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged(nameof(cantCarrito));
                            }

                        }
                        else if (query.Cajas != articuloPulsado.Cajas)
                        {
                            // Reached only for weight articles whose Cantidad matches the main
                            // line but whose Cajas differ.
                            var reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");

                            if (reemplazar == true)
                            {
                                var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();

                                ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                lineasBorradas.Add(principal);
                                foreach (Articulos referencia in referencias)
                                {
                                    lineasBorradas.Add(referencia);
                                }
                                foreach (Articulos aux in lineasBorradas)
                                {
                                    CarritoLista.carro.Remove(aux);
                                    restarprecio = restarprecio + (double)aux.PrecioTotal;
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
                                cargarArticulo();
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    // Only here, once replaced, does the old main line take the Cant of a reference
                                    // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                    if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                    {
                                        query.Cant += query1.Cant;
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                }
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged(nameof(cantCarrito));
                            }
                            else
                            {

                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged(nameof(cantCarrito));

                            }
                        }
                        else
                        {

                            // Reached when every compared amount matches, so nothing is replaced.
                            await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                            articuloPulsado.Cant = 0;
                            cantCarrito = CarritoLista.carro.Count().ToString();
                            OnPropertyChanged(nameof(cantCarrito));
                        }
                    }
                    else
                    {
                        // Other units: only Cantidad decides between asking to replace and
                        // reporting equal amounts.
                        if (query.Cantidad != cant)
                        {
                            var reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                            if (reemplazar == true)
                            {
                                var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();

                                var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef == true).ToList();

                                ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                lineasBorradas.Add(principal);
                                foreach (Articulos referencia in referencias)
                                {
                                    lineasBorradas.Add(referencia);
                                }
                                foreach (Articulos aux in lineasBorradas)
                                {
                                    CarritoLista.carro.Remove(aux);
                                    restarprecio = restarprecio + (double)aux.PrecioTotal;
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
                                cargarArticulo();
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    // Only here, once replaced, does the old main line take the Cant of a reference
                                    // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                    if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                    {
                                        query.Cant += query1.Cant;
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                }
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged(nameof(cantCarrito));
                            }
                            else
                            {
                                articuloPulsado.Cant = 0;
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged(nameof(cantCarrito));

                            }

                        }
                        else
                        {

                            // Here an equal Cantidad is enough to report a duplicate, even if
                            // Cajas differ.
                            await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                            articuloPulsado.Cant = 0;
                            cantCarrito = CarritoLista.carro.Count().ToString();
                            OnPropertyChanged(nameof(cantCarrito));
                        }
                    }


                }
                else
                {

                    // No main line exists for this article and format, so lines are added without
                    // asking, in a further queued main-thread step.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                        // cargarArticulo runs even when nothing was added, so the scanned
                        // article's counters are reset in both cases.
                        cargarArticulo();
                        articuloPulsado.Cant = 0;
                        if (anadido)
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha añadido correctamente", "Vale");
                        }
                        cantCarrito = CarritoLista.carro.Count().ToString();
                        OnPropertyChanged(nameof(cantCarrito));
                    });

                }

            });
        }


        /// <summary>
        /// Adds the lines for article a through the offers endpoint, queried with the client code
        /// and the requested amounts. The first entry of the response becomes the main line (isRef)
        /// and later entries become offer lines (isNotRef); each added line adds Precio times
        /// a.Cantidad to CarritoLista.Total. An empty list or an error status falls back to
        /// getQueryProductoCarrito.
        /// </summary>
        public async static Task<bool> getArticuloCarritoQuery(Articulos a)
        {
            // cont numbers every entry of the response, including those skipped for Precio 0, so
            // only the very first entry can become the main line.
            int cont = 0;
            try
            {
                var cliente = new HttpClient();
                cliente.BaseAddress = new Uri(IPClient.IP);


                // Cantidad is sent with any comma replaced by a dot, so a value formatted as 1,5
                // under a comma-decimal culture reaches the server as 1.5; a null Cantidad or
                // Cajas is sent as an empty value.
                HttpResponseMessage response = await cliente.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + a.Articulo.ToString() + "&codCliente=" + ActiveUser.user.Codigo.ToString() + "&cantUnidades=" + a.Cantidad.ToString().Replace(',','.') + "&cantCajas=" + a.Cajas);

                if (response.IsSuccessStatusCode)
                {
                    // A body of JSON null makes query null and Count throw; the outer catch then
                    // shows the exception and returns false.
                    var query = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(await response.Content.ReadAsStringAsync());

                    if (query.Count() != 0)
                    {
                        foreach (var art in query)
                        {
                            cont = cont + 1;
                            art.isAPI = true;


                            try
                            {
                                // Entries with Precio 0 are not added at all. If the first entry
                                // has Precio 0, cont is still 1 for it, so no main line is added
                                // and every later priced entry becomes an offer line.
                                if (art.Precio != 0)
                                {
                                    if (cont == 1)
                                    {
                                        // Amount copy rule: with both Cant and Cajas set, Cant is
                                        // copied; with Cant 0 or null, Cajas is copied; with only
                                        // Cajas empty, Cant is copied. Example: Cant 4 and Cajas 0
                                        // copies Cant 4; Cant 0 and Cajas 2 copies Cajas 2.
                                        if (a.Cant != null && a.Cant != 0 && a.Cajas != null && a.Cajas != 0)
                                        {
                                            art.Cant = a.Cant;
                                        }
                                        else if (a.Cant == 0 || a.Cant == null)
                                        {
                                            art.Cajas = a.Cajas;
                                        }
                                        else if (a.Cajas == 0 || a.Cajas == null)
                                        {
                                            art.Cant = a.Cant;
                                        }

                                        if (IPClient.VerFormatos == true)
                                        {
                                            art.formato = a.formato;
                                        }
                                        else
                                        {
                                            art.formato = null;
                                        }
                                        // Unit flags come from the response entry's own
                                        // UnidadCompra, Cantidad and Cajas. For weight, an empty
                                        // Cantidad sets unidadesC, otherwise an empty Cajas sets
                                        // kilos, and with both set neither flag is set.
                                        if (art.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Bolsas)
                                        {
                                            art.bolsas = true;

                                        }
                                        if (art.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Peso)
                                        {
                                            if (art.Cantidad == 0 || art.Cantidad == null)
                                            {
                                                art.unidadesC = true;
                                            }
                                            else if (art.Cajas == 0 || art.Cajas == null)
                                            {
                                                art.kilos = true;
                                            }
                                        }
                                        if (art.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Unidades)
                                        {
                                            art.normal = true;
                                        }

                                        art.isRef = true;
                                        art.isNotRef = false;
                                        art.formato = a.formato;
                                        // Pricing uses the requested a.Cantidad, not Cajas or
                                        // Cant. Example: Precio 2.5 and Cantidad 3 add 7.5 to
                                        // Total and store 7.5 as PrecioTotal, the amount
                                        // addCarritoForm subtracts on a later replacement.
                                        CarritoLista.Total += (double)art.Precio * (double)a.Cantidad;
                                        art.PrecioTotal = ((double)art.Precio * (double)a.Cantidad);

                                    }
                                    else
                                    {
                                        // Offer lines are always flagged as normal units, whatever
                                        // their UnidadCompra.
                                        art.normal = true;
                                        art.isRef = false;
                                        art.isNotRef = true;
                                        if (art.Precio == 0)
                                        {
                                            art.PrecioTotal = 0;

                                        }
                                        else
                                        {
                                            CarritoLista.Total += (double)art.Precio * (double)a.Cantidad;
                                            art.PrecioTotal = ((double)art.Precio * (double)a.Cantidad);
                                        }
                                    }

                                    art.isCant = true;

                                    // Each priced entry is appended as soon as it is built; a
                                    // failure on a later entry does not remove it.
                                    CarritoLista.carro.Add(art);

                                }
                            }
                            catch (NullReferenceException e)
                            {

                                // A null reference while building one entry is shown and the loop
                                // goes on with the next entry.
                                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
                            }


                        }
                    }
                    else
                    {
                        // With an empty offer list the plain article endpoint decides, and its
                        // result is returned as is.
                        return await getQueryProductoCarrito(a);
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
            // true is returned once the list has been walked, even if every entry had Precio 0 and
            // none was added.
            return true;
        }

        /// <summary>
        /// Adds one main line (isRef) for the article, priced Precio * Cantidad. The unit flags are
        /// taken from the requested article aux, not from the response. Returns whether it was added.
        /// </summary>
        public async static Task<bool> getQueryProductoCarrito(Articulos aux)
        {
            try
            {
                var cliente = new HttpClient();
                cliente.BaseAddress = new Uri(IPClient.IP);
                // The plain article endpoint takes the article number and the client code, the
                // latter under the parameter name codClient.
                var response = await cliente.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo.ToString() + "&codClient=" + ActiveUser.user.Codigo.ToString());
                if (response.IsSuccessStatusCode)
                {
                    // A JSON null body leaves query null, so the next line throws
                    // NullReferenceException, which is shown with its stack trace and ends in
                    // false.
                    var query = JsonConvert.DeserializeObject<Articulos>(await response.Content.ReadAsStringAsync());

                    query.isAPI = true;

                    query.isRef = true;
                    query.isNotRef = false;
                    // Total is raised before the line is appended; with a null aux.Cantidad the
                    // cast throws InvalidOperationException before the assignment, the general
                    // handler catches it, and Total is left as it was.
                    CarritoLista.Total = CarritoLista.Total + (double)query.Precio * (double)aux.Cantidad;
                    query.PrecioTotal = ((double)query.Precio * (double)aux.Cantidad);
                    query.isCant = true;
                    if (IPClient.VerFormatos == true)
                    {
                        query.formato = aux.formato;
                    }
                    else
                    {
                        query.formato = null;
                    }
                    if (aux.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Bolsas)
                    {
                        query.bolsas = true;

                    }
                    if (aux.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Peso)
                    {
                        if (aux.Cantidad == 0 || aux.Cantidad == null)
                        {
                            query.unidadesC = true;
                        }
                        else if (aux.Cajas == 0 || aux.Cajas == null)
                        {
                            query.kilos = true;
                        }
                    }
                    if (aux.UnidadCompra == ModelsDORVIVIO.Models.Articulos.UnidadesCompra.Unidades)
                    {
                        query.normal = true;
                    }

                    // Same amount rule as the offer path: Cant is kept when both Cant and Cajas
                    // are set, Cajas when Cant is empty, Cant when only Cajas is empty.
                    if (aux.Cant != null && aux.Cant != 0 && aux.Cajas != null && aux.Cajas != 0)
                    {
                        query.Cant = aux.Cant;
                    }
                    else if (aux.Cant == 0 || aux.Cant == null)
                    {
                        query.Cajas = aux.Cajas;
                    }
                    else if (aux.Cajas == 0 || aux.Cajas == null)
                    {
                        query.Cant = aux.Cant;
                    }

                    CarritoLista.carro.Add(query);
                    return true;




                }
                else
                {
                    // An error status shows an alert and falls through to return false, with
                    // nothing added to the cart or Total.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");

                }
            }
            catch (NullReferenceException e)
            {
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            return false;
        }



        private void irCarro()
        {
            // The push is not awaited, so the command returns before the cart page appears.
            Application.Current.MainPage.Navigation.PushAsync(new Views.Carrito());
        }



        /// <summary>
        /// Raises PropertyChanged with the name of the calling member filled in when no name is
        /// passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Raises PropertyChanged for the given name; the setters pass it with nameof, so the name
        /// follows a renamed property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
