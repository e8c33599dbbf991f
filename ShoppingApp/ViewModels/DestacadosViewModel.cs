/*
 * Points OfertasViewModel's overridable list and scroll-position hooks at AllArticulos.objDest and
 * CarritoLista.LastItemDestacados, and adds static helpers that reload that list and check it
 * against the cart.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ModelsDORVIVIO.Models;
using ShoppingApp.Controls;
using Syncfusion.ListView.XForms;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Backs the featured products page: what OfertasViewModel does for objArt, for AllArticulos.objDest.
    /// </summary>
    class DestacadosViewModel : OfertasViewModel
    {
        public DestacadosViewModel(SfListView ListViewDestacados) : base(ListViewDestacados)
        {
        }

        protected override ObservableCollection<Articulos> Lista => AllArticulos.objDest;

        protected override double LastItem
        {
            get => CarritoLista.LastItemDestacados;
            set => CarritoLista.LastItemDestacados = value;
        }

        //Query destacados
        public static async Task getQueryDestacados()
        {
            // A null result keeps the previous objDest instead of overwriting it.
            AllArticulos.objDest = await getQueryArticulos("/api/ArticulosDestacados?id=") ?? AllArticulos.objDest;
        }

        /// <summary>
        /// Static 'new' hides the base's parameterless ComprobarCarrito, so
        /// OfertasViewModel.ComprobarCarrito() still runs the base one.
        /// </summary>
        public static new void ComprobarCarrito()
        {
            ComprobarCarrito(AllArticulos.objDest);
        }
    }
}
