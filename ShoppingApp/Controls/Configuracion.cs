using System.Collections.Generic;
using ModelsDORVIVIO.Models;

namespace ShoppingApp.Controls
{
    /// <summary>
    /// App-wide feature switches, shared by every page.
    /// </summary>
    public static class Configuracion
    {
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public static List<Pais> listaPaises { get; set; }


        /// <summary>
        /// Modifica las cantidades de los artículos
        /// </summary>
        public static bool unidadesEditables = true;


        /// <summary>
        /// Mostrar fecha fin de compra
        /// </summary>
        public static bool fechaFinCompra = true;

        /// <summary>
        /// Mostrar codigos de producto en FrameListViewRow
        /// </summary>
        public static bool CodigoEnProducto = false;

    }
}
