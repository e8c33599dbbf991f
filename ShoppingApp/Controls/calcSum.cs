/*
 * Static helpers CalcSumCant and CalcSumCajas, each taking one Articulos argument and returning
 * nothing.
 */
using ModelsDORVIVIO.Models;
using ShoppingApp.ViewModels;

namespace ShoppingApp.Controls
{
    class calcSum
    {
        public static void CalcSumCant(Articulos aux)
        {
        }


        public static void CalcSumCajas(Articulos aux)
        {
        }
    }
}
