/*
 * Holds the Entrada, Proveedor, Numero, Fecha, Almacen and Temperatura values of a record for data
 * binding. All are plain auto-properties, so assigning one raises nothing; PropertyChanged fires
 * only when a caller invokes NotifyPropertyChanged or OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    public class Entradas : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public double? Entrada { get; set; }
        public double? Proveedor { get; set; }
        public double? Numero { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset Fecha reads as DateTime.MinValue.
        /// </summary>
        public DateTime Fecha { get; set; }
        public string Almacen { get; set; }
        public double? Temperatura { get; set; }
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChanged(string propertyName)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}
