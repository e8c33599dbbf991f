namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// Web user of a customer. Read with DataContractJsonSerializer, so the names match the JSON.
    /// Nombre stays null until the customer's data is loaded.
    /// </summary>
    public class Usuario
    {
        public int Codigo { get; set; }
        public string UsrWeb { get; set; }
        public string PwdWeb { get; set; }
        public string Nombre { get; set; }
        public string GrupoOferta { get; set; }
    }
}
