using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace ShoppingApp.ViewModels
{
    /// <summary>
    /// Base class for ViewModels. We inherit from it to get the methods that notify our views whe the VM chages.
    /// </summary>
    [Preserve(AllMembers = true)]
    [System.Runtime.Serialization.DataContract]
    public class BaseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called from a property setter with no argument, the setter's own name is supplied,
        /// so it matches the bound property.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
