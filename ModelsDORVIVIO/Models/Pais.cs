/*
 * Country entry: a numeric code, an abbreviated name and a full name.
 */
namespace ModelsDORVIVIO.Models
{
    public class Pais
    {
        public int Codigo { get; set; }
        public string NomAbreviado { get; set; }
        public string Nombre { get; set; }
    }
}
