/*
 * Holds a family entry's Familia number, Texto, TextoWeb and verProductos command for data
 * binding. Those four are plain properties that raise nothing when changed, while the two flags
 * below raise PropertyChanged from their setters.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    public class Familias : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int Familia { get; set; }
        public string Texto { get; set; }
        public string TextoWeb { get; set; }
        public Command verProductos { get; set; }

        //Para la lectura en blanco
        public bool _hayGranFamilias { get; set; }
        /// <summary>
        /// hayGranFamilias and hayNotGranFamilias are stored separately, so setting one does not
        /// change the other, and nothing here keeps them opposite.
        /// </summary>
        public bool hayGranFamilias
        {
            get
            {
                return _hayGranFamilias;
            }
            set
            {
                _hayGranFamilias = value;
                OnPropertyChanged("hayGranFamilias");

            }
        }
        public bool _hayNotGranFamilias { get; set; }
        public bool hayNotGranFamilias
        {
            get
            {
                return _hayNotGranFamilias;
            }
            set
            {
                _hayNotGranFamilias = value;
                OnPropertyChanged("hayNotGranFamilias");
            }
        }

        /// <summary>
        /// Only this method relies on CallerMemberName; the flag setters call OnPropertyChanged
        /// with explicit names, which must match the property names exactly, case included.
        /// </summary>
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
