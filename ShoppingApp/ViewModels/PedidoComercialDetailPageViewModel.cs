/*
 * Shows the order stored in AllArticulos.objSelectPedCom: its number, its total and its lines,
 * which are kept in AllArticulos.objLinCom. The constructor reads these values, sets isGest, then
 * calls cargarLineas. cargarLineas edits every line in place, filling image flags, a line total
 * and offer text, and then binds the collection to the ListView supplied by the page. The
 * constructor iterates objLinCom, so that collection must already be filled, which GetQueryLineas
 * does from the server. Gestionar posts the order and closes the page on success.
 */
using ModelsDORVIVIO.Models;
using ShoppingApp.Controls;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace ShoppingApp.ViewModels
{
    class PedidoComercialDetailPageViewModel : INotifyPropertyChanged
    {
        // Llamamos a la interfaz
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// ListView owned by the page. The view model sets its ItemsSource and disables it while a
        /// line's detail alert is open.
        /// </summary>
        public ListView ListViewLineas { get; set; }
        /// <summary>
        /// Copied once from the order's Total in the constructor. It raises no change notification.
        /// </summary>
        public double? PrecioTotal { get; set; }

        /// <summary>
        /// Public backing auto-properties. Setting them directly skips OnPropertyChanged.
        /// </summary>
        public string _Pedido { get; set; }
        public string Pedido
        {
            get { return _Pedido; }
            set
            {
                _Pedido = value;
                OnPropertyChanged("Pedido");
            }
        }

        /// <summary>
        /// True only when Estado is exactly "Pendiente", compared case-sensitively. Any other
        /// value, including null, gives false.
        /// </summary>
        public bool _isGest { get; set; }
        public bool isGest
        {
            get { return _isGest; }
            set
            {
                _isGest = value;
                OnPropertyChanged("isGest");
            }
        }

        public Command Gestionar { get; set; }

        public PedidoComercialDetailPageViewModel(ListView ListViewLineas)
        {
            Pedido = ShoppingApp.Controls.AllArticulos.objSelectPedCom.NroPed.ToString();
            this.ListViewLineas = ListViewLineas;
            PrecioTotal = ShoppingApp.Controls.AllArticulos.objSelectPedCom.Total;
            Gestionar = new Command(gestionarPedido);
            
            if(ShoppingApp.Controls.AllArticulos.objSelectPedCom.Estado != "Pendiente")
            {
                isGest = false;
            }
            else
            {
                isGest = true;
            }
            // Runs synchronously inside the constructor and changes the shared line objects
            // themselves.
            cargarLineas();
        }

        /// <summary>
        /// On success, shows a confirmation and closes the page. On failure, it alerts and the page
        /// stays open.
        /// </summary>
        private void gestionarPedido()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await PostRequestAsync())
                {
                    await Application.Current.MainPage.DisplayAlert("Pedido gestionado", "El pedido se ha registrado como gestionado", "Aceptar");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Pedido no gestionado", "El pedido no se ha registrado como gestionado, intentelo más tarde", "Aceptar");
                }
            });
        }

        /// <summary>
        /// Serializes the selected order object as it stands to JSON and posts it to the Estado
        /// endpoint. Returns true only for a success status; any exception is swallowed and gives
        /// false.
        /// </summary>
        private async Task<bool> PostRequestAsync()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(IPClient.IP);
                string json = JsonConvert.SerializeObject(ShoppingApp.Controls.AllArticulos.objSelectPedCom);
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync(IPClient.Ruta + "/api/Clientes/Comercial/Estado", stringContent);
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each pass resets OfertaTxt and recomputes the totals, so calling this again on the same
        /// items rebuilds their display values instead of adding to them.
        /// </summary>
        private void cargarLineas()
        {
            foreach (var linea in ShoppingApp.Controls.AllArticulos.objLinCom)
            {
                // Replaces the platform newline sequence in the name with a space.
                linea.Nombre = linea.Nombre.Replace(Environment.NewLine, " ");
                double? PrecioDeProducto = 0;

                linea.VerTodo = new Command(verTodo);
                // An empty image string is copied to ImagenFormat but still counts as no image.
                // hasImage and hasNotImage are always set as opposites.
                if (linea.Imagen == null)
                {
                    linea.ImagenFormat = null;
                    linea.hasNotImage = true;
                    linea.hasImage = false;
                }
                else if (linea.Imagen == "")
                {
                    linea.ImagenFormat = linea.Imagen;
                    linea.hasNotImage = true;
                    linea.hasImage = false;
                }
                else
                {
                    linea.ImagenFormat = linea.Imagen;
                    linea.hasNotImage = false;
                    linea.hasImage = true;
                }


                // A null discount counts the same as 0. isVisible is true when either the
                // percentage or the amount discount is set.
                if ((linea.DescuentoImporte == 0 || linea.DescuentoImporte == null) && (linea.Dto == 0 || linea.Dto == null))
                {
                    linea.isVisible = false;
                }
                else
                {
                    linea.isVisible = true;
                }

                linea.OfertaTxt = "";

                if (linea.Dto != 0 && linea.Dto != null)
                {
                    // This is the unit price after the percentage, e.g. Precio 10 with Dto 20
                    // gives 8. It is used only to test for zero. At 100% the line total is 0;
                    // otherwise the total stays Precio * Cantidad (units, also for a line in
                    // bags), e.g. 10 * 3 = 30.
                    PrecioDeProducto = linea.Precio - (linea.Precio * (linea.Dto / 100));

                    if (PrecioDeProducto == 0)
                    {
                        linea.PrecioTotal = 0;

                        if (linea.OfertaTxt == "" || linea.OfertaTxt == null)
                        {
                            // For example, Dto 20 gives "Descuento del 20%".
                            linea.OfertaTxt = "Descuento del " + linea.Dto + "%";
                        }
                        else
                        {
                            linea.OfertaTxt = Environment.NewLine + "Descuento del " + linea.Dto + "%";
                        }
                    }
                    else
                    {
                        linea.PrecioTotal = linea.Precio * linea.Cantidad;

                        if (linea.OfertaTxt == "" || linea.OfertaTxt == null)
                        {
                            linea.OfertaTxt = "Descuento del " + linea.Dto + "%";
                        }
                        else
                        {
                            linea.OfertaTxt = Environment.NewLine + "Descuento del " + linea.Dto + "%";
                        }
                    }
                }
                else
                {
                    // With no percentage discount the total is price times quantity, for example
                    // 2.5 * 4 = 10.
                    linea.PrecioTotal = linea.Precio * linea.Cantidad;
                }

                // /// ahora si hay descuento con Importe pues se resta
                if (linea.DescuentoImporte != 0 && linea.DescuentoImporte != null)
                {
                    // The amount discount is subtracted after the percentage step. For example, a
                    // total of 30 with DescuentoImporte 5 gives 25.
                    linea.PrecioTotal = linea.PrecioTotal - linea.DescuentoImporte;

                    if (linea.OfertaTxt == "" || linea.OfertaTxt == null)
                    {
                        linea.OfertaTxt = "Descuento de " + linea.DescuentoImporte + "€";
                    }
                    else
                    {
                        // When a percentage text already exists, the amount text is appended on a
                        // new line, giving for example "Descuento del 20%" and then "Descuento de
                        // 5€" below it.
                        linea.OfertaTxt += Environment.NewLine + "Descuento de " + linea.DescuentoImporte + "€";
                    }
                }
            }

            // The items were changed in place and the collection is the same instance. Clearing
            // ItemsSource first makes the following assignment an actual change for the ListView.
            ModelsDORVIVIO.Utils.UIHandler.RunOnUI(() =>
            {
                ListViewLineas.BeginRefresh();
                ListViewLineas.ItemsSource = null;
                ListViewLineas.ItemsSource = ShoppingApp.Controls.AllArticulos.objLinCom;
                ListViewLineas.EndRefresh();
            });
        }

        /// <summary>
        /// The command parameter is cast directly to Articulos. The list stays disabled until the
        /// alert is dismissed, so no second alert can be opened over it.
        /// </summary>
        private void verTodo(object obj)
        {
            Articulos linea = (Articulos)obj;

            ListViewLineas.IsEnabled = false;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The "Oferta" line is added only when OfertaTxt is not the empty string that
                // cargarLineas sets for lines with no discount.
                if (linea.OfertaTxt != "")
                {
                    await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + linea.Nombre + Environment.NewLine
                        + "Precio por unidad: " + linea.Precio + Environment.NewLine
                        + "Cantidad: " + linea.Cant + Environment.NewLine
                        + "Importe total: " + linea.PrecioTotal + Environment.NewLine
                        + "Oferta: " + linea.OfertaTxt, "Aceptar");
                    ListViewLineas.IsEnabled = true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Información del producto", "Articulo: " + linea.Nombre + Environment.NewLine
                        + "Precio por unidad: " + linea.Precio + Environment.NewLine
                        + "Cantidad: " + linea.Cant + Environment.NewLine
                        + "Importe total: " + linea.PrecioTotal, "Aceptar");
                    ListViewLineas.IsEnabled = true;
                }
            });
        }

        /// <summary>
        /// Loads the lines of the selected order into objLinCom. A failing status shows an alert
        /// and closes the page. An exception shows an alert only and leaves objLinCom as it was.
        /// </summary>
        public static async System.Threading.Tasks.Task GetQueryLineas()
        {
            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new System.Uri(IPClient.IP);

                HttpResponseMessage response = await httpClient.GetAsync(IPClient.Ruta + "/api/Pedido/Lineas?NumPed=" + ShoppingApp.Controls.AllArticulos.objSelectPedCom.NroPed.ToString());

                if (response.IsSuccessStatusCode)
                {
                    var json = await response.Content.ReadAsStringAsync();
                    // This empty collection is the fallback for the ?? below. A body that
                    // deserializes to null, such as "null", leaves an empty list instead of null.
                    ShoppingApp.Controls.AllArticulos.objLinCom = new ObservableCollection<Articulos>();

                    ShoppingApp.Controls.AllArticulos.objLinCom = JsonConvert.DeserializeObject<ObservableCollection<ModelsDORVIVIO.Models.Articulos>>(json) ?? ShoppingApp.Controls.AllArticulos.objLinCom;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Info", $"Error en la carga de los pedidos", "Vale");
                    await Application.Current.MainPage.Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
        }

        // Creamos un metodo para notificar de los cambios en la interfaz
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Same event as OnPropertyChanged, but the name can be filled in automatically from
            // the caller.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Called by the property setters above with their names given explicitly.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
