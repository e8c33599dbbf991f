/*
 * Lists the active customer's orders from a recent number of months, kept in the shared
 * AllArticulos.objPed collection. GetQueryPedidos must run first: it calls the order API with the
 * customer code and the month count from IPClient, then replaces the collection. The view model,
 * built with the page's ListView, reads that collection once, sets the hayItems or hayNotItems
 * flag, and for a filled list attaches a tap command and a formatted date to each order before
 * binding it. A tap stores the order in AllArticulos.objSelectPed and pushes PedidoDetailPage,
 * with the list disabled until the push has finished.
 */
using ModelsDORVIVIO.Models;
using ModelsDORVIVIO.Utils;
using Newtonsoft.Json;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Drives an empty-state view through two complementary flags and fills the given ListView
    /// directly rather than through a binding.
    /// </summary>
    class PedidosViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ListView ListViewPedidos { get; set; }

        /// <summary>
        /// Backing value for hayItems; assigning it directly skips the change notification.
        /// </summary>
        public bool _hayItems { get; set; }
        public bool hayItems
        {
            get { return _hayItems; }
            set
            {
                _hayItems = value; OnPropertyChanged("hayItems");
            }
        }
        public bool _hayNotItems { get; set; }
        public bool hayNotItems
        {
            get { return _hayNotItems; }
            set
            {
                _hayNotItems = value; OnPropertyChanged("hayNotItems");
            }
        }

        /// <summary>
        /// The shared collection is read only here, so a later GetQueryPedidos call is not
        /// reflected until a new view model is created.
        /// </summary>
        public PedidosViewModel(ListView ListViewPedidos)
        {
            this.ListViewPedidos = ListViewPedidos;

            if (AllArticulos.objPed.Count == 0)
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
                cargarPedidos();
            }

        }
        /// <summary>
        /// The cast throws if the parameter is not a Pedido; because the method is async void, the
        /// command's caller does not wait for the navigation.
        /// </summary>
        async void verPed(Object obj)
        {
            // Disabling the list until the push has completed keeps a second tap from being
            // handled while the selection is stored and the page is pushed.
            if (ListViewPedidos.IsEnabled)
            {
                ListViewPedidos.IsEnabled = false;
                AllArticulos.objSelectPed = new Pedido();
                AllArticulos.objSelectPed = (Pedido)obj;
                await Application.Current.MainPage.Navigation.PushAsync(new PedidoDetailPage());
                // This runs only after PushAsync completes, so the list stays disabled for the
                // whole push.
                ListViewPedidos.IsEnabled = true;
            }

        }
        void cargarPedidos()
        {
            // Every order gets a command bound to verPed and a day/month/four-digit-year date
            // string before the list shows it.
            foreach (Pedido item in AllArticulos.objPed)
            {
                item.verPedido = new Command(verPed);
                item.FechaFormat = item.Fecha.ToString("dd/MM/yyyy");
            }

            UIHandler.RunOnUI(() =>
            {
                ListViewPedidos.BeginRefresh();
                // Setting ItemsSource to null first forces a rebind even if the same collection
                // instance is assigned again.
                ListViewPedidos.ItemsSource = null;
                ListViewPedidos.ItemsSource = AllArticulos.objPed;
                ListViewPedidos.EndRefresh();
            });
        }

        public static async Task GetQueryPedidos()
        {

            try
            {

                var client = new HttpClient();

                client.BaseAddress = new Uri(IPClient.IP);

                // For example, customer code 120 and MesesPedFac 6 give Ruta +
                // "/api/Pedido?Cliente=120&meses=6" under the base address.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Pedido?Cliente=" + ActiveUser.user.Codigo.ToString()+"&meses="+IPClient.MesesPedFac.ToString());


                if (response.IsSuccessStatusCode)
                {

                    var pedidosJson = await response.Content.ReadAsStringAsync();

                    AllArticulos.objPed = new ObservableCollection<Pedido>();

                    // The ?? keeps the empty collection created above when the body deserializes
                    // to null, for example a body that is just null, so objPed is never left null
                    // by this line.
                    AllArticulos.objPed = JsonConvert.DeserializeObject<ObservableCollection<Pedido>>(pedidosJson) ?? AllArticulos.objPed;

                }

            }
            catch (Exception ex)
            {

                // Network, URI and JSON errors all end here and are shown in an alert with the
                // message and stack trace; a non-success status shows nothing and leaves objPed
                // unchanged.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");

            }

        }

        /// <summary>
        /// Without an argument, the compiler passes the caller's member name, so a property setter
        /// can call it without naming itself.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// The setters and the constructor call this with an explicit name; nothing is raised while
        /// no handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
