using Xamarin.Forms;

namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// PDF catalogue; Nombre is the file name without ".pdf".
    /// </summary>
    public class Catalogo
    {
        public string Nombre { get; set; }
        public Command verCatalogos { get; set; }
    }
}
