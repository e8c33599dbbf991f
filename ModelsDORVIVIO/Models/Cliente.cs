namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// A new customer as the registration form fills it.
    /// </summary>
    public class Cliente
    {
        public string Nombre { get; set; }
        public string Nombre2 { get; set; }
        public string NIF { get; set; }
        public string Domicilio { get; set; }
        public string Email { get; set; }
        public string Poblacion { get; set; }
        public string CodPost { get; set; }
        public string Tlfn1 { get; set; }
        public int Pais { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Body of a registration: the customer and the installation's customer settings.
    /// </summary>
    public class newClient
    {
        public Cliente cliente { get; set; }
        public ParametroPropioCliente clienteParam { get; set; }
    }
}
