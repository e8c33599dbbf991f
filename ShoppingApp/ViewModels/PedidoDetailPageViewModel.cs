/*
 * Shows one past order and lets the user copy it into the shared shopping cart. The constructor
 * reads the selected order from AllArticulos.objSelectPed and its lines from AllArticulos.objLin,
 * which GetQueryLineas fills from the server. cargarLineas then works out each line's flags,
 * totals and offer text and binds the lines to the page's ListView. repetirPed passes every line
 * to addCarritoForm, which checks the static CarritoLista.carro for a matching line and may ask
 * the user whether to replace it. New lines are added through getArticuloCarritoQuery, which falls
 * back to getQueryProductoCarrito, and every cart change also updates CarritoLista.Total.
 */
using ModelsDORVIVIO.Models;
using ModelsDORVIVIO.Utils;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ModelsDORVIVIO.Models.Articulos;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Only cantCarrito raises PropertyChanged. PrecioTotal and Pedido are plain auto-properties
    /// that the constructor sets once.
    /// </summary>
    internal class PedidoDetailPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so a property setter
        /// can call this with no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]  string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Takes the property name explicitly. Every notification in this class goes through here
        /// with "cantCarrito".
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Copied from the selected order's Total. It stays null if the order has none.
        /// </summary>
        public double? PrecioTotal { get; set; }
        /// <summary>
        /// The order number as text, ready for display.
        /// </summary>
        public string Pedido { get; set; }
        /// <summary>
        /// Bound to repetirPed, which copies every line of this order into the cart.
        /// </summary>
        public Command repetirPedido { get; set; }
        /// <summary>
        /// Bound to irCarro, which opens the cart page.
        /// </summary>
        public Command irAlCarro { get; set; }


        /// <summary>
        /// The page's own list. The view model sets its ItemsSource directly and turns IsEnabled
        /// off and on to block taps while a dialog or fetch is running.
        /// </summary>
        public ListView ListViewLineas { get; set; }

        /// <summary>
        /// AllArticulos.objSelectPed must be set before construction, because its Total and NroPed
        /// are read with no null check. cargarLineas runs last, after ListViewLineas is assigned,
        /// because it rebinds that list.
        /// </summary>
        public PedidoDetailPageViewModel(ListView ListViewLineas) {
            this.irAlCarro = new Command(this.irCarro);
            this.ListViewLineas = ListViewLineas;

            this.PrecioTotal =AllArticulos.objSelectPed.Total;
            this.Pedido = AllArticulos.objSelectPed.NroPed.ToString();
            this.repetirPedido = new Command(this.repetirPed);

            // Starts the badge count from the cart as it is now. Later changes come from
            // addCarritoForm.
            this.cantCarrito = CarritoLista.carro.Count().ToString();
            OnPropertyChanged("cantCarrito");
            this.cargarLineas();

        }

        /// <summary>
        /// Rewrites each Articulos in AllArticulos.objLin in place, then rebinds the list.
        /// addCarritoForm calls it again after every cart change, so each pass recomputes
        /// PrecioTotal and OfertaTxt from Precio, Cantidad, Dto and DescuentoImporte instead of
        /// building on the previous pass.
        /// </summary>
        private void cargarLineas()
        {
           
            // Throws if objLin is null. That happens, for example, when the lines JSON was the
            // literal null.
            foreach(var a in AllArticulos.objLin)
            {
                // Keeps each name on one line in the list. A null Nombre would throw here.
                a.Nombre = a.Nombre.Replace(Environment.NewLine, " ");
                double? precioConDto = 0;
                // Each line gets its own VerTodo command. verTodo casts its parameter to
                // Articulos, so the binding has to pass the line itself.
                a.VerTodo = new Command(this.verTodo);
                // Three image cases. Null leaves ImagenFormat null. An empty string is copied but
                // still counts as no image. Any other value is shown. hasImage and hasNotImage
                // always end up opposite.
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
                // The discount area stays hidden when both discounts are 0 or null, in any of the
                // four combinations. If either one is non-zero it is shown: for example, Dto null
                // with DescuentoImporte 5 gives true.
                if(a.DescuentoImporte == 0 && a.Dto == 0)
                {
                    a.isVisible = false;
                }
                else if(a.DescuentoImporte == null && a.Dto == 0)
                {
                    a.isVisible = false;
                }else if(a.DescuentoImporte == 0 && a.Dto == null)
                {
                    a.isVisible = false;
                }else if(a.DescuentoImporte == null && a.Dto == null)
                {
                    a.isVisible = false;
                }
                else
                {
                    a.isVisible = true;
                }
                // Cleared on every pass, so repeated calls do not stack the same offer text.
                a.OfertaTxt = "";
                if (a.Dto != 0 && a.Dto != null)
                {
                    // Example: Precio 10 and Dto 25 give precioConDto = 7.5. The value only detects
                    // a 100% discount (precioConDto == 0), which zeroes the line total. For any
                    // other percentage the total stays Precio × Cantidad (units, also for a line in
                    // bags), and the percentage appears only in the offer text. A null Precio makes
                    // precioConDto null, which takes the else branch.
                    precioConDto = ((a.Precio) - (a.Precio * (a.Dto / 100)));
                    if (precioConDto == 0)
                    {
                        a.PrecioTotal = 0;
                        if (a.OfertaTxt == "" || a.OfertaTxt == null)
                        {
                            a.OfertaTxt = "Descuento del " + a.Dto + "%";
                        }
                        else
                        {
                            a.OfertaTxt = Environment.NewLine + "Descuento del " + a.Dto + "%";
                        }
                       
                    }
                    else
                    {
                        a.PrecioTotal = ((a.Precio) * a.Cantidad);
                        if (a.OfertaTxt == "" || a.OfertaTxt == null)
                        {
                            a.OfertaTxt = "Descuento del " + a.Dto + "%";
                        }
                        else
                        {
                            a.OfertaTxt = Environment.NewLine + "Descuento del " + a.Dto + "%";
                        }
                        
                    }
                }
                else
                {
                    // With no percentage discount the total is Precio × Cantidad. For example,
                    // Precio 2.5 and Cantidad 4 give 10. A null Cantidad or Precio leaves
                    // PrecioTotal null, and it stays null through the amount step below.
                    a.PrecioTotal = ((a.Precio) * a.Cantidad);
                }

                // The amount discount is applied after the percentage step, to whatever total that
                // step left. Example: Precio 4, Cantidad 3 and DescuentoImporte 2 give 10. If a
                // percentage was already set, the amount goes on a line of its own after it.
                if (a.DescuentoImporte != 0 && a.DescuentoImporte != null)
                {
                    a.PrecioTotal = (a.PrecioTotal - a.DescuentoImporte);
                    if (a.OfertaTxt == "" || a.OfertaTxt == null)
                    {
                        a.OfertaTxt = "Descuento de " + a.DescuentoImporte + "€";
                    }
                    else
                    {
                        a.OfertaTxt += Environment.NewLine + "Descuento de " + a.DescuentoImporte + "€";
                    }
                   
                }
                // Sets the display mode. A line with no unit quantity but some boxes is shown in
                // boxes. Any other line is shown in units, including one with zero units and zero
                // boxes. For example, Cantidad null and Cajas 2 set cajas. Cantidad 0 and Cajas 0
                // set unidades.
                if(a.Cantidad == 0 || a.Cantidad == null)
                {
                    if(a.Cajas != null && a.Cajas != 0)
                    {
                        a.cajas = true;
                        // Skips the unidades flag, so a box-only line gets exactly one of the two
                        // flags.
                        continue;
                    }
                }
               

                 a.unidades = true;
                
            }

            // Clearing ItemsSource before assigning the same collection makes the ListView rebuild
            // its cells. That way the values changed in place above are shown even though the
            // collection reference did not change.
            UIHandler.RunOnUI(() =>
            {
                this.ListViewLineas.BeginRefresh();
                this.ListViewLineas.ItemsSource = null;
                this.ListViewLineas.ItemsSource = AllArticulos.objLin;
                this.ListViewLineas.EndRefresh();
            });
        }
        /// <summary>
        /// Shows a dialog with a line's details and can open that product's page. The list is
        /// disabled until the user answers, and each of the four answer paths turns it back on.
        /// </summary>
        void verTodo(object obj)
        {
            var aux = (Articulos)obj;
            ListViewLineas.IsEnabled = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // cargarLineas always sets OfertaTxt to "" or to real text, so for processed lines
                // this check alone decides whether the "Oferta" row is added.
                if (aux.OfertaTxt != "")
                {
                    // The quantity row shows Cant, not the Cantidad used for the totals.
                    bool answer = await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + aux.Nombre + Environment.NewLine +
                        "Precio por unidad: " + aux.Precio + Environment.NewLine +
                        "Cantidad: " + aux.Cant + Environment.NewLine +
                        "Importe total: " + aux.PrecioTotal +Environment.NewLine+
                        "Oferta: "+ aux.OfertaTxt, "Ir al producto", "Cerrar");
                    if (answer)
                    {
                        // The product is fetched by article id and awaited before
                        // ProductoDetailPage is created without arguments, so the fetch completes
                        // before the page is built.
                        await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);
                        // Re-enabled before the push, so the list works again when the user
                        // returns to this page.
                        ListViewLineas.IsEnabled = true;
                        await Application.Current.MainPage.Navigation.PushAsync(new ProductoDetailPage());
                    }
                    else
                    {
                        ListViewLineas.IsEnabled = true;
                    }
                }
                else
                {
                    bool answer = await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + aux.Nombre + Environment.NewLine +
                        "Precio por unidad: " + aux.Precio + Environment.NewLine +
                        "Cantidad: " + aux.Cant + Environment.NewLine +
                        "Importe total: " + aux.PrecioTotal, "Ir al producto", "Cerrar");
                    if (answer)
                    {
                        await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);
                        ListViewLineas.IsEnabled = true;
                        await Application.Current.MainPage.Navigation.PushAsync(new ProductoDetailPage());
                    }
                    else
                    {
                        ListViewLineas.IsEnabled = true;
                    }
                }
            });
        }

        /// <summary>
        /// Loads the selected order's lines into AllArticulos.objLin, which the constructor and
        /// cargarLineas read. On a failed status it shows an alert and pops the current page. On an
        /// exception it shows the message and stack trace, and objLin keeps its previous value.
        /// </summary>
        public static async Task GetQueryLineas()
        {
            try
            {
                // A new client is created on each call. The request path below is built from
                // IPClient.Ruta and is resolved against this base address.
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                var responseMessage = await client.GetAsync(IPClient.Ruta + "/api/Pedido/Lineas?NumPed=" + AllArticulos.objSelectPed.NroPed.ToString());
                if (responseMessage.IsSuccessStatusCode)
                {
                    var json = await responseMessage.Content.ReadAsStringAsync();
                    AllArticulos.objLin = new ObservableCollection<Articulos>();
                    // Replaces the collection reference rather than filling the existing one. A
                    // list still bound to the old collection shows the old lines until something
                    // rebinds it, as cargarLineas does.
                    AllArticulos.objLin = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(json);

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los pedidos", "Vale");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
            }

        }

        /// <summary>
        /// Copies the whole order into the cart. addCarritoForm only queues its work on the main
        /// thread and returns at once, so this loop just schedules one action per line. The
        /// confirmation is shown without waiting for any line's fetch or replace dialog.
        /// </summary>
        private void repetirPed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                foreach (var a in AllArticulos.objLin)
                {

                    addCarritoForm(a);

                }
                await Application.Current.MainPage.DisplayAlert("Pedido añadido al carrito", "Este pedido se ha añadido al carrito. Vaya al carrito y confirmelo en caso de querer finalizarlo.", "Aceptar");
            });
        }

        /// <summary>
        /// Adds one order line to the cart, or replaces the matching cart line. query is the main
        /// cart line with the same article and formato. query1 is the first linked line (isNotRef)
        /// whose ArticuloReferencia is this article.
        /// </summary>
        private void addCarritoForm(object obj)
        {
            var articuloPulsado = (Articulos)obj;
            double? articulo = articuloPulsado.Articulo;
            // Adds up the PrecioTotal of the cart lines removed during a replace, so
            // CarritoLista.Total can be lowered by that amount and raised again if the replace
            // fails.
            double restarprecio = 0;

            // A box-only line may carry no unit quantity: null counts as 0.
            double cant = articuloPulsado.Cantidad ?? 0;

            Device.BeginInvokeOnMainThread(async() =>
            {
                    // These searches run when the queued action runs, so they see the cart as it
                    // is then, not as it was when the method was called.
                    var query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && !Carrito.isNotRef).FirstOrDefault();
                    var query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef).FirstOrDefault();
                    // A line with no units and no boxes is skipped. Because Cajas is compared as a
                    // nullable, a null Cajas counts as not equal to 0. For example, cant 0 with
                    // Cajas null still goes on to the cart logic.
                    if( cant!= 0 || articuloPulsado.Cajas != 0)
                    {
                        if (query != null && query.Articulo == articulo)
                        {
                            // Weight (Peso) articles compare both units and boxes with the cart
                            // line. All other articles compare units only.
                            if (articuloPulsado.UnidadCompra == UnidadesCompra.Peso)
                            {
                                // Same units and same boxes: the line is reported as a duplicate
                                // and the cart is left as it is.
                                if (query.Cantidad == cant)
                                {
                                    if (query.Cajas == articuloPulsado.Cajas)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                                        articuloPulsado.Cant = 0;
                                        this.cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                    else
                                    {
                                        // Same units but different boxes: the user chooses whether
                                        // the order line replaces the cart line.
                                        bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                        if (reemplazar)
                                        {
                                            //Si reemplazar recibe true significa que desea reemplazar el anterior articulo por el nuevo.
                                            //Para ello eliminamos el valor anterior y mantenemos el nuevo. Añadimos el precio al restarprecio para eliminarlo tambien del total del prod.
                                            var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && !Carrito.isNotRef).FirstOrDefault();
                                            // ToList takes a snapshot, so removing these lines
                                            // from the cart in the loop below does not change the
                                            // sequence being iterated.
                                            var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef).ToList();
                                            ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                            lineasBorradas.Add(principal);
                                            foreach (Articulos referencia in referencias) { lineasBorradas.Add(referencia); }
                                            foreach (var a in lineasBorradas)
                                            {
                                                // The reference line and all its linked lines leave
                                                // the cart, each taking off the total the
                                                // PrecioTotal it added.
                                                CarritoLista.carro.Remove(a);
                                                // getArticuloCarritoQuery and
                                                // getQueryProductoCarrito set PrecioTotal on every
                                                // line they add, so this cast has a value for those
                                                // lines.
                                                restarprecio += (double)a.PrecioTotal;
                                            }
                                            // The old amount comes off before the new fetch adds
                                            // its own. For example, a Total of 50 with an old line
                                            // of 12 drops to 38, and a new line worth 15 brings it
                                            // to 53.
                                            CarritoLista.Total = CarritoLista.Total - restarprecio;
                                            // This result decides whether the removed lines are
                                            // put back.
                                            bool anadido = await PedidoDetailPageViewModel.getArticuloCarritoQuery(articuloPulsado);
                                            if (!anadido)
                                            {
                                                // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                                foreach (Articulos linea in lineasBorradas)
                                                {
                                                    CarritoLista.carro.Add(linea);
                                                }
                                                CarritoLista.Total += restarprecio;
                                            }
                                            // Recomputes and rebinds the order lines, since a
                                            // replace can change values the list shows.
                                            this.cargarLineas();
                                            // The order line's Cant is reset on every path, added
                                            // or not.
                                            articuloPulsado.Cant = 0;
                                            if (anadido)
                                            {
                                                // Only here, once replaced, does the old reference line take the Cant of a linked
                                                // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                                if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                                {
                                                    query.Cant = query.Cant + query1.Cant;
                                                }
                                                await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                            }
                                            this.cantCarrito = CarritoLista.carro.Count().ToString();
                                            OnPropertyChanged("cantCarrito");
                                        }
                                        else
                                        {
                                            // Declined: nothing was removed, so only the order
                                            // line's Cant and the badge are refreshed.
                                            articuloPulsado.Cant = 0;
                                            this.cantCarrito = CarritoLista.carro.Count().ToString();
                                            OnPropertyChanged("cantCarrito");
                                        }

                                    }
                                }
                                else
                                {
                                    // Different units on a weight article: the user is asked
                                    // straight away, without comparing boxes.
                                    bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    if (reemplazar)
                                    {
                                        //Si reemplazar recibe true significa que desea reemplazar el anterior articulo por el nuevo.
                                        //Para ello eliminamos el valor anterior y mantenemos el nuevo. Añadimos el precio al restarprecio para eliminarlo tambien del total del prod.
                                        var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && !Carrito.isNotRef).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef).ToList();
                                        ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias) { lineasBorradas.Add(referencia); }
                                        foreach (var a in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(a);
                                            restarprecio += (double)a.PrecioTotal;
                                        }
                                        CarritoLista.Total = CarritoLista.Total - restarprecio;
                                        bool anadido = await PedidoDetailPageViewModel.getArticuloCarritoQuery(articuloPulsado);
                                        if (!anadido)
                                        {
                                            // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                            foreach (Articulos linea in lineasBorradas)
                                            {
                                                CarritoLista.carro.Add(linea);
                                            }
                                            CarritoLista.Total += restarprecio;
                                        }
                                        this.cargarLineas();
                                        articuloPulsado.Cant = 0;
                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old reference line take the Cant of a linked
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }
                                        this.cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                    else
                                    {
                                        articuloPulsado.Cant = 0;
                                        this.cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }

                                }
                            }
                            else
                            {
                                // Units only: a cart line with the same units counts as a
                                // duplicate even if its boxes differ. For example, a cart line of
                                // 5 units and 1 box matches an order line of 5 units and 3 boxes.
                                if (query.Cantidad == cant)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                                    articuloPulsado.Cant = 0;
                                    this.cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                }
                                else
                                {
                                    // Different units: the user chooses whether the order line
                                    // replaces the cart line.
                                    bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    if (reemplazar)
                                    {
                                        //Si reemplazar recibe true significa que desea reemplazar el anterior articulo por el nuevo.
                                        //Para ello eliminamos el valor anterior y mantenemos el nuevo. Añadimos el precio al restarprecio para eliminarlo tambien del total del prod.
                                        var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && !Carrito.isNotRef).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef).ToList();
                                        ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias) { lineasBorradas.Add(referencia); }
                                        foreach (var a in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(a);
                                            restarprecio += (double)a.PrecioTotal;
                                        }
                                        CarritoLista.Total = CarritoLista.Total - restarprecio;

                                        bool anadido = await PedidoDetailPageViewModel.getArticuloCarritoQuery(articuloPulsado);
                                        if (!anadido)
                                        {
                                            // Nothing was added (the helper has shown why): the old lines and their amount go back.
                                            foreach (Articulos linea in lineasBorradas)
                                            {
                                                CarritoLista.carro.Add(linea);
                                            }
                                            CarritoLista.Total += restarprecio;
                                        }
                                        this.cargarLineas();
                                        articuloPulsado.Cant = 0;
                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old reference line take the Cant of a linked
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }
                                        this.cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                    else
                                    {
                                        articuloPulsado.Cant = 0;
                                        this.cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // No matching main line, so the article is just added. The returned
                            // flag is not checked here, so the list and badge are refreshed even
                            // when nothing was added.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await PedidoDetailPageViewModel.getArticuloCarritoQuery(articuloPulsado);
                                this.cargarLineas();
                                articuloPulsado.Cant = 0;
                                this.cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                            });
                        }

                    }
                    else
                    {
                        // A line with no units and no boxes only turns the list back on. No cart
                        // call is made.
                        this.ListViewLineas.IsEnabled = true;
                    }

            });

        }

        /// <summary>
        /// The offer endpoint is tried first. An empty result or a failed status falls back to the
        /// plain article endpoint, so the article is still added, just without offer lines. Returns
        /// whether the lines were added.
        /// </summary>
        public static async Task<bool> getArticuloCarritoQuery(Articulos a)
        {
            // Counts the lines in the response. The first one (cont 1) becomes the main line and
            // every later one becomes a linked offer line.
            int cont = 0;
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                // Cantidad is sent with '.' as its decimal mark, so 1,5 in a comma culture goes
                // out as 1.5. A null Cantidad or Cajas adds nothing after its '='.
                var responseMessage = await client.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + a.Articulo + "&codCliente=" + ActiveUser.user.Codigo.ToString() + "&cantUnidades=" + a.Cantidad.ToString().Replace(',', '.') + "&cantCajas=" + a.Cajas);

                if (responseMessage.IsSuccessStatusCode)
                {
                    var json = await responseMessage.Content.ReadAsStringAsync();
                    ObservableCollection<Articulos> queryAux = new ObservableCollection<Articulos>();

                    queryAux = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(json);

                    if (queryAux.Count() != 0)
                    {
                        foreach (var query in queryAux)
                        {
                            cont++;
                            // Set on every returned line, including zero-price lines that are not
                            // added below.
                            query.isAPI = true;
                            try
                            {
                                // Zero-price lines are never added, but they still move cont
                                // forward. So if the first line has price 0, the next priced line
                                // is treated as linked and no line becomes the main one.
                                if (query.Precio != 0)
                                {
                                    if (cont == 1)
                                    {
                                        // Whenever the order line has a non-zero Cant, that Cant
                                        // is copied, with or without boxes. Otherwise Cajas is
                                        // copied.
                                        if (a.Cant != null && a.Cant != 0 && a.Cajas != null && a.Cajas != 0)
                                        {
                                            query.Cant = a.Cant;
                                        }
                                        else
                                        {
                                            if (a.Cant != 0 && a.Cant != null)
                                            {
                                                query.Cant = a.Cant;
                                            }
                                            else
                                            {
                                                query.Cajas = a.Cajas;
                                            }
                                        }
                                        if (IPClient.VerFormatos)
                                        {
                                            query.formato = a.formato;
                                        }
                                        else
                                        {
                                            query.formato = null;
                                        }
                                        // Display flags come from the fetched line's UnidadCompra.
                                        // A weight article with no units gets unidadesC. One with
                                        // units but no boxes gets kilos. One with both gets
                                        // neither.
                                        if (query.UnidadCompra == UnidadesCompra.Bolsas) { query.bolsas = true; }
                                        if (query.UnidadCompra == UnidadesCompra.Peso)
                                        {
                                            if (query.Cantidad == 0 || query.Cantidad == null) { query.unidadesC = true; } else if (query.Cajas == 0 || query.Cajas == null) { query.kilos = true; }

                                        }
                                        if (query.UnidadCompra == UnidadesCompra.Unidades) { query.normal = true; }
                                        // addCarritoForm finds the main line through isNotRef
                                        // being false, so isRef and isNotRef must stay opposite.
                                        query.isRef = true;
                                        query.isNotRef = false;
                                        query.formato = a.formato;
                                        // Priced on the order line's units, not its boxes. For
                                        // example, Precio 2.5 and Cantidad 4 add 10 to both the
                                        // cart total and this line. A null Cantidad makes the cast
                                        // throw, which the outer catch turns into false.
                                        CarritoLista.Total += (double)query.Precio * (double)a.Cantidad;
                                        query.PrecioTotal = ((double)query.Precio * (double)a.Cantidad);

                                    }
                                    else
                                    {
                                        // Linked offer lines are always shown in the normal units
                                        // mode.
                                        query.normal = true;
                                        query.isRef = false;
                                        query.isNotRef = true;
                                        if (query.Precio == 0)
                                        {
                                            query.PrecioTotal = 0;
                                        }
                                        else
                                        {
                                            CarritoLista.Total += (double)query.Precio * (double)a.Cantidad;
                                            query.PrecioTotal = ((double)query.Precio * (double)a.Cantidad);
                                        }
                                    }
                                    
                                    // Every line added to the cart, main or linked, gets isCant.
                                    query.isCant = true;
                                    CarritoLista.carro.Add(query);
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
                        /*En caso de que queryAux este vacio, lanzamos una llamada a getQueryProductoCarrito*/
                        return await PedidoDetailPageViewModel.getQueryProductoCarrito(a);
                    }

                }
                else
                {
                    /*En caso de que responseMessage no sea SuccesStatus, lanzamos una llamada a getQueryProductoCarrito*/
                    return await PedidoDetailPageViewModel.getQueryProductoCarrito(a);
                  
                }
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Info", e.Message + "----" + e.StackTrace, "Vale");
                return false;
            }
            // Reached after a non-empty successful response, even if every returned line had price
            // 0 and none was added.
            return true;
        }

        /// <summary>
        /// The order line's quantities are copied onto the fetched article. The catch blocks come
        /// before the Add call, so on any exception nothing reaches the cart. A null Precio or
        /// Cantidad makes the casts throw before the total is touched. Returns whether it was added.
        /// </summary>
        public static async Task<bool> getQueryProductoCarrito(Articulos aux)
        {
            try
            {
                HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                // Fetches one article for this client. This endpoint's client parameter is spelled
                // codClient, unlike the offer endpoint's codCliente.
                var responseMessage = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo.ToString() + "&codClient=" + ActiveUser.user.Codigo.ToString());
                if (responseMessage.IsSuccessStatusCode)
                {
                    var json = await responseMessage.Content.ReadAsStringAsync();

                    var query = JsonConvert.DeserializeObject<Articulos>(json);
                    query.isAPI = true;
                    query.isRef = true;
                    query.isNotRef = false;
                    // Same pricing rule as the offer path: fetched Precio times the order line's
                    // unit Cantidad.
                    CarritoLista.Total += (double)query.Precio * (double)aux.Cantidad;
                    query.PrecioTotal = ((double)query.Precio * (double)aux.Cantidad);
                    // Cantidad is a first guess for Cant, and the choice below may replace it. For
                    // example, with Cant null, Cantidad 3 and Cajas 2 the line keeps Cant 3 and
                    // also gets Cajas 2.
                    query.Cant = aux.Cantidad;
                    query.isCant = true;
                    if (IPClient.VerFormatos)
                    {
                        query.formato = aux.formato;
                    }
                    else
                    {
                        query.formato = null;
                    }
                    // Unlike the offer path, these flags use the order line's UnidadCompra, not
                    // the fetched article's.
                    if (aux.UnidadCompra == UnidadesCompra.Bolsas) { query.bolsas = true; }
                    if (aux.UnidadCompra == UnidadesCompra.Peso)
                    {
                        if (aux.Cantidad == 0 || aux.Cantidad == null) { query.unidadesC = true; } else if (aux.Cajas == 0 || aux.Cajas == null) { query.kilos = true; }

                    }
                    if (aux.UnidadCompra == UnidadesCompra.Unidades) { query.normal = true; }
                    if (aux.Cant != null && aux.Cant != 0 && aux.Cajas != null && aux.Cajas != 0)
                    {
                        query.Cant = aux.Cant;
                    }
                    else
                    {
                        if (aux.Cant != 0 && aux.Cant != null)
                        {
                            query.Cant = aux.Cant;
                        }
                        else
                        {
                            query.Cajas = aux.Cajas;
                        }
                    }
                    CarritoLista.carro.Add(query);
                    return true;
                }
                else
                {
                    // A failed status shows this message and then reaches the return false at the
                    // end.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
             }
            }
            catch (NullReferenceException ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            return false;
        }
        /// <summary>
        /// Opens a new cart page. The push is not awaited, so the command returns before navigation
        /// finishes.
        /// </summary>
        private void irCarro()
        {
            Application.Current.MainPage.Navigation.PushAsync(new Carrito());
        }

      

        /// <summary>
        /// Public backing value. Setting it directly raises no notification, so updates should go
        /// through cantCarrito.
        /// </summary>
        public string _cantCarrito { get; set; }
        public string cantCarrito
        {
            get { return _cantCarrito; }
            // Every assignment notifies the binding, including one that sets the same value again.
            set { _cantCarrito = value; OnPropertyChanged("cantCarrito"); }
        }

    }
}
