using System.Collections.ObjectModel;
using ModelsDORVIVIO.Models;

namespace ShoppingApp.Controls
{
    /// <summary>
    /// Static holder for the app's shared lists and current selections; every page reads and writes
    /// these same instances, so replacing a collection instead of clearing it leaves existing
    /// bindings on the old one.
    /// </summary>
    public class AllArticulos
    {

        /// <summary>
        /// Never needed for access, since every member is static; creating an instance shares the
        /// same state.
        /// </summary>
        public AllArticulos()
        {

        }

        //Lista totaL Articulos Clasificados
        public static ObservableCollection<Articulos> objAll = new ObservableCollection<Articulos>();

        //Lista Articulos por Familia*****************
        public static ObservableCollection<Articulos> objArt = new ObservableCollection<Articulos>();

        //Lista articulos search
        public static ObservableCollection<Articulos> objSearch = new ObservableCollection<Articulos>();

        //Lista Todos los Articulos (Tablet search)
        public static ObservableCollection<Articulos> objSearchAll = new ObservableCollection<Articulos>();

        //Select Producto En ListView ********************
        public static Articulos objSelectArt = new Articulos();

        //Select Producto En ComboBox (nuevo pedido)
        public static Articulos objCBArt = new Articulos();

        //Select Producto (HISTORICO) *****************
        public static Articulos objSelectArtHist = new Articulos();


        //Suma de Articulos (cantidades) ***************
        public static Articulos objSumArt = new Articulos();

        //Suma de Articulos (cantidades) ***************
        public static ArticuloHistorico objSumArtHist = new ArticuloHistorico();

        //Lista Historico *******************
        public static ObservableCollection<ArticuloHistorico> objHist = new ObservableCollection<ArticuloHistorico>();


        //Lista Familias ********************
        public static ObservableCollection<Familias> objFam = new ObservableCollection<Familias>();

        //Lista GranFamilias ********************
        public static ObservableCollection<GranFamilia> objGranFam = new ObservableCollection<GranFamilia>();

        //lista Facturas ******************
        public static ObservableCollection<Facturas> objFac = new ObservableCollection<Facturas>();

        //Lista Pedidos ********************
        public static ObservableCollection<Pedido> objPed = new ObservableCollection<Pedido>();

        //Lista Pedidos a Comp rar********************
        public static ObservableCollection<Pedido> objPedCom = new ObservableCollection<Pedido>();

        //Lista Lineas de Pedido ***********************
        public static ObservableCollection<Articulos> objLin = new ObservableCollection<Articulos>();

        //Lista Lineas de Pedido Comprar***********************
        public static ObservableCollection<Articulos> objLinCom = new ObservableCollection<Articulos>();

        //Select Pedido En ListView ***************
        public static Pedido objSelectPed = new Pedido();

        //Select Pedido En ListView Comprar ***************
        public static Pedido objSelectPedCom = new Pedido();

        //Select Pedido En ListView Nombre ***************
        public static string objSelectPedNom;

        //Select Factura ListView ***************
        public static Facturas objSelectFac = new Facturas();

        //Select RUTA PDF FACTURA
        public static string objSelectFacRuta;

        //Lista Cabecera Catalogo ***************
        public static ObservableCollection<Articulos> objCat = new ObservableCollection<Articulos>();
        //Lista Novedades ***************
        public static ObservableCollection<Articulos> objNov = new ObservableCollection<Articulos>();
        //Lista Productos Destacados ***************
        public static ObservableCollection<Articulos> objDest = new ObservableCollection<Articulos>();

        //Select Catalogo PDF ListView ***************
        public static ObservableCollection<Catalogo> objCatPDF = new ObservableCollection<Catalogo>();

        //Select Catalogo PDF 
        public static Catalogo objSelectCatPDF = new Catalogo();

        //Select RUTA CATALOGO
        public static string objSelectCatPDFRuta;

        //Catalogo SI o NO
        public static bool objSelectCatPDFyes = false;

        //FORMATOS
        //LISTA FORMATOS *******
        public static ObservableCollection<Formatos> objForm = new ObservableCollection<Formatos>();
        //Select CANTIDAD *******
        public static double objSelectArtFormCant = 0;
        //Select CAJAS *******
        public static double objSelectArtFormCajas = 0;
        //Select PRECIO *******
        public static double objSelectArtFormPrecio = 0;
        //Select PRODUCTO del FORMATO *******
        public static Articulos objSelectArtForm = new Articulos();

        //OBSERVACIONES DEL PEDIDO
        public static string objObserPedido = null;


        /// <summary>
        /// Defaults to false until a login sets it; shared by every page.
        /// </summary>
        public static bool isLogin = false;

        /// <summary>
        /// Read by the search handler: when true, general search uses objSearch, and when false it
        /// uses objSearchAll.
        /// </summary>
        public static bool notLimit = false;
    }
}
