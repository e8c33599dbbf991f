/*
 * Drives the shopping cart page. It shows the lines held in the shared static CarritoLista.carro,
 * keeps the totals and flags the page binds to, and gives each line commands to view its details
 * or delete it. The constructor sets the empty and non-empty flags. For a non-empty cart,
 * recibirDatos attaches the commands, prepares images and binds the list, and getIvaTotal then
 * asks the server for the tax total. Deleting a line also removes the lines tied to it and
 * recomputes both totals. Finishing the purchase checks for a logged-in user and a non-empty cart
 * before opening the order page.
 */
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Bound properties follow one pattern: a public auto-property holds the value, and a wrapper
    /// around it raises PropertyChanged by explicit name through OnPropertyChanged.
    /// </summary>
    class CarritoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the constructor before recibirDatos runs, because recibirDatos, borrarL and
        /// verTodo all rebind or disable this list.
        /// </summary>
        public SfListView ListViewCarrito;

        //Propiedades
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Storage for PrecioTotal; writing it directly raises no change event.
        /// </summary>
        public double preciototal { get; set; }

        /// <summary>
        /// Storage for PrecioTotalIva; assigning here skips the notification the wrapper raises.
        /// </summary>
        public double precioTotalIva { get; set; }

        /// <summary>
        /// Tax total as returned by the server, rounded to two decimals. getIvaTotal sets it
        /// together with CarritoLista.TotalIva.
        /// </summary>
        public double PrecioTotalIva
        {
            get
            {
                return precioTotalIva;
            }
            set
            {
                precioTotalIva = value;
                OnPropertyChanged("PrecioTotalIva");
            }
        }

        /// <summary>
        /// Cart total shown on the page, copied from CarritoLista.Total by recibirDatos and
        /// borrarL.
        /// </summary>
        public double PrecioTotal
        {
            get
            {
                return preciototal;
            }
            set
            {
                preciototal = value;
                OnPropertyChanged("PrecioTotal");
            }
        }

        public bool _hayItems { get; set; }
        /// <summary>
        /// hayItems and hayNotItems are assigned as opposites, only in the constructor, so the page
        /// shows either the list or the empty-cart state.
        /// </summary>
        public bool hayItems
        {
            get
            {
                return this._hayItems;
            }
            set
            {
                this._hayItems = value;
                OnPropertyChanged("hayItems");
            }
        }

        public bool _hayNotItems { get; set; }
        public bool hayNotItems
        {
            get
            {
                return this._hayNotItems;
            }
            set
            {
                this._hayNotItems = value;
                OnPropertyChanged("hayNotItems");
            }
        }

        public bool _hayItemsSinPrecio { get; set; }
        /// <summary>
        /// Starts false in the constructor. getIvaTotal only ever sets it to true, when some line
        /// has a PrecioTotal of exactly 0.0.
        /// </summary>
        public bool hayItemsSinPrecio
        {
            get
            {
                return this._hayItemsSinPrecio;
            }
            set
            {
                this._hayItemsSinPrecio = value;
                OnPropertyChanged("hayItemsSinPrecio");
            }
        }

        public Command borrarLinea { get; set; }

        /// <summary>
        /// Bound to the finish action and runs finCompra.
        /// </summary>
        public Command FinalizarCompra { get; set; }

        public Command VerText { get; set; }

        /// <summary>
        /// Button passed in by the page. finCompra disables it while its dialogs are open and
        /// re-enables it in each outcome.
        /// </summary>
        public Button btnAinadir { get; set; }


        public bool CanFinish { get; set; }
        /// <summary>
        /// True only when the cart has at least one line and ActiveUser.user.Nombre is not null.
        /// recibirDatos and borrarL recompute it, and finCompra can clear it.
        /// </summary>
        public bool canFinish
        {
            get
            {
                return CanFinish;
            }
            set
            {
                CanFinish = value;
                OnPropertyChanged("canFinish");
            }
        }

        public bool _hayPrecios { get; set; }
        /// <summary>
        /// The opposite of IPClient.OcultarPrecios, set once in the constructor; loadImagenes sets
        /// the same flag on each line.
        /// </summary>
        public bool hayPrecios
        {
            get
            {
                return this._hayPrecios;
            }
            set
            {
                this._hayPrecios = value;
                OnPropertyChanged("hayPrecios");
            }
        }


        //Constructor
        public CarritoViewModel(SfListView ListViewCarrito, Button btnAinadir)
        {
            this.btnAinadir = btnAinadir;
            btnAinadir.IsEnabled = true;

            hayItemsSinPrecio = false;

            // Must be assigned before recibirDatos below, which sets this list's ItemsSource.
            this.ListViewCarrito = ListViewCarrito;
            //inicializamos el comando de FinalizarCompra
            FinalizarCompra = new Command(finCompra);


            //Comprobamos si el carro está vacio
            if (CarritoLista.carro.Count() == 0)
            {
                hayItems = false;
                hayNotItems = true;
            }
            else
            {
                hayItems = true;
                hayNotItems = false;
                // Only a non-empty cart is bound here. For an empty one, the list and PrecioTotal
                // are left untouched and canFinish keeps its default false.
                recibirDatos();
            }

            if (IPClient.OcultarPrecios)
            {
                hayPrecios = false;
            }
            else
            {
                hayPrecios = true;
            }
            // Runs for empty and non-empty carts alike; with an empty cart it posts an empty JSON
            // array.
            getIvaTotal();
        }

        //Calculamos el IVA total del pedido
        public void getIvaTotal()
        {
            // Copy of the cart taken before the asynchronous request, so later changes to carro do
            // not change which lines are serialized.
            List<Articulos> listaArt = CarritoLista.carro.ToList();

            //si existe algun articulo del pedido sin precio mostramos mensaje aún así.
            if (listaArt.Where(q => q.PrecioTotal == 0.0).Any())
            {
                hayItemsSinPrecio = true;
            }

            var cliente = ActiveUser.user.Codigo;

            // The await resumes on the main thread, so the bound PrecioTotalIva is updated from
            // the UI thread. getIvaTotal itself returns before the result arrives.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The shared CarritoLista.TotalIva and the page property get the same value, which
                // is 0 when the request failed.
                PrecioTotalIva = CarritoLista.TotalIva = await getIvaListaPedido(listaArt, cliente);
            });

        }

        /// <summary>
        /// Posts the lines as JSON to the tax endpoint, with ActiveUser.user.Codigo in the query
        /// string, and returns the tax total. It returns 0 on a non-success status or on any
        /// exception, including a body that does not parse as a number.
        /// </summary>
        public static async Task<double> getIvaListaPedido(List<Articulos> articulos, int cliente)
        {
            double totalIva = 0;
            try
            {
                // A new client is created on each call. Its base address is IPClient.IP and
                // IPClient.Ruta is prefixed to the path.
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(IPClient.IP);

                var json = JsonConvert.SerializeObject(articulos);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(IPClient.Ruta + "/api/Pedido/CalculoIva?codCli=" + ActiveUser.user.Codigo, content);

                if (response.IsSuccessStatusCode)
                {
                    string jsonresponse = await response.Content.ReadAsStringAsync();
                    // Parsed with the invariant culture, so a body such as 21.456 reads with a dot
                    // as the decimal separator on any device locale; rounding then gives 21.46.
                    totalIva = double.Parse(jsonresponse, System.Globalization.CultureInfo.InvariantCulture);
                    totalIva = Math.Round(totalIva, 2);

                    return totalIva;
                }
                else
                {
                    return totalIva;
                }
            }
            catch (Exception ex)
            {
                return totalIva;
            }

        }



        /// <summary>
        /// Refreshes the cart view from CarritoLista.carro. It recomputes canFinish, gives every
        /// line new VerTodo and borrarLinea commands bound to this instance, rebinds the list and
        /// copies CarritoLista.Total, rounded to two decimals, into PrecioTotal.
        /// </summary>
        public void recibirDatos()
        {

            //comprobamos si el cliente ha iniciado sesion y si ha añadido algun articulo al pedido
            if (CarritoLista.carro.Count() < 1)
            {
                canFinish = false;
            }
            else if (ActiveUser.user.Nombre == null)
            {
                canFinish = false;
            }
            else
            {
                canFinish = true;
            }

            // Lines live in the static cart and outlast any one view model, so their commands are
            // replaced to call this instance's handlers.
            foreach (Articulos arti in CarritoLista.carro)
            {
                arti.VerTodo = new Command(verTodo);
                arti.borrarLinea = new Command(borrarL);
            }

            // Cleared here and set again below. Assigning null first makes the list take the same
            // collection instance as a new source.
            ListViewCarrito.ItemsSource = null;

            // loadImagenes always returns true, so the binding below always runs.
            if (loadImagenes())
            {
                ListViewCarrito.ItemsSource = null;
                ListViewCarrito.ItemsSource = CarritoLista.carro;
                this.PrecioTotal = Math.Round(CarritoLista.Total, 2);
                OnPropertyChanged("PrecioTotal");
            }
        }

        /// <summary>
        /// Prepares every cart line for display. ImagenFormat ends up equal to Imagen (null stays
        /// null), and each line's hayPrecios becomes the opposite of IPClient.OcultarPrecios. Being
        /// static, it touches no view model state.
        /// </summary>
        public static bool loadImagenes()
        {
            foreach (Articulos arti in CarritoLista.carro)
            {
                arti.ImagenFormat = null;
                if (arti.Imagen == null)
                {
                    arti.ImagenFormat = null;
                }
                else
                {
                    arti.ImagenFormat = arti.Imagen;
                }

                if (IPClient.OcultarPrecios)
                {
                    arti.hayPrecios = false;
                }
                else
                {
                    arti.hayPrecios = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Detail handler for one line. It disables the list while the alert is open, so further
        /// taps are ignored, and then offers to open the product page.
        /// </summary>
        private void verTodo(object obj)
        {
            Articulos aux = (Articulos)obj;

            ListViewCarrito.IsEnabled = false;

            Device.BeginInvokeOnMainThread(async () =>
            {

                // There are three alert layouts. With no format and prices hidden, it shows name
                // and quantity. With no format and prices shown, it adds unit price and line
                // total. A line with a format always shows format, prices and total, whatever
                // OcultarPrecios says.
                if (aux.formato == null)
                {
                    if (IPClient.OcultarPrecios)
                    {
                        var result = await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + aux.Nombre + System.Environment.NewLine + "Cantidad: " + aux.Cant.ToString(), "Ir al producto", "Cerrar");
                        if (result == true)
                        {
                            // The product query is awaited before the detail page is pushed.
                            await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);

                            // The list is re-enabled in every branch; otherwise it would stay
                            // disabled after the alert.
                            ListViewCarrito.IsEnabled = true;
                            await Application.Current.MainPage.Navigation.PushAsync(new Views.ProductoDetailPage());
                        }
                        else
                        {
                            ListViewCarrito.IsEnabled = true;
                        }
                    }
                    else
                    {
                        var result = await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + aux.Nombre + System.Environment.NewLine + "Precio por unidad: " + aux.Precio.ToString() + System.Environment.NewLine + "Cantidad: " + aux.Cant.ToString() + System.Environment.NewLine + "Importe total: " + aux.PrecioTotal.ToString(), "Ir al producto", "Cerrar");
                        if (result == true)
                        {
                            await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);

                            ListViewCarrito.IsEnabled = true;
                            await Application.Current.MainPage.Navigation.PushAsync(new Views.ProductoDetailPage());
                        }
                        else
                        {
                            ListViewCarrito.IsEnabled = true;
                        }
                    }
                }
                else
                {
                    var result = await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + aux.Nombre + System.Environment.NewLine + "Formato: " + aux.formato.Descripcion + System.Environment.NewLine + "Precio por unidad: " + aux.Precio.ToString() + System.Environment.NewLine + "Cantidad: " + aux.Cant.ToString() + System.Environment.NewLine + "Importe total: " + aux.PrecioTotal.ToString(), "Ir al producto", "Cerrar");
                    if (result == true)
                    {
                        await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);

                        ListViewCarrito.IsEnabled = true;
                        await Application.Current.MainPage.Navigation.PushAsync(new Views.ProductoDetailPage());
                    }
                    else
                    {
                        ListViewCarrito.IsEnabled = true;
                    }

                }
            });
        }

        /// <summary>
        /// Finish handler. It disables btnAinadir and reads the cart count and login state at once.
        /// Then, on the main thread, it either offers login, stops quietly for an empty cart, or
        /// asks for confirmation and opens the order page modally.
        /// </summary>
        private void finCompra(object obj)

        {

            btnAinadir.IsEnabled = false;

            int cantCarrito = CarritoLista.carro.Count();

            // cantUser is only ever 0 or 1. It is 0 when ActiveUser.user.Nombre is null, so the
            // first branch below handles a user who is not logged in.
            int cantUser = 0;
            if (ActiveUser.user.Nombre == null)
            {
                cantUser = 0;
            }
            else
            {
                cantUser = 1;
            }



            Device.BeginInvokeOnMainThread(async () =>
            {
                if (cantUser == 0 || cantUser > 1)
                {
                    var result = await Application.Current.MainPage.DisplayAlert("Inicio de sesión necesario", "Necesita iniciar sesión para poder finalizar la compra. Desea ir a la pagina de inicio de sesión?", "Si", "No");
                    if (result == true)
                    {
                        canFinish = false;

                        btnAinadir.IsEnabled = true;

                        // Replacing MainPage discards the current navigation stack and starts
                        // again from a new MainPage.
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                    }
                    else
                    {
                        btnAinadir.IsEnabled = true;
                    }

                }
                else if (cantCarrito == 0)
                {
                    // A logged-in user with an empty cart gets no message; canFinish is cleared
                    // and the button is restored.
                    canFinish = false;

                    btnAinadir.IsEnabled = true;
                }
                else
                {
                    var result = await Application.Current.MainPage.DisplayAlert("Finalizar la compra", "Esta seguro de que desea finalizar la compra?", "Si", "No");
                    if (result == true)
                    {
                        // The button is restored once the modal push completes, not when the order
                        // page closes.
                        await Application.Current.MainPage.Navigation.PushModalAsync(new Views.ObserPedido());

                        btnAinadir.IsEnabled = true;
                    }
                    else
                    {
                        // On "No", the cart is rebuilt, canFinish is re-evaluated and the button
                        // works again.
                        recibirDatos();

                        btnAinadir.IsEnabled = true;
                    }
                }
            });


        }
        /// <summary>
        /// Delete handler. After confirmation it removes the tapped line, every line whose
        /// ArticuloReferencia equals its Articulo, and the first line with the same Articulo and
        /// formato. It then recomputes canFinish, the images, the list binding and both totals.
        /// </summary>
        private void borrarL(object obj)
        {
            Articulos del = (Articulos)obj;

            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await Application.Current.MainPage.DisplayAlert("Borrar Linea", "Seguro que desea borrar esta linea?", "Si", "No");
                if (result == true)
                {
                    // quitarRef is a deferred query over carro. Copying it into quitarJuntos runs
                    // it before any Remove, so carro is not changed while it is being enumerated.
                    var quitarRef = from Carrito in CarritoLista.carro where Carrito.ArticuloReferencia == del.Articulo select Carrito;
                    var quitarPadre = (from Carrito in CarritoLista.carro where Carrito.Articulo == del.Articulo && Carrito.formato == del.formato select Carrito).FirstOrDefault();
                    var quitarJuntos = new ObservableCollection<Articulos>(quitarRef);
                    quitarJuntos.Add(quitarPadre);


                    // A line removed here and met again in quitarJuntos makes Remove return false,
                    // so removing it twice has no further effect.
                    CarritoLista.carro.Remove(del); //despues restaremos el precio de la variable total


                    double restarprecio = 0.0;
                    foreach (Articulos arti in quitarJuntos)
                    {
                        CarritoLista.carro.Remove(arti);//Borramos todos los productos atribuidos al padre

                        // Only referenced lines add to restarprecio, as Cantidad times Precio. For
                        // example, lines of 3 × 1.50 and 1 × 2.00 subtract 6.50.
                        if (arti.isRef)
                        {
                            restarprecio = restarprecio + (double)(arti.Cantidad * arti.Precio);
                        }
                    }

                    // CalcularTotal below rebuilds Total from the remaining lines, so this
                    // subtraction only holds until then.
                    CarritoLista.Total = CarritoLista.Total - restarprecio;

                    CarritoLista.Total = Math.Round(CarritoLista.Total, 2);

                    if (CarritoLista.carro.Count() < 1)
                    {
                        canFinish = false;
                        CarritoLista.Total = 0;
                    }
                    else if (ActiveUser.user.Nombre == null)
                    {
                        canFinish = false;
                    }
                    else
                    {
                        canFinish = true;
                    }

                    // Same image copy as loadImagenes, without touching hayPrecios.
                    foreach (Articulos arti in CarritoLista.carro)
                    {
                        arti.ImagenFormat = null;
                        if (arti.Imagen == null)
                        {
                            arti.ImagenFormat = null;
                        }
                        else
                        {
                            arti.ImagenFormat = arti.Imagen;
                        }
                    }

                    // Null first and then the same collection again, so the list rebinds to the
                    // reduced cart.
                    ListViewCarrito.ItemsSource = null;
                    ListViewCarrito.ItemsSource = CarritoLista.carro;

                    CalcularTotal();
                    // getIvaTotal only starts the request. PrecioTotalIva two lines below takes
                    // CarritoLista.TotalIva as it stands now, and the server's value replaces it
                    // when the request finishes.
                    getIvaTotal();
                    this.PrecioTotal = CarritoLista.Total;
                    this.PrecioTotalIva = CarritoLista.TotalIva;
                }
            });
        }

        /// <summary>
        /// Rebuilds CarritoLista.Total, unrounded, as the sum of each line's PrecioTotal. Lines of
        /// 10.50 and 4.25 give 14.75, and an empty cart gives 0.
        /// </summary>
        private void CalcularTotal()
        {
            CarritoLista.Total = 0;
            foreach (Articulos arti in CarritoLista.carro)
            {
                CarritoLista.Total = CarritoLista.Total + (double)arti.PrecioTotal;
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the calling member's name when no name is given.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Every property wrapper here calls this with an explicit name. It does nothing when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public class ArtiIva
        {
            public double Articulo { get; set; }

            public double? Precio { get; set; }
        }
    }
}
