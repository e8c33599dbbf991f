namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// An installation's customer settings from the configuration server.
    /// </summary>
    public class ParametroPropioCliente
    {
        public string GrupoOferta { get; set; }
    }
}
