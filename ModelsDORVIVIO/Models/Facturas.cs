using System;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// Invoice row; PDF is the file name of its document.
    /// </summary>
    public class Facturas
    {
        public DateTime Fecha { get; set; }
        public string FechaFormat { get; set; }
        public string PDF { get; set; }
        public Command verFacturas { get; set; }
    }
}
