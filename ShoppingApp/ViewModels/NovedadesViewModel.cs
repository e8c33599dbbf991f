/*
 * Reuses OfertasViewModel for new products by overriding Lista and LastItem to read and write
 * AllArticulos.objNov and CarritoLista.LastItemNovedades, with static helpers to reload and
 * cart-check that list.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ModelsDORVIVIO.Models;
using ShoppingApp.Controls;
using Syncfusion.ListView.XForms;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Backs the new products page: what OfertasViewModel does for objArt, for AllArticulos.objNov.
    /// </summary>
    class NovedadesViewModel : OfertasViewModel
    {
        public NovedadesViewModel(SfListView ListViewNovedades) : base(ListViewNovedades)
        {
        }

        protected override ObservableCollection<Articulos> Lista => AllArticulos.objNov;

        protected override double LastItem
        {
            get => CarritoLista.LastItemNovedades;
            set => CarritoLista.LastItemNovedades = value;
        }

        //Query novedades
        public static async Task getQueryNovedades()
        {
            // When getQueryArticulos returns null, objNov keeps its old contents.
            AllArticulos.objNov = await getQueryArticulos("/api/ArticulosNovedades?id=") ?? AllArticulos.objNov;
        }

        /// <summary>
        /// Hides the base's static method; calls made through OfertasViewModel reach the base
        /// version instead.
        /// </summary>
        public static new void ComprobarCarrito()
        {
            ComprobarCarrito(AllArticulos.objNov);
        }
    }
}
