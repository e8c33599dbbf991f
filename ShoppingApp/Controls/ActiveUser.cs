/*
 * Static fields holding the current Usuario and the Comercial string, shared app-wide.
 */
using ModelsDORVIVIO.Models;

namespace ShoppingApp.Controls
{
    class ActiveUser
    {
        public static Usuario user;
        public static string Comercial;
    }
}
