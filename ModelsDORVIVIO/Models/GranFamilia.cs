/*
 * Has the same shape as Familias, with Gfamilia as its number and VerFamilias as its command.
 * Gfamilia, Texto, TextoWeb and VerFamilias are plain properties that raise nothing, and only the
 * two flags below raise PropertyChanged when set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    public class GranFamilia : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int Gfamilia { get; set; }
        public string Texto { get; set; }
        public string TextoWeb { get; set; }
        public Command VerFamilias { get; set; }

        public bool _hayGranFamilias { get; set; }
        /// <summary>
        /// The two flags are stored separately, so setting one does not update the other, and
        /// nothing here keeps them opposite.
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
        /// CallerMemberName supplies the caller's name when no argument is given; the flag setters
        /// use OnPropertyChanged with explicit, case-exact names instead.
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
