/*
 * Static cart state shared across screens: the cart lines, a list of CarritoViewModel.ArtiIva
 * entries, two totals and the last slider item of four kinds.
 */
using System.Collections.ObjectModel;
using ModelsDORVIVIO.Models;
using ShoppingApp.ViewModels;

namespace ShoppingApp.Controls
{
    class CarritoLista
    {

        public static ObservableCollection<Articulos> carro = new ObservableCollection<Articulos>();
        public static ObservableCollection<CarritoViewModel.ArtiIva> carroIva = new ObservableCollection<CarritoViewModel.ArtiIva>();
        /// <summary>
        /// Total and TotalIva are plain settable values; nothing here recomputes them when carro
        /// changes.
        /// </summary>
        public static double Total { get; set; }
        public static double TotalIva { get; set; }

        //Última oferta para slider
        public static double LastItemOferta { get; set; }

        //Último catálogo para slider
        public static double LastItemCatalogo { get; set; }
        //Última novedad para slider
        public static double LastItemNovedades { get; set; }
        //Último destacado para slider
        public static double LastItemDestacados { get; set; }
    }
}
