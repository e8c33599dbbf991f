namespace ModelsDORVIVIO.Models
{
    /// <summary>
    /// Sales format of a product. Cart lines are matched by format after separate JSON reads, so
    /// two formats with the same description compare equal.
    /// </summary>
    public class Formatos
    {
        public string Descripcion { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Formatos other && Descripcion == other.Descripcion;
        }

        public override int GetHashCode()
        {
            return Descripcion == null ? 0 : Descripcion.GetHashCode();
        }

        public static bool operator ==(Formatos a, Formatos b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Formatos a, Formatos b)
        {
            return !(a == b);
        }
    }
}
