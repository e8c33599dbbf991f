/*
 * Shows the orders requested for ActiveUser.Comercial in a ListView, using the shared
 * AllArticulos.objPedCom collection to hold them. The static GetQueryPedidos fetches the orders
 * from the web API and replaces that collection, so it has to run before the view model is built.
 * The constructor reads the collection once, sets the empty and non-empty flags, and for a filled
 * list gives every order a command and a formatted date before binding the list. Tapping an order
 * stores it in AllArticulos.objSelectPedCom and pushes the detail page.
 */
using ModelsDORVIVIO.Models;
using ModelsDORVIVIO.Utils;
using Newtonsoft.Json;
using ShoppingApp.Controls;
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
    /// Exposes two opposite flags so a page can show either the order list or an empty-state view,
    /// while the ListView's ItemsSource is set directly in code.
    /// </summary>
    class PedidosComercialViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ListView ListViewPedidos { get; set; }

        /// <summary>
        /// Backing value for hayItems; assigning it directly raises no PropertyChanged event.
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
        /// The constructor is the only place that reads objPedCom, so orders fetched later are not
        /// shown until a new view model is created.
        /// </summary>
        public PedidosComercialViewModel(ListView ListViewPedidos)
        {
            this.ListViewPedidos = ListViewPedidos;

            if (AllArticulos.objPedCom.Count == 0)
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
        /// Receives the tapped order as the command parameter, and the cast throws if it is not a
        /// Pedido; the navigation is started without being awaited.
        /// </summary>
        void verPed(Object obj)
        {

            AllArticulos.objSelectPedCom = new Pedido();
            AllArticulos.objSelectPedCom = (Pedido)obj;
            Application.Current.MainPage.Navigation.PushAsync(new ShoppingApp.Views.PedidoComercialDetailPage());
        }
        void cargarPedidos()
        {
            // Each order gets its own command and a day/month/four-digit-year date string before
            // the list is bound to the collection.
            foreach (Pedido item in AllArticulos.objPedCom)
            {
                item.verPedido = new Command(verPed);
                item.FechaFormat = item.Fecha.ToString("dd/MM/yyyy");
            }

            UIHandler.RunOnUI(() =>
            {
                ListViewPedidos.BeginRefresh();
                // Clearing ItemsSource first makes the next assignment a real change even when the
                // same collection instance is set again, so the list rebinds.
                ListViewPedidos.ItemsSource = null;
                ListViewPedidos.ItemsSource = AllArticulos.objPedCom;
                ListViewPedidos.EndRefresh();
            });
        }

        /// <summary>
        /// Requests the orders for ActiveUser.Comercial under the IP base address; for example, id
        /// 7 gives Ruta + "/api/Comercial?id=7". A non-success status leaves objPedCom as it was.
        /// </summary>
        public static async Task GetQueryPedidos()
        {

            try
            {

                var client = new HttpClient();

                client.BaseAddress = new Uri(ShoppingApp.Controls.IPClient.IP);

                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Comercial?id=" + ShoppingApp.Controls.ActiveUser.Comercial);


                if (response.IsSuccessStatusCode)
                {

                    var pedidosJson = await response.Content.ReadAsStringAsync();

                    AllArticulos.objPedCom = new ObservableCollection<Pedido>();

                    // If this deserialization throws, objPedCom has already been replaced by the
                    // empty collection above, and the catch below reports the error.
                    AllArticulos.objPedCom = JsonConvert.DeserializeObject<ObservableCollection<Pedido>>(pedidosJson);

                }

            }
            catch (Exception ex)
            {

                // Failures from the URI, the request or the JSON end here and are shown in an
                // alert with the message and stack trace, instead of reaching the caller.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");

            }

        }

        /// <summary>
        /// When it is called without an argument, the compiler passes the calling member's name,
        /// such as a property's name when called from its setter.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
