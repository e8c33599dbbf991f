namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// The business server's parameters (/api/Parametro); the app reads none of them yet.
    /// </summary>
    public class Parametros
    {
    }

    /// <summary>
    /// An entry of a line's quantity type list.
    /// </summary>
    public class TipoCantidad
    {
    }
}
