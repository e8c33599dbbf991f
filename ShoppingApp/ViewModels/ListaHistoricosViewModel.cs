/*
 * Shows the lines of a past order in an SfListView and copies them into the shared cart,
 * CarritoLista.carro, with each add or removal applying the same amount to CarritoLista.Total. The
 * constructor binds the add command and fills the list, giving each history line its quantity text
 * and a tap command that removes it. Adding passes every history line to addCarritoForm, which
 * compares it with the cart's main line for the same article and format, asks before replacing one
 * whose quantity differs, and otherwise adds it. Adding tries the offer endpoint first, which can
 * return a main line plus offer lines, and falls back to the single-article endpoint.
 * objArtHistList is static and must be filled before the view model is built.
 */
using ModelsDORVIVIO.Models;
using Newtonsoft.Json;
using ShoppingApp.Controls;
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

namespace ShoppingApp.ViewModels
{
    class ListaHistoricosViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Static, so every instance shares it. The constructor enumerates it, so it must be
        /// assigned before one is created. borrarLinea removes items from it, and the add command
        /// walks whatever remains.
        /// </summary>
        public static ObservableCollection<ArticuloHistorico> objArtHistList { get; set; }
        public SfListView listViewHistoricos { get; set; }

        /// <summary>
        /// Bound from the view; running it calls addCarrito with every line still in
        /// objArtHistList.
        /// </summary>
        public Command ainadirAlCarro { get; set; }

        public ListaHistoricosViewModel(SfListView listViewHistoricos)
        {
            // Must be set before cargarList, which assigns the list's ItemsSource.
            this.listViewHistoricos = listViewHistoricos;
            ainadirAlCarro = new Command(addCarrito);
            cargarList();
        }

        /// <summary>
        /// Runs on the main thread because it shows dialogs and navigates. Once every history line
        /// has been handed to addCarritoForm, it closes the modal page and shows a success message.
        /// </summary>
        private void addCarrito()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                foreach (ArticuloHistorico historico in objArtHistList)
                {
                        // addCarritoForm returns void and queues its own work to the main thread,
                        // so this loop does not wait for any line to reach the cart. The modal is
                        // popped and the success message shown without waiting for the additions,
                        // their prompts or their errors.
                        addCarritoForm(historico);
                }

                await Application.Current.MainPage.Navigation.PopModalAsync();

                HistoricosViewModel.ComprobarCarrito();
                await Application.Current.MainPage.DisplayAlert("Articulos añadidos", "Articulos añadidos satisfactoriamente al carrito", "Aceptar");
            });
            
        }

        /// <summary>
        /// Rebuilds the display text of every history line and rebinds the list. It is called again
        /// after each cart change, so the text and tap commands are rewritten each time.
        /// </summary>
        private void cargarList()
        {
            foreach (ArticuloHistorico article in objArtHistList)
            {
                // Tapping a row passes the row's item to borrarLinea, which takes it out of the
                // list and so out of the next add.
                article.TapCommand = new Command(borrarLinea);

                // The purchase unit decides what each text shows. Bolsas shows Bolsas and Cajas,
                // Unidades shows Cantidad as units plus Cajas, and Peso shows Cantidad as kilos. A
                // unit matching none of the three keeps its previous text.
                if (article.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                {
                    // Math.Round keeps two decimals, so a Bolsas value of 2.456 shows as 2.46,
                    // written with the current culture's decimal mark.
                    article.StringUnidades = Math.Round(article.Bolsas.Value, 2) + " Bolsas";
                    article.StringCajas = Math.Round(article.Cajas.Value, 2) + " Cajas";
                }
                else if (article.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                {
                    article.StringUnidades = Math.Round(article.Cantidad.Value, 2) + " Unidades";
                    article.StringCajas = Math.Round(article.Cajas.Value, 2) + " Cajas";
                }
                else if (article.UnidadCompra == Articulos.UnidadesCompra.Peso)
                {
                    article.StringUnidades = Math.Round(article.Cantidad.Value, 2) + " Kilos";
                    // For weight-sold articles the Cajas figure is labelled as units rather than
                    // boxes.
                    article.StringCajas = Math.Round(article.Cajas.Value, 2) + " Unidades";
                }
            }

            // Assigning the ObservableCollection lets later removals through borrarLinea update
            // the list without another call here.
            listViewHistoricos.ItemsSource = objArtHistList;
        }
        private void borrarLinea(object obj)
        {
            var article = (ArticuloHistorico)obj;
            // Removal from the ObservableCollection is what refreshes the bound SfListView.
            objArtHistList.Remove(article);
        }

        /// <summary>
        /// Adds one history line to the cart, or offers to replace the cart's existing main line
        /// for the same article and format. The work is queued to the main thread and this method
        /// returns before it runs.
        /// </summary>
        private void addCarritoForm(object obj)
        {
            double articulo = 0;
            ArticuloHistorico articuloPulsado = (ArticuloHistorico)obj;
            articulo = articuloPulsado.Articulo;

            double cant = 0;


            // Captured before the queued work runs, so the duplicate check compares against the
            // Cantidad read at this moment.
            cant = (double)articuloPulsado.Cantidad;


            // Shared with the local reemplazarArticulo, which accumulates into it the amount taken
            // off the cart so the same amount can be put back.
            double restarprecio = 0;


            //sumar al carrito el articulo o sobreescribir si se repite articulo y formato
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The main line already in the cart for this article and format. Offer lines are
                // excluded by the isNotRef test.
                var query = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && !Carrito.isNotRef).FirstOrDefault();
                // The first offer line whose ArticuloReferencia points at this article, whatever
                // its format.
                var query1 = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef).FirstOrDefault();

                async Task reemplazarArticulo()
                {
                    // Nothing is removed unless the user confirms. Answering No only resets Cant.
                    bool reemplazar = await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "Desea reemplazar el valor nuevo por el anterior?", "Si", "No");
                    if (reemplazar == true)
                    {
                        // Looked up again after the dialog, so the lines removed are the ones in
                        // the cart when the user answers. All offer lines of the article are
                        // collected, not only the first.
                        var principal = CarritoLista.carro.Where(Carrito => Carrito.Articulo == articulo && Carrito.formato == articuloPulsado.formato && !Carrito.isNotRef).FirstOrDefault();
                        var referencias = CarritoLista.carro.Where(Carrito => Carrito.ArticuloReferencia == articulo && Carrito.isNotRef).ToList();

                        // Keeps the main line and its offer lines together so the same objects can
                        // be restored if the new add fails.
                        var lineasBorradas = new ObservableCollection<Articulos> { principal };

                        foreach (Articulos referencia in referencias) lineasBorradas.Add(referencia);

                        foreach (Articulos el in lineasBorradas)
                        {
                            CarritoLista.carro.Remove(el);
                            // Each line, offer lines too, takes the PrecioTotal it added off
                            // CarritoLista.Total.
                            restarprecio = restarprecio + (double)el.PrecioTotal;
                        }
                        // Example: a main line with PrecioTotal 7 and one offer line with 3 lower
                        // Total by 10.
                        CarritoLista.Total -= restarprecio;

                        // Either helper returns false on failure, after it has shown its own
                        // message.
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
                        // Rewrites the display text of the history lines after the cart changed.
                        cargarList();

                        // articuloPulsado.Cant is reset so the same history line is not reused with
                        // its old quantity.
                        articuloPulsado.Cant = 0;

                        if (anadido)
                        {
                            // Only here, once replaced, does the old main line take the Cant of an offer
                            // line of the same article, so a tap that replaces nothing leaves the cart as it is.
                            if (query1 != null && query != null && query.Articulo == query1.Articulo)
                            {
                                query.Cant = query.Cant + query1.Cant;
                            }
                            await Application.Current.MainPage.DisplayAlert("Info", "El articulo se ha sobrescrito correctamente", "Vale");
                        }
                    }
                    else
                    {
                        articuloPulsado.Cant = 0;
                    }
                }

                // Lines with neither quantity nor boxes are skipped without any message. A null
                // Cajas does not equal 0, so Cantidad 0 with Cajas null still goes on.
                if (cant == 0 && articuloPulsado.Cajas == 0)
                {
                    return;
                }

                // A repeated article is offered for replacement only when its quantity differs.
                // Identical lines are rejected, and articuloPulsado.Cant is reset either way.
                if (query != null && query.Articulo == articulo)
                {
                    // For weight-sold articles a differing box count alone also counts as a
                    // change. For example, Cantidad 2 against 2 with Cajas 1 against 3 still
                    // offers replacement.
                    if (articuloPulsado.UnidadCompra == Articulos.UnidadesCompra.Peso)
                    {
                        if (query.Cantidad != cant)
                        {
                            await reemplazarArticulo();
                        }
                        else if (query.Cajas != articuloPulsado.Cajas)
                        {
                            await reemplazarArticulo();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                            articuloPulsado.Cant = 0;
                        }
                    }
                    else
                    {
                        // Other units compare only Cantidad. Equal Cantidad is reported as a
                        // duplicate even if Cajas differ.
                        if (query.Cantidad != cant)
                        {
                            await reemplazarArticulo();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Articulo duplicado", "La cantidad de la linea intoducida y la que intenta introducir son iguales. Cambiela si desea modificar la linea.", "Vale");
                            articuloPulsado.Cant = 0;
                        }
                    }
                }
                else
                {
                    // No matching main line exists, so the line is added directly without asking.
                    // The result is not checked, and Cant is reset whether or not the add
                    // succeeded.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await getArticuloCarritoQuery(articuloPulsado);
                        cargarList();

                        articuloPulsado.Cant = 0;
                    });
                }
            });

            
        }



        /// <summary>
        /// Asks the offer endpoint for the article and its offer or pack lines. Falls back to the
        /// plain article endpoint when the call fails or returns an empty list. Returns whether the
        /// lines were added.
        /// </summary>
        public static async Task<bool> getArticuloCarritoQuery(ArticuloHistorico a)
        {
            // Counts every element returned, including ones later skipped. Only the element with
            // count 1 becomes the main line.
            int cont = 0;

            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(IPClient.IP);
                // A history Cantidad shown with a comma decimal is sent with a dot, so 1,5 goes
                // out as 1.5. Cajas is sent without that change.
                HttpResponseMessage response = await
                    client.GetAsync(IPClient.Ruta + "/api/ArtiOferta?idArticulo=" + a.Articulo
                        + "&codCliente=" + ActiveUser.user.Codigo
                        + "&cantUnidades=" + a.Cantidad.ToString().Replace(',', '.')
                        + "&cantCajas=" + a.Cajas
                        );

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    ObservableCollection<Articulos> articulos = JsonConvert.DeserializeObject<ObservableCollection<Articulos>>(json);

                    // An empty reply is treated like a failed call and goes to the single-article
                    // endpoint.
                    if (articulos.Count() != 0)
                    {
                        foreach (var article in articulos)
                        {
                            // Because the count rises before the price check, a zero-price first
                            // element is skipped, and no later element is treated as the main
                            // line.
                            cont++;
                            article.isAPI = true;
                            try
                            {
                                // Elements with Precio 0 are never added to the cart.
                                if (article.Precio!=0)
                                {
                                    if (cont == 1)
                                    {
                                        // The history Cant is copied when it is set. Only when
                                        // Cant is 0 or null does the line take the history Cajas
                                        // instead.
                                        if (a.Cant != 0 && a.Cant != null && a.Cajas != 0 && a.Cajas != null)
                                        {
                                            article.Cant = a.Cant;

                                        }
                                        else if (a.Cant == 0 || a.Cant == null)
                                        {
                                            article.Cajas = a.Cajas;
                                        }
                                        else
                                        {
                                            article.Cant = a.Cant;
                                        }

                                        // This choice is overwritten further down, where formato
                                        // is set to the history line's format in either case.
                                        if (IPClient.VerFormatos)
                                        {
                                            article.formato = a.formato;
                                        }
                                        else
                                        {
                                            article.formato = null;
                                        }

                                        // The unit flags come from the returned article. Peso
                                        // becomes kilos only with a quantity and no boxes, becomes
                                        // unidadesC with no quantity, and otherwise sets neither
                                        // flag.
                                        if (article.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                                        {
                                            article.bolsas = true;
                                        }
                                        if (article.UnidadCompra == Articulos.UnidadesCompra.Peso)
                                        {
                                            if (article.Cantidad != null && article.Cantidad != 0)
                                            {
                                                if (article.Cajas == null || article.Cajas == 0)
                                                {
                                                    article.kilos = true;
                                                }
                                            }
                                            else article.unidadesC = true;
                                        }
                                        if (article.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                                        {
                                            article.normal = true;
                                        }


                                        // Marks the main line. addCarritoForm finds main lines by
                                        // isNotRef being false and offer lines by it being true.
                                        article.isRef = true;
                                        article.isNotRef = false;

                                        article.formato = a.formato;


                                        // Price times the history Cantidad. Precio 3.5 and
                                        // Cantidad 2 add 7 both to Total and to PrecioTotal, so
                                        // removal can subtract it exactly.
                                        CarritoLista.Total += (double)article.Precio * (double)a.Cantidad;
                                        article.PrecioTotal = (double)article.Precio * (double)a.Cantidad;
                                    }
                                    else
                                    {
                                        // Every element after the first is stored as an offer
                                        // line, priced with the same history Cantidad as the main
                                        // line.
                                        article.normal = true;

                                        article.isRef = false;
                                        article.isNotRef = true;

                                        if ((article.Precio) == 0)
                                        {
                                            article.PrecioTotal = 0;
                                        }
                                        else
                                        {
                                            CarritoLista.Total += (double)article.Precio * (double)a.Cantidad;
                                            article.PrecioTotal = (double)article.Precio * (double)a.Cantidad;
                                        }
                                    }

                                    article.isCant = true;

                                    // Only lines with a non-zero price reach the cart.
                                    CarritoLista.carro.Add(article);
                                }
                            }
                            catch (NullReferenceException ex)
                            {
                                // A NullReferenceException while building one element is shown,
                                // and the loop goes on with the rest.
                                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
                            }
                        }
                    }
                    else
                    {
                        // The fallback's result becomes this method's result.
                        return await getQueryProductoCarrito(a);
                    }
                }
                else
                {
                    return await getQueryProductoCarrito(a);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including a network error or a bad reply, is shown, and
                // nothing more is added. Lines already added in the loop stay in the cart.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace , "Vale");
                return false;
            }
            // Returns true once the list is processed, even when every element was skipped for a
            // zero price.
            return true;
        }

        /// <summary>
        /// Adds the article as a single main line with no offer lines. The total is Precio ×
        /// aux.Cantidad. Returns whether it was added.
        /// </summary>
        public static async Task<bool> getQueryProductoCarrito(ArticuloHistorico aux)
        {
            try
            {
                // Each call builds its own HttpClient on IPClient.IP, as the offer call does.
                var client = new HttpClient()
                {
                    BaseAddress = new Uri(IPClient.IP)
                };

                // The reply is read as a single article rather than a list.
                HttpResponseMessage response = await client.GetAsync(IPClient.Ruta + "/api/Articulo?idArticulo=" + aux.Articulo.ToString()
                    + "&codClient="+ActiveUser.user.Codigo);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    // A null deserialisation result throws NullReferenceException on the next
                    // line, which the first catch shows with its stack trace.
                    Articulos query = JsonConvert.DeserializeObject<Articulos>(json);

                    query.isAPI = true;


                    query.isRef = true;
                    query.isNotRef = false;

                    // Same rule as the main line from the offer endpoint: Total and PrecioTotal
                    // both get Precio times the history Cantidad.
                    CarritoLista.Total += (double)query.Precio * (double)aux.Cantidad;
                    query.PrecioTotal = (double)query.Precio * (double)aux.Cantidad;

                    query.isCant = true;

                    if (IPClient.VerFormatos)
                    {
                        query.formato = aux.formato;
                    }
                    else
                    {
                        query.formato = null;
                    }

                    // Here the unit flags come from the history line, not from the returned
                    // article.
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                    {
                        query.bolsas = true;
                    }
                    // Unlike the offer path, a weight line with any non-zero Cantidad is marked
                    // kilos even when it also has boxes.
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Peso)
                    {
                        if (aux.Cantidad != null && aux.Cantidad != 0)
                        {
                            query.kilos = true;
                        }
                        else query.unidadesC = true;
                    }
                    if (aux.UnidadCompra == Articulos.UnidadesCompra.Unidades)
                    {
                        query.normal = true;
                    }

                    // A non-zero Cant wins. Otherwise the history Cajas is used.
                    if(aux.Cant != null && aux.Cant != 0)
                    {
                        query.Cant = aux.Cant;
                    }
                    else query.Cajas = aux.Cajas;

                    // The line is added only after Total has been raised, so the two stay in step.
                    CarritoLista.carro.Add(query);
                    return true;

                }
                else await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            catch (NullReferenceException ex)
            {
                // Shown with its stack trace. Other exceptions get the generic load-error message.
                await Application.Current.MainPage.DisplayAlert("Info", ex.Message + "----" + ex.StackTrace, "Vale");
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Info", "Error en la carga de los articulos", "Vale");
            }
            // Reached after a non-success status or any caught exception. Nothing is added to the
            // cart in either case.
            return false;
        }


        #region NotifyProperties

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local so the null check and the call use the same
            // invocation list.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
