using System;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// Order header. Estado is "Pendiente" until the sales rep marks the order managed.
    /// </summary>
    public class Pedido
    {
        public double NroPed { get; set; }
        public DateTime Fecha { get; set; }
        public string FechaFormat { get; set; }
        public double? Total { get; set; }
        public string Estado { get; set; }
        public Command verPedido { get; set; }
    }
}
