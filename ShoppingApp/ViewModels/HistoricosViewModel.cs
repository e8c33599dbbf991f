using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using ShoppingApp.Controls;
using ModelsDORVIVIO.Models;
using ShoppingApp.Views;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Backs the purchase-history screen: marks items already in the cart, checks the typed
    /// quantities and collects them for the add-to-cart page. Much of the state is static and
    /// shared through AllArticulos and CarritoLista.
    /// </summary>
    public class HistoricosViewModel: INotifyPropertyChanged
    {
        public Command ainadirAlCarro { get; set; }
        public Command TapCommand { get; set; }
        public Command irAlCarro { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public SfListView listViewHistoricos;
        public double articulo;
        public string nombre;
        public double precio;
        public double cant;

        public string _cantCarrito { get; set; }
        public string cantCarrito
        {
            get { return _cantCarrito; }
            set
            {
                _cantCarrito = value;
                OnPropertyChanged("cantCarrito");

            }
        }
        public bool _hayItems { get; set; }
        //Variable utilizada para manejar el menú de seleccion
        public bool hayItems
        {
            get { return _hayItems; }
            set
            {
                _hayItems = value;
                OnPropertyChanged("hayItems");
            }
        }
        public bool _hayNotItems { get; set; }
        //Variable utilizada para manejar el menú de seleccion
        public bool hayNotItems
        {
            get { return _hayNotItems; }
            set
            {
                _hayNotItems = value;
                OnPropertyChanged("hayNotItems");
            }
        }
        public bool unidadesEditables { get; set; }
        public HistoricosViewModel(SfListView listViewHistoricos)
        {
            unidadesEditables = Configuracion.unidadesEditables;
            this.listViewHistoricos = listViewHistoricos;
            this.listViewHistoricos.IsEnabled = false;
            this.listViewHistoricos.IsEnabled = true;
            irAlCarro = new Command(irCarro);
            TapCommand = new Command(irDetails);
            ainadirAlCarro = new Command(addCarritoForm);
            //Label de carrito
            cantCarrito = CarritoLista.carro.Count().ToString();
            OnPropertyChanged("cantCarrito");
            // AllArticulos.objHist must be set before construction, since its Count is read
            // directly. Items are bound only when there is at least one; otherwise the list source
            // is not set here and the empty-state flags show.
            if (AllArticulos.objHist.Count == 0)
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
                cargarHistoricos();

            }
            this.listViewHistoricos.IsEnabled = true;
        }
        /// <summary>
        /// Metodo que recorre todos los articulos, revisa el carrito y marca aquellos articulos que ya están añadidos, mostrando la etiqueta
        /// </summary>
        public static void ComprobarCarrito()
        {
            //Se recorre toda la lista de artículos con el método para iterar
            foreach (ArticuloHistorico item in AllArticulos.objHist)
            {
                // An item counts as added when at least one cart line has the same Articulo
                // and isNotRef false; lines with isNotRef true never mark it. Every item is
                // set either way, so labels from an earlier pass are cleared too.
                if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == item.Articulo && (Carrito.isNotRef == false)).Count() >= 1)
                {

                    item.LblAinadido = true;
                }
                else
                {
                    item.LblAinadido = false;
                }
            }
        }
        /// <summary>
        /// Métodoe que realiza la query a la API de los históricos
        /// </summary>
        public async static Task getQueryHistorico()
        {
            try
            {
                //Instancia del cliente http

                HttpClient httpClient = new HttpClient() { BaseAddress = new Uri(IPClient.IP) };

                //Método get que obtiene los datos de la consulta
                HttpResponseMessage response = await httpClient.GetAsync(IPClient.Ruta + "/api/Historico?id=" + ActiveUser.user.Codigo.ToString());

                //Si es success status code entras
                if (response.IsSuccessStatusCode)
                {
                    //Leemos el contenido de la response en un strig
                    string content = await response.Content.ReadAsStringAsync();

                    //La instanciamos, de manera que la usamos para añadir los históricos
                    AllArticulos.objHist = new ObservableCollection<ArticuloHistorico>();

                    //Añadimos en el objeto instanciado la desearializacion del contenido en la json string
                    AllArticulos.objHist = JsonConvert.DeserializeObject<ObservableCollection<ArticuloHistorico>>(content);
                    //Recorremos la lista de históricos
                    foreach (ArticuloHistorico item in AllArticulos.objHist)
                    {
                        //Si la unidad de compra del articulo es de unidad realiza una cosa, sino es de unidad realiza otra
                        if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                        {
                            // Labels per purchase unit: unit items show Unidades and Cajas, weight
                            // items Kilos and Unidades, bag items Bolsas and Cajas. Any other unit
                            // keeps the labels that came in the JSON.
                            item.nombreUni = "Unidades";
                            item.nombreCajas = "Cajas";
                        }
                        else if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                        {
                            item.nombreUni = "Kilos";
                            item.nombreCajas = "Unidades";
                        }
                        else if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                        {
                            item.nombreUni = "Bolsas";
                            item.nombreCajas = "Cajas";
                        }
                        //Para evitar erroes por nv instanciado colocado  en 0
                        item.isAPI = true;
                        item.isSecCajas = false;
                        item.isSecCant = false;
                        // Typed quantities and open sections are reset on every fetch, so a reload
                        // starts every item from zero.
                        item.Cant = 0;
                        try { 
                            if (item.Imagen == null)
                            {
                                // A null image clears ImagenFormat, while an empty string is
                                // copied as is but still counts as no image. Only a non-empty
                                // value shows the image.
                                item.ImagenFormat = null;
                                item.hasNotImage = true;
                                item.hasImage = false;
                            }
                            else if (item.Imagen == "")
                            {
                                item.ImagenFormat = item.Imagen;
                                item.hasNotImage = true;
                                item.hasImage = false;
                            }
                            else
                            {
                                item.ImagenFormat = item.Imagen;
                                item.hasNotImage = false;
                                item.hasImage = true;
                            }
                            if (IPClient.VerFormatos)
                            {
                                if (item.listFormatos == null)
                                {

                                    // The format selector shows only with more than one format;
                                    // null or a single format hides it.
                                    item.hayFormatos = false;

                                }
                                else if (item.listFormatos.Count == 1)
                                {
                                    item.hayFormatos = false;

                                }
                                else
                                {

                                    item.hayFormatos = true;

                                }

                            }
                            else {
                                item.hayFormatos = false; 
                            }
                            if (IPClient.BloquearKilos)
                            {
                                if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                {
                                    // With BloquearKilos on, the flag is false for weight items
                                    // and true for all others.
                                    item.bloquearKilos = false;
                                }
                                else
                                {
                                    item.bloquearKilos = true;
                                }
                            }
                        }
                        catch (NullReferenceException ex)
                        {
                            // A null reference on one item shows its message and stack trace and
                            // moves on to the next item, so one bad record does not stop the rest.
                            await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");

                        }
                    }
                }


            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos" , "Vale");
            }
        }

        /// <summary>
        /// Agregación del articulo a la ventana de detalles de producto
        /// </summary>
        /// <param name="obj">Variable de Articulo</param>
        private void irDetails(object obj)
        {
            // The list is disabled while the product loads so repeated taps do not start several
            // loads. It is re-enabled before the detail page is pushed.
            listViewHistoricos.IsEnabled = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ProductoDetailPageViewModel.getQueryProducto(((ArticuloHistorico)obj).Articulo);
                listViewHistoricos.IsEnabled = true;
                await Application.Current.MainPage.Navigation.PushAsync(new ProductoDetailPage());

            });
        }
        /// <summary>
        /// Método que marca los artículos ya añadidos al carrito y carga los históricos en la lista
        /// </summary>
        private void cargarHistoricos()
        {
            // Marking runs before binding so the "added" labels are right when the list first
            // draws.
            ComprobarCarrito();
            foreach (ArticuloHistorico item in AllArticulos.objHist)
            {
                item.TapCommand = new Command(irDetails);
                item.isSecCajas = false;
                item.isSecCant = false;
                // hayPrecios is always the inverse of OcultarPrecios.
                if (IPClient.OcultarPrecios)
                {
                    item.hayPrecios = false;
                }
                else
                {
                    item.hayPrecios = true;
                }
                if (IPClient.OcultarPrecios)
                {
                    item.hayPrecios = false;
                }
                else
                {
                    item.hayPrecios = true;
                }
            }

            // Clearing first makes the reassignment a change even when objHist is the same
            // instance, so the list reloads its rows.
            listViewHistoricos.ItemsSource = null;
            listViewHistoricos.ItemsSource = AllArticulos.objHist;


        }
        /// <summary>
        /// Método que valida las cantidades de los históricos y reúne los que se van a añadir al carrito.
        /// Al final se navega a la lista a añadir
        /// </summary>
        private void addCarritoForm()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {

                int cont = 0;
                // Rebuilt from scratch on every press, so items chosen on an earlier press do not
                // carry over.
                ListaHistoricosViewModel.objArtHistList = null;
                ListaHistoricosViewModel.objArtHistList = new ObservableCollection<ArticuloHistorico>();
                //Por cada Historico añadimos a la lista en el caso en que se haya añadido la cantidad
                foreach (ArticuloHistorico item in AllArticulos.objHist)
                {
                    // Items with both quantity and boxes at zero are skipped. For unit items the
                    // quantity must be a multiple of Multiplo unless Multiplo is 0; with Multiplo
                    // 6, 12 passes and 10 fails (remainder 4). Only Cantidad is checked, not
                    // Cajas, and other purchase units are accepted as typed.
                    if (item.Cantidad == 0 && item.Cajas == 0)
                    {

                    }
                    else
                    {
                        //Si los articuilos son a unidad
                        //el multiplpo de bango o toldigos sea 0, añadimos cualquier cantidad
                        //si el multiplo es difernete de 0, hacemos la operación de la división del resto, de manera que el resto 0 representaria un
                        //multiplo correcto
                        if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                        {
                            if (item.Multiplo == 0)
                            {
                                //Al final añadimos todos los datos del respecto para el siguiente proceso
                                cont += 1;
                                ListaHistoricosViewModel.objArtHistList.Add(item);
                            }
                            else if ((item.Cantidad % item.Multiplo) == 0)
                            {
                                cont += 1;
                                ListaHistoricosViewModel.objArtHistList.Add(item);
                            }
                            else
                            {
                                // The first bad quantity discards everything collected so far and
                                // stops the loop, so no page opens. Since cont is then 0, the
                                // "nothing to add" alert also follows.
                                cont = 0;
                                ListaHistoricosViewModel.objArtHistList = null;
                                ListaHistoricosViewModel.objArtHistList = new ObservableCollection<ArticuloHistorico>();

                                await Application.Current.MainPage.DisplayAlert("La cantidad del articulo es incorrecta", "El articulo " + item.Desc + " tiene que ser multiplo de " + item.Multiplo.ToString(), "Aceptar");

                                break;
                            }


                        }
                        else
                        {
                            cont += 1;
                            ListaHistoricosViewModel.objArtHistList.Add(item);

                        }
                    }

                }
                //Valoramos el mensaje de error segun la cantiodad de articulo que verificamos por encima
                if (cont > 0)
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new ListaHistoricos());

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("No hay articulos para añadir", "No hay articulos a añadir al carrito, cambie las cantidades para que esten disponibles", "Aceptar");
                }

            });
        }

        //Añadimos el carro como pagina
        private void irCarro()
        {
            Application.Current.MainPage.Navigation.PushAsync(new Carrito());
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
