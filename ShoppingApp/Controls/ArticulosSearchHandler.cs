/*
 * Search box over the article lists held in AllArticulos. Each query filters a list chosen by
 * IPClient flags, and a picked result opens a catalogue, family or product page according to its
 * ClaveSearch.
 */
using ModelsDORVIVIO.Models;
using ShoppingApp.ViewModels;
using ShoppingApp.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ShoppingApp.Controls
{
    public class ArticulosSearchHandler : SearchHandler
    {
        public IList<Articulos> articulo { get; set; }

        protected override void OnQueryChanged(string oldValue, string newValue)
        {
            base.OnQueryChanged(oldValue, newValue);

            //Comprobar tablet y buscador general
            if (IPClient.BuscadorGeneral)
            {
                //Retornar todos los productos
                if (AllArticulos.notLimit)
                {
                    // With BuscadorGeneral on, notLimit picks objSearch; otherwise objSearchAll is
                    // searched.
                    articulo = AllArticulos.objSearch;
                }
                //Retornar todos los productos Tablet
                else
                {
                    articulo = AllArticulos.objSearchAll; //Todos los productos si
                }
                
            }
            else
            {
                // With BuscadorGeneral off, notLimit is ignored.
                articulo = AllArticulos.objSearch;
            }

            if (string.IsNullOrWhiteSpace(newValue))
            {
                // A blank or whitespace query clears the suggestions instead of listing
                // everything.
                ItemsSource = null;

            }
            else
            {

                // Case-insensitive substring match on Nombre: query "pan" matches "Pan Integral".
                ItemsSource = articulo.Where(producto => producto.Nombre.ToLower().Contains(newValue.ToLower())).ToList();

                foreach (Articulos producto in ItemsSource)
                {
                    // Blank Imagen strings are set to null on the shared Articulos objects
                    // themselves, so the change also shows in the source list.
                    if (producto.Imagen == "")
                    {
                        producto.Imagen = null;
                    }
                }
                

            }
        }

        protected override async void OnItemSelected(object item)
        {
            base.OnItemSelected(item);
            await Task.Delay(250);
            Articulos seleccionado = (Articulos)item;

            // ClaveSearch "s" means catalogue and "g" gran familia, with Articulo cast to int as
            // their id; any other value opens product detail.
            if (seleccionado.ClaveSearch == "s") //Cat
            {
                //Select Catalogo
                var resul = await FamiliaViewModel.getQueryCatalogo((int)seleccionado.Articulo);

                // The catalogue page is pushed only when the query returns true.
                if (resul)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new Views.Catalogo());
                }
            }
            else if(seleccionado.ClaveSearch == "g")
            {
                //Granfam
                await FamiliaViewModel.getQueryFamiliaNum((int)seleccionado.Articulo);
                Familia.granfam = true;
                await Application.Current.MainPage.Navigation.PushAsync(new Familia());
            }
            //Producto Detail
            else
            {
                await ProductoDetailPageViewModel.getQueryProducto(seleccionado.Articulo); //Select Producto

                await Shell.Current.Navigation.PushAsync(new ProductoDetailPage());
            }

        }
    }
}
