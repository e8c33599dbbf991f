/*
 * Loads the active user's invoices from the web API into the shared AllArticulos.objFac collection
 * and shows them in the ListView handed to the constructor. The constructor only reads what is
 * already in objFac, so the list shows whatever the last awaited getQueryFacturas call stored
 * there. While loading, every invoice gets a command that records it as the selected invoice in
 * AllArticulos and opens a PDFReader page.
 */
using ModelsDORVIVIO.Models;
using Facturas = ModelsDORVIVIO.Models.Facturas;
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
    class FacturasViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ListView ListViewFacturas { get; set; }
        /// <summary>
        /// Public backing value for hayItems; assigning it directly skips the change notification
        /// the wrapper property raises.
        /// </summary>
        public bool _hayItems { get; set; }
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
        public FacturasViewModel(ListView ListViewFacturas)
        {
            this.ListViewFacturas = ListViewFacturas;
            // After this branch exactly one of hayItems and hayNotItems is true, and an empty
            // collection skips cargarFacturas entirely.
            if (AllArticulos.objFac.Count == 0)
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
                cargarFacturas();
            }
        }
        /// <summary>
        /// Prepares each invoice for binding, then rebinds the list on the UI thread.
        /// </summary>
        private void cargarFacturas()
        {
            foreach (Facturas factura in AllArticulos.objFac)
            {
                // Every row shares the same handler, which receives the tapped invoice as its
                // parameter.
                factura.verFacturas = new Command(irFactura);
                // Two-digit day and month with a four-digit year, separated by slashes.
                factura.FechaFormat = factura.Fecha.ToString("dd/MM/yyyy");
            }
            UIHandler.RunOnUI(() =>
            {
                ListViewFacturas.BeginRefresh();
                // Clearing ItemsSource first makes the ListView rebind even when objFac is the
                // same instance it already shows.
                ListViewFacturas.ItemsSource = null;
                ListViewFacturas.ItemsSource = AllArticulos.objFac;
                ListViewFacturas.EndRefresh();
            });
        }
        /// <summary>
        /// Requests the invoices for ActiveUser.user.Codigo over the last IPClient.MesesPedFac
        /// months. On a success status objFac is replaced; on any other status the previous
        /// collection stays. An exception is shown as an alert with its message and stack trace,
        /// and the task still completes normally.
        /// </summary>
        public static async Task getQueryFacturas()
        {
            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Facturas?cliente=" + ActiveUser.user.Codigo + "&meses=" + IPClient.MesesPedFac);
                if (response.IsSuccessStatusCode)
                {
                    var serializedObject = await response.Content.ReadAsStringAsync();
                    AllArticulos.objFac = new ObservableCollection<Facturas>();
                    AllArticulos.objFac = JsonConvert.DeserializeObject<ObservableCollection<Facturas>>(serializedObject);
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }

        }
        /// <summary>
        /// ListViewFacturas.IsEnabled acts as a busy flag: a tap while it is false is ignored, and
        /// the flag is only cleared again after PushAsync has completed.
        /// </summary>
        private void irFactura(object obj)
        {
            if (ListViewFacturas.IsEnabled)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ListViewFacturas.IsEnabled = false;
                    AllArticulos.objSelectFac = (ModelsDORVIVIO.Models.Facturas)obj;
                    // The other selection fields are reset to null and false before the page
                    // opens.
                    AllArticulos.objSelectFacRuta = null;
                    AllArticulos.objSelectCatPDFyes = false;

                    await Application.Current.MainPage.Navigation.PushAsync(new PDFReader());
                    ListViewFacturas.IsEnabled = true;

                });
            }
        }
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
