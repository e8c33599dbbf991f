/*
 * Holds a product's data for data binding: prices, visibility flags, commands and two linked
 * quantity entries, Cajas and Cant, whose setters raise PropertyChanged so the UI updates. When
 * isAPI is false, Cajas just stores its value and Cant stores its value into both cant and
 * Cantidad. When isAPI is true, a write to Cajas or Cant goes through CajasSec or cantSec, which
 * recompute units, bags and boxes from the edited entry according to UnidadCompra. isSecCajas and
 * isSecCant record which entry is active. The comeCajas and comeCant flags, with the contCajas and
 * contCant counters, let each setter drop the write-back that the other routine's notification
 * provokes.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ModelsDORVIVIO.Models
{
    public class Articulos : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by setters that call OnPropertyChanged and by the two notify methods at the
        /// end; plain auto-properties such as Nombre, Precio or Familia raise nothing when
        /// assigned.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public double Articulo { get; set; }
        public string Imagen { get; set; }
        public string Nombre { get; set; }
        public string Desc { get; set; }
        public double? Precio { get; set; }
        public double? PrecioSinOferta { get; set; }
        public ImageSource ImagenFormat { get; set; }
        public string OfertaTxt { get; set; }

        public int Familia { get; set; }

        /// <summary>
        /// Backing values such as _formato, _Cajas and _Cantidad are public auto-properties.
        /// Assigning them skips the paired setter's notification, clamping and routing, and
        /// CajasSec and cantSec rely on this to set several quantities without re-entering each
        /// other.
        /// </summary>
        public Formatos _formato { get; set; }
        public Formatos formato
        {
            get { return _formato; }
            set { _formato = value; OnPropertyChanged("formato"); }
        }

        public string FamiliaTexto { get; set; }

        /// <summary>
        /// Chooses the conversion branch in CajasSec and cantSec: Unidades and Bolsas convert
        /// through UnidadesCaja, while Peso keeps boxes and the weight entry apart.
        /// </summary>
        public enum UnidadesCompra
        {
            Unidades,Peso,Bolsas
        }
        public UnidadesCompra UnidadCompra { get; set; }

        public double? Dto { get; set; }
        public double? DescuentoImporte { get; set; }
        /// <summary>
        /// Units per box: CajasSec multiplies by it and cantSec divides by it. If it is null the
        /// result is null, and if it is 0, double division gives Infinity (or NaN for 0/0) rather
        /// than an error.
        /// </summary>
        public double? UnidadesCaja { get; set; }
        public double? UnidadesBolsa { get; set; }
        public double? Multiplo { get; set; }

        /// <summary>
        /// Counts box writes dropped as echoes while cantSec runs; the Cajas setter resets it on a
        /// later drop, and the Cant setter resets it on every routed write.
        /// </summary>
        public double contCajas { get; set; } = 0.0;

        /// <summary>
        /// True only while cantSec runs, so the Cajas setter can tell a box count that cantSec
        /// itself raised from one the user typed.
        /// </summary>
        public bool comeCant { get; set; } = false;
        public double? _Cajas { get; set; }
        public double? Cajas
        {
            get
            {
                return _Cajas;
            }
            set
            {
                if(isAPI == true)
                {
                    // In the first three cases the value goes straight to CajasSec, which makes
                    // boxes the active section; only when quantity is active can the write be an
                    // echo.
                    if(isSecCant == false && isSecCajas == true)
                    {
                        CajasSec(value);
                                           
                    }//Seccion se las cajas esta seleccionada pero la cantidad esta seleccionada
                    else if(isSecCant == true && isSecCajas == true)
                    {
                        CajasSec(value);
                        isSecCant = false;
                    }
                    else if (isSecCant == false && isSecCajas == false)
                    {
                        CajasSec(value);
                        isSecCajas = true;
                    }//Seccion se las cajas no esta seleccionada y la cantidad esta seleccionada
                    else if (isSecCant == true && isSecCajas==false)
                    {
                        //contador para que no se pise el dato
                        if(contCajas == 0.0 && comeCant == true)
                        {
                            // Quantity is active and cantSec is running, so the first box write is
                            // the echo of the "Cajas" notification it just raised; it is counted
                            // and dropped.
                            contCajas++;
                        }
                        else if(comeCant == false)
                        {
                            // No cantSec is in progress, so this is the user's own box edit, and
                            // boxes become the active section.
                            CajasSec(value);
                            isSecCajas = true;

                        }
                        else
                        {
                            // A further write during cantSec is dropped as well, and the counter
                            // is reset for the next edit.
                            isSecCajas = true;
                            contCajas = 0.0;
                        }                     

                    }                    
                }
                else
                {
                    // Stored as is; Cantidad, Bolsas and Cant are left unchanged.
                    _Cajas = value;
                    OnPropertyChanged("Cajas");
                }
            }
        }

        /// <summary>
        /// Makes boxes the active section and derives the other quantities from the box count. It
        /// writes backing values directly and then raises their notifications itself; it does not
        /// raise "Cajas".
        /// </summary>
        private void CajasSec(double? value)
        {
            
            isSecCajas = true;
            isSecCant = false;

            _Cajas = value;
            // Stays true until the end of the method, so a Cant write made from the "Cant"
            // notification below is treated as an echo.
            comeCajas = true;
            // Zero or negative clears every quantity. A null count fails this test, since a lifted
            // comparison with null is false, and goes to the else branch, where the Unidades and
            // Bolsas products come out null.
            if (value <= 0)
            {
                _Cajas = 0;
                _Cantidad = 0;
                cant = 0;
                _Bolsas = 0;
                OnPropertyChanged("Cantidad");
                OnPropertyChanged("Bolsas");
                OnPropertyChanged("Cant");
            }
            else
            {
                // Example: 2 boxes with UnidadesCaja 12 give Cantidad 24 and Cant 24.
                if (UnidadCompra == Articulos.UnidadesCompra.Unidades)
                {
                    //Cantidad
                    _Cantidad = value * UnidadesCaja;
                    OnPropertyChanged("Cantidad");
                    //Botellas
                    cant = value * UnidadesCaja;
                    OnPropertyChanged("Cant");
                }
                else if (UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                {
                    //Cantidad
                    _Cantidad = value * UnidadesCaja;
                    OnPropertyChanged("Cantidad");
                    //Bolsas    
                    _Bolsas = Cantidad / UnidadesBolsa;
                    // Example: 2 boxes with UnidadesCaja 12 and UnidadesBolsa 6 give Cantidad 24
                    // and Bolsas 4. Cant also gets 4, because in this mode the Cant entry counts
                    // bags, which is how cantSec reads it back.
                    OnPropertyChanged("Bolsas");
                    //Botellas
                    cant = Cantidad / UnidadesBolsa;

                    OnPropertyChanged("Cant");
                }
                else if (UnidadCompra == Articulos.UnidadesCompra.Peso)
                {
                    // In Peso mode boxes and the weight entry exclude each other: a non-zero box
                    // count clears Cantidad and Cant, and cantSec clears boxes in the reverse
                    // case.
                    if (value != 0 && value != null)
                    {
                        _Cantidad = 0;
                        OnPropertyChanged("Cantidad");
                        cant = 0;
                        OnPropertyChanged("Cant");
                    }
                }
            }
            comeCajas = false;
        }

        public double? _Cantidad { get; set; }
        public double? Cantidad
        {
            get
            {
                return _Cantidad;
            }
            set
            {
                // Negative becomes 0 and null stays null. Code in this class that writes _Cantidad
                // directly, such as the non-API Cant branch, bypasses this clamp.
                if (value < 0)
                {
                    _Cantidad = 0;
                }
                else
                {
                    _Cantidad = value;
                }
                OnPropertyChanged("Cantidad");
            }
        }
        public double? _Bolsas { get; set; }
        public double? Bolsas
        {
            get
            {
                return _Bolsas;
            }
            set
            {
                if (value <= 0)
                {
                    _Bolsas = 0;
                }
                else
                {
                    _Bolsas = value;
                }

                OnPropertyChanged("Bolsas");
            }
        }
        public double? _Palets { get; set; }
        public double? Palets
        {
            get
            {
                return _Palets;
            }
            set
            {
                if (value <= 0)
                {
                    _Palets = 0;
                }
                else
                {
                    _Palets = value;
                }

                OnPropertyChanged("Palets");
            }
        }

        //se utiliza para que la actualizacion de cantidades funcione bien
        public double contCant { get; set; } = 0.0;
        //se utiliza para que la actualizacion de cantidades funcione bien
        public bool comeCajas { get; set; } = false;

        public double? cant { get; set; }
        public double? Cant
        {
            get
            {
                return cant;
            }
            set
            {
                // Routing mirrors the Cajas setter with the roles of the two sections swapped.
                if (isAPI == true)
                {
                    // Any routed Cant write resets the Cajas echo counter, so the cantSec it
                    // triggers drops its first echoed box write.
                    contCajas = 0;
                    // Three cases go straight to cantSec; only with boxes active does the write
                    // need the echo check below.
                    if (isSecCant == true && isSecCajas == false)
                    {
                        cantSec(value);
                         
                    }//Seccion se las caantidad esta seleccionada pero las cajas esta seleccionada
                    else if(isSecCant == true && isSecCajas == true)
                    {
                        cantSec(value);
                        isSecCajas = false;
                    }
                    else if (isSecCant == false && isSecCajas == false)
                    {
                        cantSec(value);
                        isSecCant = true;
                    }
                    else if (isSecCant == false && isSecCajas == true)
                    {
                        // Boxes are the active section, and the test mirrors the Cajas rule. The
                        // first write while CajasSec runs (comeCajas true) is the echo of the
                        // quantity it just raised, so it is counted and dropped. A write outside
                        // CajasSec is the user's own edit and makes quantity the active section.
                        if (contCant == 0 && comeCajas == true)
                        {
                            contCant++;
                        }
                        else if (comeCajas == false)
                        {
                            cantSec(value);
                            isSecCant = true;
                        }
                        else
                        {
                            // A further write during CajasSec is also dropped, and the counter is
                            // reset for the next edit.
                            isSecCant = true;
                            contCant = 0;
                        }
                         
                    }

                    
                }
                else
                {
                    // Outside API mode, Cant and Cantidad hold the same value, with no conversion
                    // to boxes and no clamping of negatives.
                    cant = value;
                   OnPropertyChanged("Cant");

                    _Cantidad = value;
                    OnPropertyChanged("Cantidad");
                }
            }
        }

        /// <summary>
        /// Makes the unit or bag entry active and derives boxes from it, and units too in Bolsas
        /// mode. Unlike CajasSec, it stores and raises "Cant" before the zero check. comeCant stays
        /// true until the end, so the Cajas setter can recognise the echo of the "Cajas" raised
        /// here.
        /// </summary>
        private void cantSec(double? value)
        {
            isSecCajas = false;
            isSecCant = true;
            comeCant = true;
            cant = value;

            OnPropertyChanged("Cant");
            // Zero or negative clears every quantity, including cant; null skips this and gives
            // null products below.
            if (value <= 0)
            {
                cant = 0;
                _Cantidad = 0;
                _Cajas = 0;
                _Bolsas = 0;
                OnPropertyChanged("Cantidad");
                OnPropertyChanged("Cajas");
                OnPropertyChanged("Bolsas");
            }
            else
            {
                // Example: 24 units with UnidadesCaja 12 give 2 boxes, and 30 units give 2.5,
                // because the box count is not rounded.
                if (UnidadCompra == Articulos.UnidadesCompra.Unidades)
                {
                    //Cantidad
                    _Cantidad = value;
                    OnPropertyChanged("Cantidad");
                    //Cajas
                    _Cajas = value / UnidadesCaja;
                    OnPropertyChanged("Cajas");
                }
                else if (UnidadCompra == Articulos.UnidadesCompra.Bolsas)
                {
                    //Bolsas    
                    _Bolsas = value;
                    // The entered value is a bag count here: 4 bags with UnidadesBolsa 6 and
                    // UnidadesCaja 12 give Cantidad 24 and Cajas 2.
                    OnPropertyChanged("Bolsas");
                    //Cantidad
                    _Cantidad = value * UnidadesBolsa;
                    OnPropertyChanged("Cantidad");
                    //Cajas
                    _Cajas = Cantidad / UnidadesCaja;
                    OnPropertyChanged("Cajas");
                }
                else if (UnidadCompra == Articulos.UnidadesCompra.Peso)
                {
                    // A non-zero weight clears boxes. Since 0 was handled above, the else branch
                    // is reached only with null, which is stored without touching boxes.
                    if (value != 0 && value != null)
                    {
                        _Cantidad = value;
                        OnPropertyChanged("Cantidad");
                        _Cajas = 0;
                        OnPropertyChanged("Cajas");
                    }
                    else
                    {
                        _Cantidad = value;
                        OnPropertyChanged("Cantidad");

                    }
                }
            }
            comeCant = false;
        }

        public double? ArticuloReferencia { get; set; }
        /// <summary>
        /// These flag pairs, like hasImage and hasNotImage below, are set independently and raise
        /// no PropertyChanged. Nothing here keeps each pair opposite, and later changes don't reach
        /// existing bindings.
        /// </summary>
        public Boolean isRef { get; set; }
        public Boolean isNotRef { get; set; }
        public Boolean isVisible { get; set; }
        public Boolean isNotVisible { get; set; }

        public Boolean hasImage { get; set; }
        public Boolean hasNotImage { get; set; }

        //Para los favoritos
        public Boolean esFav { get; set; }
        public Boolean hayFavoritos { get; set; }

        /// <summary>
        /// Not computed in this class from Precio and the quantities; it holds whatever the caller
        /// assigns.
        /// </summary>
        public double? PrecioTotal { get; set; }

        /// <summary>
        /// The commands are assigned from outside; this class never creates or runs them.
        /// </summary>
        public Command ainadirUnidad { get; set; }
        public Command restarUnidad { get; set; }
        public Command ainadirAlCarro { get; set; }
        public Command TapCommand { get; set; }
        public Command FavCommand { get; set; }
        public Command VerOferta { get; set; }
        public Command borrarLinea { get; set; }
        public Command FinalizarCompra { get; set; }
        public Command VerTodo { get; set; }
      

        public Boolean lblAinadido { get; set; }
        public Boolean LblAinadido
        {
            get
            {
                return lblAinadido;
            }
            set
            {
                lblAinadido = value;
                OnPropertyChanged("LblAinadido");
            }
        }

        //Para que se tomen los kilos o no
        public bool _hasPeso { get; set; }
        /// <summary>
        /// hasPeso and hasNotPeso both notify but are stored separately, so setting one does not
        /// update the other; the same goes for isCant and isNotCant.
        /// </summary>
        public bool hasPeso
        {
            get
            {
                return _hasPeso;
            }
            set
            {
                _hasPeso = value;
                OnPropertyChanged("hasPeso");
            }
        }
        public Boolean _hasNotPeso { get; set; }
        public Boolean hasNotPeso
        {
            get
            {
                return _hasNotPeso;
            }
            set
            {
                _hasNotPeso = value;
                OnPropertyChanged("hasNotPeso");
            }
        }

        //Para que se tome la cantidad o no
        public Boolean _isCant { get; set; }
        public Boolean isCant
        {
            get
            {
                return _isCant;
            }
            set
            {
                _isCant = value;
                OnPropertyChanged("isCant");
            }
        }
        public Boolean _isNotCant { get; set; }
        public Boolean isNotCant
        {
            get
            {
                return _isNotCant;
            }
            set
            {
                _isNotCant = value;
                OnPropertyChanged("isNotCant");
            }
        }

        //combo cambio cantidad linea
        public ObservableCollection<TipoCantidad> _datosCombo { get; set; }
        /// <summary>
        /// Replacing the collection raises "datosCombo"; items added to or removed from it are
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<TipoCantidad> datosCombo
        {
            get
            {
                return _datosCombo;
            }
            set
            {
                _datosCombo = value;
                OnPropertyChanged("datosCombo");
            }
        }
        //para el seleccionado del combo
        public string _selectedCombo { get; set; }
        public string selectedCombo
        {
            get
            {
                return _selectedCombo;
            }
            set
            {
                _selectedCombo = value;
                OnPropertyChanged("selectedCombo");
            }
        }

        //Para que se vea el favorito en Artículos
        public string _favIcon { get; set; }
        public string favIcon
        {
            get
            {
                return _favIcon;
            }
            set
            {
                _favIcon = value;
                OnPropertyChanged("favIcon");
            }
        }

        public TipoCantidad _selectedFormCant { get; set; }
        public TipoCantidad selectedFormCant
        {
            get
            {
                return _selectedFormCant;
            }
            set
            {
                _selectedFormCant = value;
                OnPropertyChanged("selectedFormCant");
            }
        }

        public string ClaveSearch { get; set; }
        public bool _kilos { get; set; }
        public bool kilos
        {
            get
            {
                return _kilos;
            }
            set
            {
                _kilos = value;
                OnPropertyChanged("kilos");
            }
        }

        public bool _unidades { get; set; }
        public bool unidades
        {
            get
            {
                return _unidades;
            }
            set
            {
                _unidades = value;
                OnPropertyChanged("unidades");
            }
        }

        public bool _cajas { get; set; }
        /// <summary>
        /// A bool flag, distinct from the Cajas box count. Binding paths are case-sensitive, so
        /// "cajas" and "Cajas" reach different properties, as do "bolsas" and "Bolsas".
        /// </summary>
        public bool cajas
        {
            get
            {
                return _cajas;
            }
            set
            {
                _cajas = value;
                OnPropertyChanged("cajas");
            }
        }

        public bool _unidadesC { get; set; }
        public bool unidadesC
        {
            get
            {
                return _unidadesC;
            }
            set
            {
                _unidadesC = value;
                OnPropertyChanged("unidadesC");
            }
        }

        public bool _normal { get; set; }
        public bool normal
        {
            get
            {
                return _normal;
            }
            set
            {
                _normal = value;
                OnPropertyChanged("normal");
            }
        }

        public bool _bolsas { get; set; }
        public bool bolsas
        {
            get
            {
                return _bolsas;
            }
            set
            {
                _bolsas = value;
                OnPropertyChanged("bolsas");
            }
        }

        public bool _hayPrecios { get; set; }
        public bool hayPrecios
        {
            get
            {
                return _hayPrecios;
            }
            set
            {
                _hayPrecios = value;
                OnPropertyChanged("hayPrecios");
            }
        }
        //Para el desplegable de listar formatos
        public ObservableCollection<Formatos> listFormatos { get; set; }
        public bool _hayFormatos { get; set; }
        public bool hayFormatos
        {
            get
            {
                return _hayFormatos;
            }
            set
            {
                _hayFormatos = value;
                OnPropertyChanged("hayFormatos");
            }
        }

        public bool _isAPI { get; set; }
        /// <summary>
        /// Read on every write to Cajas and Cant to choose plain storage or the linked conversion;
        /// switching it does not recompute values already stored.
        /// </summary>
        public bool isAPI
        {
            get
            {
                return _isAPI;
            }
            set
            {
                _isAPI = value;
                OnPropertyChanged("isAPI");
            }
        }

        public bool _isSecCant { get; set; }
        /// <summary>
        /// CajasSec and cantSec always leave isSecCant and isSecCajas opposite. Both flags start
        /// false, and a dropped-echo branch can leave both true; each quantity setter handles all
        /// four combinations.
        /// </summary>
        public bool isSecCant
        {
            get
            {
                return _isSecCant;
            }
            set
            {
                _isSecCant = value;
                OnPropertyChanged("isSecCant");
            }
        }

        public bool _isSecCajas { get; set; }
        public bool isSecCajas 
        {
            get
            {
                return _isSecCajas;
            }
            set
            {
                _isSecCajas = value;
                OnPropertyChanged("isSecCajas");
            }
        }

        public string _nombreUni { get; set; }
        public string nombreUni
        {
            get
            {
                return _nombreUni;
            }
            set
            {
                _nombreUni = value;
                OnPropertyChanged("nombreUni");
            }
        }

        public string _nombreCajas { get; set; }
        public string nombreCajas
        {
            get
            {
                return _nombreCajas;
            }
            set
            {
                _nombreCajas = value;
                OnPropertyChanged("nombreCajas");
            }
        }

        public bool _bloquearKilos { get; set; }
        public bool bloquearKilos
        {
            get
            {
                return _bloquearKilos;
            }
            set
            {
                _bloquearKilos = value;
                OnPropertyChanged("bloquearKilos");
            }
        }
        /// <summary>
        /// CallerMemberName fills in the calling member's name, so a setter can call this with no
        /// argument; the setters in this class instead call OnPropertyChanged with explicit names.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The name must match the property exactly, including case, for a binding to refresh:
        /// "Cant" refreshes bindings to Cant, while "cant" would name the backing value.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}
