using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.ListView.XForms;
using System;
using ModelsDORVIVIO.Models;
using System.Threading.Tasks;
using ShoppingApp.Controls;
using System.Net.Http;
using Newtonsoft.Json;
using ShoppingApp.Views;

namespace ShoppingApp.ViewModels
{
    public class CatalogoViewModel : INotifyPropertyChanged
    {
        //Creación de comandos
        public Command ainadirAlCarro { get; set; }
        public Command irAlCarro { get; set; }        
        /// <summary>
        /// Public backing field. Assigning it directly, like _hayItems and _hayNotItems, skips the
        /// change notification raised by the matching property.
        /// </summary>
        public string _cantCarrito { get; set; }

        public string cantCarrito
        {
            get
            {
                return _cantCarrito;
            }
            set
            {
                _cantCarrito = value;
                OnPropertyChanged("cantCarrito");
            }
        }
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
        /// <summary>
        /// Static, so the list from the last constructed view model is the one every instance and
        /// static helper disables and scrolls.
        /// </summary>
        public static SfListView ListViewCatalogo;
        public double articulo;
        public string nombre;
        public double precio;
        public double cant;
        public bool answer;

        public event PropertyChangedEventHandler PropertyChanged;
        
        public CatalogoViewModel(SfListView ListViewCatalogo)
        {
            CatalogoViewModel.ListViewCatalogo = ListViewCatalogo;
            CatalogoViewModel.ListViewCatalogo.IsEnabled = false;
            CatalogoViewModel.ListViewCatalogo.IsEnabled = true;
            //Asignación de comandos
            irAlCarro = new Command(irCarro);
            // The badge shows the number of cart lines, reference lines included, not the number
            // of units.
            cantCarrito = CarritoLista.carro.Count().ToString();
            OnPropertyChanged("cantCarrito");
            // With an empty catalogue cargarOfertas is skipped, so ItemsSource is not reassigned
            // here.
            if (AllArticulos.objCat.Count == 0)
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
                cargarOfertas();
            }
            CatalogoViewModel.ListViewCatalogo.IsEnabled = true;
            // Restores the row stored by irDetails before the detail page opened. A value of 0
            // skips the scroll, which is also the case when the first row was opened.
            if (CarritoLista.LastItemCatalogo != 0)
            {
                CatalogoViewModel.ListViewCatalogo.LayoutManager.ScrollToRowIndex((int)CarritoLista.LastItemCatalogo, true);
            }
        }
        /// <summary>
        /// Marks LblAinadido on every catalogue item that has a main line in the cart. Matching is
        /// by Articulo only, so a line in any format counts, and reference lines never mark an
        /// item.
        /// </summary>
        public static void ComprobarCarrito()
        {
            //Comprueba todos los productos del objeto con los que hay en el carrito y actualiza la lista de articulos
            foreach (Articulos item in AllArticulos.objCat)
            {
                if (CarritoLista.carro.Where(Carrito => Carrito.Articulo == item.Articulo
                && Carrito.isNotRef == false).Count() >= 1)
                {
                    item.LblAinadido = true;
                }
                else
                {
                    item.LblAinadido = false;
                }
                //Actualizamos siempre a 0 para que no se quede el valor del producto anterior puesto
                item.Cant = 0;
            }
        }
        /// <summary>
        /// Abrimos la pantalla de la informacion de producto, recibe el objeto enviado por el commandParameter
        /// </summary>
        /// <param name="obj">Objeto enviado en el commandParameter</param>
        private void irDetails(object obj)
        {
            //Donde fue pulsado
            ListViewCatalogo.IsEnabled = false;
            // The list stays disabled while the product query runs and is enabled again before the
            // detail page is pushed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Articulos aux = ((Articulos)obj);
                await ProductoDetailPageViewModel.getQueryProducto(aux.Articulo);
                ListViewCatalogo.IsEnabled = true;

                // The index is taken on the bound collection, so it matches the row scrolled to on
                // return. The as-cast gives null if ItemsSource is not an
                // ObservableCollection<Articulos>.
                CarritoLista.LastItemCatalogo = (ListViewCatalogo.ItemsSource as ObservableCollection<Articulos>).ToList().IndexOf(aux);

                await Application.Current.MainPage.Navigation.PushAsync(new ProductoDetailPage());
            });
        }
        /// <summary>
        /// Carga de las ofertas, carro y las propiedades necesarias para el control (SFComboBox)
        /// </summary>
        private void cargarOfertas()
        {
            // Runs first so LblAinadido reflects the cart before the items are rebound at the end.
            ComprobarCarrito();
            // El bucle se realiza por los items que han sido devueltos en el JSON
            foreach (Articulos item in AllArticulos.objCat)
            {
                //Se declara la funcion ainadirAlCarro con el comando addCarrito
                item.ainadirAlCarro = new Command(addCarritoForm);
                item.isSecCajas = false;
                item.isSecCant = false;
                if (IPClient.OcultarPrecios == true)
                {
                    item.hayPrecios = false;
                }
                else
                {
                    item.hayPrecios = true;
                }
                // Kilos items show Unidades as the second quantity, while Unidades and Bolsas show
                // Cajas. Any other unit keeps its previous names and quantities.
                if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                {
                    //Kilos
                    item.nombreUni = "Kilos";
                    item.nombreCajas = "Unidades";
                    item.Cajas = 0;
                    item.Cant = 0;
                }
                else if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                {
                    //Unidades
                    item.nombreUni = "Unidades";
                    item.nombreCajas = "Cajas";
                    item.Cajas = 0;
                    item.Cant = 0;
                }
                else if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                {
                    //Bolsas
                    item.nombreUni = "Bolsas";
                    item.nombreCajas = "Cajas";
                    item.Cajas = 0;
                    item.Cant = 0;
                }
                // The format picker appears only when formats are enabled and the item has more
                // than one format. A single format or a null list hides it.
                if (IPClient.VerFormatos == true)
                {
                    if (item.listFormatos != null)
                    {
                        if (item.listFormatos.Count > 1)
                        {
                            item.hayFormatos = true;
                        }
                        else
                        {
                            item.hayFormatos = false;
                        }

                    }
                    else
                    {
                        item.hayFormatos = false;
                    }
                }
                else
                {
                    item.hayFormatos = false;
                }

                //TapCommand para el Label "Mostrar detalles"
                item.TapCommand = new Command(irDetails);
                
            }

            // Clearing ItemsSource before assigning the same collection again makes the list
            // rebind. A bindable property set to the reference it already holds raises no change,
            // so the flags and commands just set on each item would not be redrawn.
            ListViewCatalogo.ItemsSource = null;
            ListViewCatalogo.ItemsSource = AllArticulos.objCat;
        }
        /// <summary>
        /// Función al añadir al carro, se ha creado una función por cada tipo de unidad de compra
        /// que posea un producto
        /// </summary>
        /// <param name="obj">objeto pasado por el command parameter</param>
        private void addCarritoForm(object obj)
        {
            //Declaración de variables, son necesarias precalcularlas en local para posteriormente crear la api. no hay tiempo
            //para hacer esta llamada ya que el producto se añade antes y provoca que no salgan los precios correctos
            double articulo = 0;
            double restarprecio = 0;
            double cant = 0;
            //Deshabilita el ListView para que el scroll no se mueva
            ListViewCatalogo.IsEnabled = false;
            //Declaramos un nuevo objeto y obtenemos el producto al que se le ha pulsado el botón "añadir al carro"
            Articulos articuloPulsado = (Articulos)obj;
            //Ha mediados de asignar el precio, se suman los valores que han sido calculados en el backend
            articulo = articuloPulsado.Articulo;
            // The cast requires Cantidad to hold a value.
            cant = (double)articuloPulsado.Cantidad;
            // Every path in this callback ends by setting ListViewCatalogo.IsEnabled back to true.
            // A new branch must do the same, or the list stays disabled after the tap.
            Device.BeginInvokeOnMainThread(async () =>
                {

                    // query is the main (non-reference) cart line for this article and format.
                    // query1 is a reference line whose ArticuloReferencia points at this article.
                    // Both are null when the article is not in the cart.
                    Articulos query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo
                                      && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                    Articulos query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo
                                      && Carrito.isNotRef == true).FirstOrDefault();
                    // Nothing is added unless Cantidad or Cajas is nonzero. This path only
                    // re-enables the list and leaves articuloPulsado.Cant as it is.
                    if (cant != 0 || articuloPulsado.Cajas != 0)
                    {
                        if (query != null && query.Articulo == articulo)
                        {
                            //Condición en la cual la unidad de compra siempre será 1
                            if (articuloPulsado.UnidadCompra == Articulos.UnidadesCompra.Peso)
                            {
                                // For Kilos, an exact duplicate needs both Cantidad and Cajas to
                                // match. A match on Cantidad alone still offers replacement.
                                if (query.Cantidad == cant)
                                {
                                    if (query.Cajas == articuloPulsado.Cajas)
                                    {
                                        await Application.Current.MainPage.DisplayAlert(
                                        "Articulo duplicado",
                                        "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                                        // Clearing Cant empties the row's input, so the next entry
                                        // starts from zero.
                                        articuloPulsado.Cant = 0;
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                        ListViewCatalogo.IsEnabled = true;
                                    }
                                    else
                                    {
                                        var reemplazar = await Application.Current.MainPage.DisplayAlert(
                                            "Articulo duplicado",
                                            "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                        if (reemplazar == true)
                                        {
                                            //Usado para controlar los disablebuttons en la pestaña carrito
                                            Articulos principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo
                                                                                && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                            var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo
                                                                                && Carrito.isNotRef == true).ToList();
                                            // principal matches the same filter as query, and referencias
                                            // holds every line that query1 is the first of.
                                            ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                            lineasBorradas.Add(principal);
                                            foreach (Articulos referencia in referencias)
                                            {
                                                lineasBorradas.Add(referencia);
                                            }
                                            //Eliminamos la linea del array, es necesario recorrer todos los items y posteriormente borrarlo en un foreach,
                                            //la eliminación directa con RemoveAt(index) no es posible en estos momentos.
                                            foreach (Articulos art in lineasBorradas)
                                            {
                                                CarritoLista.carro.Remove(art);
                                                //Restamos el precio total de cada linea, referencias incluidas
                                                restarprecio = restarprecio + (double)art.PrecioTotal;
                                            }
                                            //Restamos el precio calculado al Total de precio del CarritoLista.cs

                                            CarritoLista.Total -= restarprecio;

                                            // The replacement lines are rebuilt from the server
                                            // with current prices. The old lines are already gone,
                                            // so if nothing is re-added they are put back.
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
                                            articuloPulsado.Cant = 0;
                                            if (anadido)
                                            {
                                                // Only here, once replaced, does the old main line take the Cant of a reference
                                                // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                                if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                                {
                                                    query.Cant = query.Cant + query1.Cant;
                                                }
                                                await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                            }
                                            cantCarrito = CarritoLista.carro.Count().ToString();
                                            OnPropertyChanged("cantCarrito");
                                            ListViewCatalogo.IsEnabled = true;
                                        }
                                        else
                                        {
                                            articuloPulsado.Cant = 0;
                                            cantCarrito = CarritoLista.carro.Count().ToString();
                                            OnPropertyChanged("cantCarrito");
                                            ListViewCatalogo.IsEnabled = true;
                                        }
                                    }
                                }
                                else
                                {
                                    var reemplazar = await Application.Current.MainPage.DisplayAlert(
                                        "Articulo duplicado",
                                        "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    if (reemplazar == true)
                                    {
                                        //Usado para controlar los disablebuttons en la pestaña carrito
                                        Articulos principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo
                                                                            && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo
                                                                            && Carrito.isNotRef == true).ToList();
                                        ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias)
                                        {
                                            lineasBorradas.Add(referencia);
                                        }
                                        //Eliminamos la linea del array, es necesario recorrer todos los items y posteriormente borrarlo en un foreach,
                                        //la eliminación directa con RemoveAt(index) no es posible en estos momentos.
                                        foreach (Articulos art in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(art);
                                            //Restamos el precio total de cada linea, referencias incluidas
                                            restarprecio = restarprecio + (double)art.PrecioTotal;
                                        }
                                        //Restamos el precio calculado al Total de precio del CarritoLista.cs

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
                                        articuloPulsado.Cant = 0;
                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old main line take the Cant of a reference
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                        ListViewCatalogo.IsEnabled = true;
                                    }
                                    else
                                    {
                                        articuloPulsado.Cant = 0;
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                        ListViewCatalogo.IsEnabled = true;
                                    }
                                }
                            }
                            else
                            {
                                //Unidades de compra que no son estrictamente 1, son las restantes
                                //Comprobamos si la información nueva de la cantidad es igual a la cargada en el carrito
                                //y de esta forma por cada producto menor habrá un mensaje más descriptivo
                                if (query.Cantidad == cant)
                                {

                                    // Reached when Cantidad matches. For these units Cajas is not
                                    // compared, so a change only in Cajas is reported as a
                                    // duplicate.
                                    await Application.Current.MainPage.DisplayAlert(
                                    "Articulo duplicado",
                                    "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                                    articuloPulsado.Cant = 0;
                                    cantCarrito = CarritoLista.carro.Count().ToString();
                                    OnPropertyChanged("cantCarrito");
                                    ListViewCatalogo.IsEnabled = true;
                                }
                                else
                                {
                                    //Comprobación que indica reemplazar el producto por el anterior
                                    var reemplazar = await Application.Current.MainPage.DisplayAlert(
                                        "Articulo duplicado",
                                        "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                                    //Si es "Si": se procase a añadir el producto en el carrito, antes se ejecuta el query para poner a 0 la cantidad actual
                                    //y posteriormente es reemplazado. 
                                    if (reemplazar == true)
                                    {
                                        //Usado para controlar los disablebuttons en la pestaña carrito
                                        Articulos principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo
                                                                                && Carrito.formato == articuloPulsado.formato && Carrito.isNotRef == false).FirstOrDefault();
                                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo
                                                                                && Carrito.isNotRef == true).ToList();
                                        ObservableCollection<Articulos> lineasBorradas = new ObservableCollection<Articulos>();
                                        lineasBorradas.Add(principal);
                                        foreach (Articulos referencia in referencias)
                                        {
                                            lineasBorradas.Add(referencia);
                                        }
                                        //Eliminamos la linea del array, es necesario recorrer todos los items y posteriormente borrarlo en un foreach,
                                        //la eliminación directa con RemoveAt(index) no es posible en estos momentos.
                                        foreach (Articulos art in lineasBorradas)
                                        {
                                            CarritoLista.carro.Remove(art);
                                            //Restamos el precio total de cada linea, referencias incluidas
                                            restarprecio = restarprecio + (double)art.PrecioTotal;
                                        }
                                        //Restamos el precio calculado al Total de precio del CarritoLista.cs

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
                                        articuloPulsado.Cant = 0;
                                        if (anadido)
                                        {
                                            // Only here, once replaced, does the old main line take the Cant of a reference
                                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                                            {
                                                query.Cant = query.Cant + query1.Cant;
                                            }
                                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                                        }
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                        ListViewCatalogo.IsEnabled = true;
                                    }
                                    else
                                    {
                                        articuloPulsado.Cant = 0;
                                        cantCarrito = CarritoLista.carro.Count().ToString();
                                        OnPropertyChanged("cantCarrito");
                                        ListViewCatalogo.IsEnabled = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //Si el articulo no existe, se añade la linea normal
                            //Script backend y añade al carro
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                bool anadido = await getArticuloCarritoQuery(articuloPulsado);
                                articuloPulsado.Cant = 0;
                                if (anadido)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha añadido correctamente", "Vale");
                                }
                                cantCarrito = CarritoLista.carro.Count().ToString();
                                OnPropertyChanged("cantCarrito");
                                ListViewCatalogo.IsEnabled = true;
                            });
                        }
                    }
                    else
                    {
                        ListViewCatalogo.IsEnabled = true;
                    }
                });

        }
        /// <summary>
        /// Función que trata las propiedades al respecto del producto y lo añade a una colección
        /// </summary>
        /// <param name="a">Objeto Articulo</param>
        /// <returns>Whether the lines were added</returns>
        public static async Task<bool> getArticuloCarritoQuery(Articulos a)
        {
            int cont = 0;
            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                //Producto referencia
                // Cantidad is sent with any decimal comma turned into a dot, so 2,5 becomes 2.5.
                // Cajas is appended as its ToString gives it.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + a.Articulo +
               "&codCliente=" + ActiveUser.user.Codigo +
               "&cantUnidades=" + a.Cantidad.ToString().Replace(',', '.') +
               "&cantCajas=" + a.Cajas);
                if (response.IsSuccessStatusCode)
                {
                    ObservableCollection<Articulos> objCatRef = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(
                        await response.Content.ReadAsStringAsync());
                    if (objCatRef.Count() != 0)
                    {
                        foreach (Articulos item in objCatRef)
                        {
                            // cont counts every returned line, including lines skipped below for a
                            // zero price. Only the first line of the response can become the main
                            // line (isRef true, isNotRef false), and every later line becomes a
                            // reference line. If the first line has Precio 0 it is dropped, and no
                            // main line is added for this call.
                            cont += 1;
                            item.isAPI = true;
                            try
                            {
                                // Lines with Precio 0 never reach the cart.
                                if (item.Precio != 0)
                                {
                                    //En caso que solo sea 1 producto, la referencia será la linea que será eliminada posteriormente
                                    //Normal : Linea boolean set in true
                                    //Ref : Linea boolean set in false
                                    //Linea muestra : Linea que se mostrará utilizano las propiedaes de Normal

                                    //Este if agrega la canitdad del producto al que tenga la propiedad "Cant" lleno o en caso
                                    //de tener la propiedad cant vacia y tener cajas llenas establecera el valor de "Cajas"


                                    if (cont == 1)
                                    {
                                        //Si el producto no es el Articulo referencia el cual contiene los precios y la referencia a
                                        //la unidad de compra se realizará lo siguiente, en caso tener producto referencia será omitido
                                        if (a.Cant != null && a.Cant != 0 && a.Cajas != null && a.Cajas != 0)
                                        {
                                            // When both Cant and Cajas are filled, only Cant is
                                            // copied. Cajas is copied only when Cant is empty, and
                                            // Cant alone when Cajas is empty. For example, Cant 3
                                            // and Cajas 2 give a line with Cant 3 and no Cajas
                                            // taken from the item.
                                            item.Cant = a.Cant;
                                        }
                                        else
                                        {
                                            if (a.Cant == 0 || a.Cant == null)
                                            {
                                                item.Cajas = a.Cajas;
                                            }
                                            else
                                            {
                                                if (a.Cajas == 0 || a.Cajas == null)
                                                {
                                                    item.Cant = a.Cant;
                                                }
                                            }
                                        }
                                        if (IPClient.VerFormatos == true)
                                        {
                                            item.formato = a.formato;
                                        }
                                        else
                                        {
                                            item.formato = null;
                                        }
                                        // The unit flags here follow the returned line's
                                        // UnidadCompra.
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                                        {
                                            item.bolsas = true;
                                        }
                                        //El enum declarado en Articulos.cs
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                        {
                                            //Este if nos indicará el sigguiente label "+- 1 unidad"
                                            if (item.Cantidad == 0 || item.Cantidad == null)
                                            {
                                                // For Kilos, unidadesC is set when the returned line
                                                // has no Cantidad, and kilos when it has no Cajas.
                                                // When both are filled, neither flag is set.
                                                item.unidadesC = true;
                                            }
                                            else if (item.Cajas == 0 || item.Cajas == null)
                                            {
                                                item.kilos = true;
                                            }
                                        }
                                        if (item.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                                        {
                                            item.normal = true;
                                        }
                                        item.isRef = true;
                                        item.isNotRef = false;
                                        item.formato = a.formato;
                                        //Suma de el precio total en el carrito, utilizado en la vista del carrito
                                        CarritoLista.Total += (double)item.Precio * (double)a.Cantidad;
                                        item.PrecioTotal = (double)item.Precio * (double)a.Cantidad;
                                    }
                                    else
                                    {
                                        // Reference lines always get normal, whatever their unit.
                                        item.normal = true;
                                        item.isRef = false;
                                        item.isNotRef = true;
                                        //Si la linea es una referencia y además no contiene precio, el asigna 0 como precio total, en caso contrario
                                        //se establece el precio total.
                                        if (item.Precio == 0)
                                        {
                                            item.PrecioTotal = 0;
                                        }
                                        else
                                        {
                                            // Priced reference lines add to Total the same way,
                                            // using the tapped item's Cantidad.
                                            CarritoLista.Total += (double)item.Precio * (double)a.Cantidad;
                                            item.PrecioTotal = (double)item.Precio * (double)a.Cantidad;
                                        }
                                    }
                                    //Se establece cant en true para que se tenga que realizar en la vista del carritow el binding
                                    item.isCant = true;
                                    //Añadimos el objeto al observable colection para la carga en la ventana carro
                                    CarritoLista.carro.Add(item);
                                }
                            }
                            catch (NullReferenceException n) { await Application.Current.MainPage.DisplayAlert("Info", n.Message + "----" + n.StackTrace, "Vale"); }
                        }
                    }
                    else
                    {
                        // An empty response falls back to the plain article lookup, which adds one
                        // main line.
                        return await getQueryProductoCarrito(a);
                    }
                }
                else
                {
                    // A non-success status takes the same fallback.
                    return await getQueryProductoCarrito(a);
                }
            }
            catch (Exception ex)
            {
                // Any other failure shows the message and stack trace and adds nothing further.
                // Lines already added before the failure stay in the cart and in Total.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Función que ejecuta la API del SqlServer ArticuloController( me retorna un producto en json)
        /// </summary>
        /// <param name="aux">Producto que se añade al carrito</param>
        /// <returns>Whether the line was added</returns>
        public static async Task<bool> getQueryProductoCarrito(Articulos aux)
        {
            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo.ToString() +
                "&codClient=" + ActiveUser.user.Codigo);
                if (response.IsSuccessStatusCode)
                {
                    Articulos query = JsonConvert.DeserializeObject<Articulos>(
                        await response.Content.ReadAsStringAsync());
                    query.isAPI = true;
                    query.isRef = true;
                    query.isNotRef = false;
                    // The single line from this lookup is always the main line. Total grows by
                    // Precio × the tapped item's Cantidad, e.g. 1.5 × 3 = 4.5.
                    CarritoLista.Total += (double)query.Precio * (double)aux.Cantidad;
                    query.PrecioTotal = (double)query.Precio * (double)aux.Cantidad;
                    query.isCant = true;
                    if (IPClient.VerFormatos == true)
                    {
                        query.formato = aux.formato;
                    }
                    else
                    {
                        query.formato = null;
                    }
                    // Unlike getArticuloCarritoQuery, the unit flags here follow the tapped
                    // catalogue item's UnidadCompra and quantities, not the returned line's.
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                    {
                        query.bolsas = true;
                    }
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Peso)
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
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                    {
                        query.normal = true;
                    }
                    // Same Cant/Cajas rule as in getArticuloCarritoQuery: both filled copies only
                    // Cant.
                    if (aux.Cant != null && aux.Cant != 0 && aux.Cajas != null && aux.Cajas != 0)
                    {
                        query.Cant = aux.Cant;
                    }
                    else
                    {
                        if (aux.Cant == 0 || aux.Cant == null)
                        {
                            query.Cajas = aux.Cajas;
                        }
                        else
                        {
                            if (aux.Cajas == 0 || aux.Cajas == null)
                            {
                                query.Cant = aux.Cant;
                            }
                        }
                    }
                    //Añadimos el objeto al observable colection para la carga en la ventana carro
                    CarritoLista.carro.Add(query);
                    return true;
                }
                else
                {
                    // On a non-success status the cart is left unchanged.
                    await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
                }
            }
            catch (NullReferenceException n) { await Application.Current.MainPage.DisplayAlert("Info", n.Message + "----" + n.StackTrace, "Vale"); }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            return false;
        }
        //Ir a la página carro
        private void irCarro()
        {
            Application.Current.MainPage.Navigation.PushAsync(new Views.Carrito());
        }
        //Notificador del PropertyChanged, en los Setters de las variables (hay que tener en cuenta
        //que hay que llamarlo en concreto en cada Setter de cada variable el cual pasa
        //como parametro el nombre de la llamada OnPropertyChanged("articulo"), si de otra forma,
        //no se llama el binding no engloba a la propriedad.
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
