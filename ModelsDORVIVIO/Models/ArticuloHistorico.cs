namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// A product bought before, with its quantities as text for the review list.
    /// </summary>
    public class ArticuloHistorico : Articulos
    {
        public string StringUnidades { get; set; }
        public string StringCajas { get; set; }
    }
}
