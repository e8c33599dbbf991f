/*
 * Class in ShoppingApp.ViewModels with a public parameterless constructor and no other members.
 */
namespace ShoppingApp.ViewModels
{
    class SqlConnection
    {
        public SqlConnection()
        {

        }
    }
}
