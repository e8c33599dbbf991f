/*
 * Theme values kept as static string colors, a corner radius and the logo file base name.
 */
namespace ShoppingApp.Controls
{
    public class Estilos
    {
        public Estilos()
        {

        }

        /// <summary>
        /// Colors are strings mixing hex and named values; the fields are not readonly, so they can
        /// be changed at run time.
        /// </summary>
        public static string buttonBackColor = "#2980b9";
        public static string buttonTextColor = "White";
        public static int buttonCornerRadius = 25;
        public static string labelTextColor = "#2980b9";
        public static string FrameLabelTextColor = "#ffffff";
        public static string shellBackColor = "#2980b9";
        public static string shellTitleColor = "White";
        public static string shellDisabledColor = "#B4FFFFFF";
        public static string shellUnselectColor = "#95FFFFFF";
        public static string statusBarColor = "#2980b9";
        public static string shellIconColor = "White";
        public static string listBackColor = "White";
        public static string listSeparatorColor = "#2980b9";
        public static string imageBtnBackColor = "#2980b9";

        /// <summary>
        /// FlyoutHeader appends ".png" to this to get the image file.
        /// </summary>
        public const string Logo = "Renlenia";
    }
}
