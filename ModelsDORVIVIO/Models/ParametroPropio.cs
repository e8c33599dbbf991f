/*
 * Carries the configuration server's answer as plain strings, one property per setting, with no
 * logic of its own, so readers compare the switches as text and parse anything numeric themselves.
 */
namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// An installation's configuration as the configuration server sends it: the business API's
    /// address and the switches, each "1" or "0".
    /// </summary>
    public class ParametroPropio
    {
        public string IP { get; set; }
        public string Puerto { get; set; }
        public string NombreAPI { get; set; }
        public string VerOfertas { get; set; }
        public string VerNovedades { get; set; }
        public string VerDestacados { get; set; }
        public string VerFormatos { get; set; }
        public string VerFavoritos { get; set; }
        public string CajasPesos { get; set; }
        public string GranFamilia { get; set; }
        public string OcultarPrecios { get; set; }
        public string OcultasFotosHistorico { get; set; }
        public string OfertasGenericas { get; set; }
        public string ActivarClientes { get; set; }
        public string BloquearKilos { get; set; }
        public string BuscadorGeneral { get; set; }
        /// <summary>
        /// MesesPedFac and LimitSearchByTablet are strings like the rest, so any numeric use needs
        /// a parse that a missing or non-numeric value can fail.
        /// </summary>
        public string MesesPedFac { get; set; }
        public string LimitSearchByTablet { get; set; }
        public string SyncKey { get; set; }
        public string unidadesEditables { get; set; }
        public string fechaFinCompra { get; set; }
        public string CodigoEnProducto { get; set; }
    }
}
