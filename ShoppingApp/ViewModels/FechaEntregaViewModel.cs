using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ModelsDORVIVIO.Models;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Backs the delivery-date screen: the combo chooses between the usual delivery and a specific
    /// date, and EndCompra sends the cart as an order for the resulting day.
    /// </summary>
    class FechaEntregaViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public SfComboBox comboFecha { get; set; }
        public DatePicker pickerFecha { get; set; }
        public bool _isEspecifico { get; set; }
        //Variable utilizada para manejar el menú de seleccion
        public bool isEspecifico
        {
            get { return _isEspecifico; }
            set
            {
                _isEspecifico = value;
                NotifyPropertyChanged("isEspecifico");
            }
        }
        public bool _isNotEspecifico { get; set; }
        //Variable utilizada para manejar el menú de seleccion
        public bool isNotEspecifico
        {
            get { return _isNotEspecifico; }
            set
            {
                _isNotEspecifico = value;
                NotifyPropertyChanged("isNotEspecifico");
            }
        }
        public DateTime _fechaSelect { get; set; }
        public DateTime fechaSelect
        {
            get { return _fechaSelect; }
            set
            {
                _fechaSelect = value;
                NotifyPropertyChanged("fechaSelect");
            }
        }
        //Comando que finalizar compra
        public Command EndCompra { get; set; }

        //Lista de opciones a seleccionar
        public ObservableCollection<string> listOpciones { get; set; }

        public FechaEntregaViewModel(SfComboBox comboFecha, DatePicker pickerFecha)
        {
            this.pickerFecha = pickerFecha;
            // Order cutoff: from 06:00 on (Hour 6 or more) the earliest date is tomorrow, while at
            // 05:59 Hour is 5 and today is still allowed. The minimum is set only once here, so a
            // page left open across 06:00 keeps the earlier minimum.
            if (DateTime.Now.Hour > 5)
            {
                this.pickerFecha.SetValue(DatePicker.MinimumDateProperty, DateTime.Now.AddDays(1));
            }
            else
            {
                this.pickerFecha.SetValue(DatePicker.MinimumDateProperty, DateTime.Now);
            }
            // The order of these entries matters, because finCompra and the selection handler
            // compare against indexes 0 and 1.
            listOpciones = new ObservableCollection<string>();
            listOpciones.Add("Reparto habitual");
            listOpciones.Add("Fecha específica");
            this.comboFecha = comboFecha;
            this.comboFecha.SelectionChanged += ComboFecha_SelectionChanged;
            EndCompra = new Command(finCompra);
        }
        /// <summary>
        /// Comando que solicita la confirmación del pedido para una fecha existente sea despues a la actual
        /// </summary>
        /// <param name="obj">Comando</param>
        private void finCompra(object obj)
        {
            //Invocación desde el MainThread para evitar errores de rendimiento
            Device.BeginInvokeOnMainThread(async () =>
            {
                //Alert message que solicita si el pedido se quiere finalizar para evitar envios indeseados
                if (await Application.Current.MainPage.DisplayAlert("Finalizar Pedido", "Esta seguro de finalizar el pedido?", "Si", "No"))
                {
                    // Si el pedido se quiere finalizar, primero se mira que tipo de pedido es.
                    if (comboFecha.SelectedIndex == 0)//Habitual
                    {
                        DateTime date;
                        // Same cutoff as the picker minimum in the constructor, so both options
                        // agree on the earliest date. Only the day is formatted, so DateTime.Now
                        // and DateTime.Today give the same text.
                        if (DateTime.Now.Hour > 5)
                        {
                            date = DateTime.Today.AddDays(1);
                        }
                        else
                        {
                            date = DateTime.Now;
                        }
                        //POST a la API con la fecha del pedido y los articulos a comprar
                        if (await PostRequestAsync(date.ToString("dd-MM-yyyy")))
                        {
                            // The cart is emptied only after the server accepted the order, so on
                            // failure it stays intact for another try. Success pops two modal
                            // pages and one pushed page, while failure pops only the two modal
                            // pages.
                            CarritoLista.carro.Clear();
                            CarritoLista.Total = 0;
                            await Application.Current.MainPage.DisplayAlert("Info", "Pedido finalizado", "Vale");
                            //Removes para limpiar las paginas de navegación y volver a la pantalla principal
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PopAsync();

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "No se ha podido finalizar el pedido", "Vale");
                            //Removes para limpiar las paginas de navegación y volver a la pantalla principal
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                    }
                    else//Especifica
                    {
                        // Every index other than 0, including -1 with nothing selected, lands
                        // here. The date is read at send time, and the picker cannot go below the
                        // minimum set in the constructor.
                        fechaSelect = pickerFecha.Date;
                        //POST a la API con la fecha del pedido y los articulos a comprar
                        if (await PostRequestAsync(fechaSelect.ToString("dd-MM-yyyy")))
                        {
                            CarritoLista.carro.Clear();
                            CarritoLista.Total = 0;
                            await Application.Current.MainPage.DisplayAlert("Info", "Pedido finalizado", "Vale");
                            //Removes para limpiar las paginas de navegación y volver a la pantalla principal
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PopAsync();

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Info", "No se ha podido finalizar el pedido", "Vale");
                            //Removes para limpiar las paginas de navegación y volver a la pantalla principal
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                    }


                }
            });
        }
        /// <summary>
        /// POST de los ltems a comprar y el cliente que los ha echo
        /// </summary>
        public async Task<bool> PostRequestAsync(string fecha)
        {
            //Instancia de cliente HTTP
            try
            {
                HttpClient httpClient = new HttpClient();
                //Añadimos la dirección base
                httpClient.BaseAddress = new System.Uri(IPClient.IP);

                // The new list copies only references, so the loop below clears these members on
                // the very items held in CarritoLista.carro. Commands and the formatted image are
                // emptied so the JSON body carries only the article data.
                List<Articulos> lineas = new List<Articulos>(CarritoLista.carro);
                foreach(Articulos art in lineas)
                {
                    art.ImagenFormat = null;
                    art.borrarLinea = null;
                    art.ainadirAlCarro = null;
                    art.ainadirUnidad = null;
                    art.FinalizarCompra = null;
                    art.VerTodo = null;
                    art.VerOferta = null;
                    art.TapCommand = null;
                    art.restarUnidad = null;
                }
                //Transformamos la lista de la compra en el tipo Json
                string content = JsonConvert.SerializeObject(lineas);

                //Añadimos al strinconten el contenido que se quiere enviar y le ponemos el formato
                StringContent contenido= new StringContent(content, Encoding.UTF8, "application/json");

                //Evitar saltos de linea a la hora de la obserbavilidad
                if (AllArticulos.objObserPedido != null)
                {
                    // Line breaks in the observations become spaces and are written back to the
                    // shared value, so the change remains after the request. The value is then
                    // escaped for the query string, and null is sent as an empty string.
                    AllArticulos.objObserPedido = AllArticulos.objObserPedido.Replace("\n", " ");
                }

                //POST a la API con la fecha del pedido y los articulos a comprar

                if ((await httpClient.PostAsync(IPClient.Ruta + "/api/Pedido?codCliente=" + ActiveUser.user.Codigo.ToString() + "&fechaPedido=" + fecha + "&obser=" + Uri.EscapeDataString(AllArticulos.objObserPedido ?? ""), contenido)).IsSuccessStatusCode)
                {
                    // Only a success status counts. Every exception below also yields false, so
                    // the caller shows the failure message and keeps the cart.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (AggregateException agg)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Handler para el evento de al seleccionar la opción de las fechas
        /// </summary>
        private void ComboFecha_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            //Segun el indice actual de la lista de opciones, se modifica el menú apra representar una selección u otra
            if (comboFecha.SelectedIndex == 1 )
            {
                // Index 1 is "Fecha específica"; every other index, including -1 with nothing
                // selected, shows the usual-delivery view. The two flags are always set opposite
                // each other.
                isEspecifico = true;
                isNotEspecifico = false;
            }
            else
            {
                isEspecifico = false;
                isNotEspecifico = true;
            }
        }
        /// <summary>
        /// Metodo de notificación de cambios
        /// </summary>
        /// <param name="propertyName">Nombre de la property</param>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Metodo de notificación de cambios
        /// </summary>
        /// <param name="propertyName">Nombre de la property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Asegurarse de que el evento no sea null para no generar una excepción.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
