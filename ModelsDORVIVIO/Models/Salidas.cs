/*
 * Holds the Salida, Fecha, Cliente and CantArt values of a record, with an irArt command, for data
 * binding. All are plain auto-properties, so PropertyChanged fires only through
 * NotifyPropertyChanged or OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    public class Salidas : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public double? Salida { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset Fecha reads as DateTime.MinValue.
        /// </summary>
        public DateTime Fecha { get; set; }
        public double? Cliente { get; set; }
        public double? CantArt { get; set; }
        public Command irArt { get; set; }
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
