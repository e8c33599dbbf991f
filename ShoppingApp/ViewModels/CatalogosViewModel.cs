/*
 * Lists the PDF catalogs held in the shared AllArticulos.objCatPDF and opens the one the user
 * taps. getQueryCatalogos fills that collection from the server. The constructor reads whatever
 * the collection holds at that moment and sets the empty and non-empty flags. When there are
 * catalogs, it also gives each one an open command and binds the list. A tap stores the chosen
 * catalog in AllArticulos and pushes the PDF reader page.
 */
using ModelsDORVIVIO.Models;
using Catalogo = ModelsDORVIVIO.Models.Catalogo;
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
    class CatalogosViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Supplied by the page. cargarCatalogos binds it, and irCatalogo disables it during
        /// navigation.
        /// </summary>
        public ListView ListViewCatalogos { get; set; }


        public bool _hayItems { get; set; }
        /// <summary>
        /// hayItems and hayNotItems are assigned as opposites, only in the constructor.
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

        public CatalogosViewModel(ListView ListViewCatalogos)
        {
            this.ListViewCatalogos = ListViewCatalogos;

            if (AllArticulos.objCatPDF.Count == 0)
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
                cargarCatalogos();
            }
        }

        /// <summary>
        /// Attaches an open command to every catalog, then swaps the list's ItemsSource to the
        /// collection between BeginRefresh and EndRefresh.
        /// </summary>
        private void cargarCatalogos()
        {
            foreach (Catalogo catalogo in AllArticulos.objCatPDF)
            {
                // The commands point at this instance and replace any left by an earlier view
                // model, because the catalogs live in a static collection.
                catalogo.verCatalogos = new Command(irCatalogo);
            }

            UIHandler.RunOnUI(() => {

                ListViewCatalogos.BeginRefresh();
                // Null first, so assigning the same collection instance still rebinds the list.
                ListViewCatalogos.ItemsSource = null;
                ListViewCatalogos.ItemsSource = AllArticulos.objCatPDF;
                ListViewCatalogos.EndRefresh();
            }, null);
        }

        /// <summary>
        /// Replaces objCatPDF only on a success status. Otherwise the previous list stays. A body
        /// of "null" leaves it empty. Any exception is shown in an alert.
        /// </summary>
        public static async Task getQueryCatalogos()
        {

            try
            {
                HttpClient httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(IPClient.IP);

                // The relative path is appended to the base address IPClient.IP.
                HttpResponseMessage response = await httpClient.GetAsync(IPClient.Ruta + "/api/Catalogo");
                if (response.IsSuccessStatusCode)
                {
                    String json = await response.Content.ReadAsStringAsync();
                    AllArticulos.objCatPDF = new ObservableCollection<Catalogo>();
                    AllArticulos.objCatPDF = JsonConvert.DeserializeObject<ObservableCollection<Catalogo>>(json) ?? AllArticulos.objCatPDF;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
        }


        /// <summary>
        /// Taps are ignored while the list is disabled, so a second tap during navigation does not
        /// push another reader.
        /// </summary>
        private void irCatalogo(object obj)
        {
            if (ListViewCatalogos.IsEnabled == true)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ListViewCatalogos.IsEnabled = false;
                    AllArticulos.objSelectCatPDF = (Catalogo)obj;
                    // The selection is passed through static fields; PDFReader is created without
                    // arguments.
                    AllArticulos.objSelectCatPDFyes = true;
                    await Application.Current.MainPage.Navigation.PushAsync(new PDFReader());
                    // Re-enabled only after the push has completed.
                    ListViewCatalogos.IsEnabled = true;
                });
            }

        }

        //Notificación de los cambios que se producen en las propiedades
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the event with an explicit name, and does nothing when nobody has subscribed.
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
