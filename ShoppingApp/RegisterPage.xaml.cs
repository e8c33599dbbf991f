/*
 * Builds the user registration screen from a fixed in-memory list of countries and the input
 * controls declared in XAML. The constructor fills the country list first, then lets
 * InitializeComponent create the named controls, and finally hands both the controls and the list
 * to a RegisterViewModel that becomes the page's binding context. That order matters: the view
 * model is built from the control fields, which exist only once InitializeComponent has run, and
 * the country list is given to it already filled.
 */
using System.Collections.Generic;
using ModelsDORVIVIO.Models;
using ShoppingApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ShoppingApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Filled once, in the constructor. This same list instance is passed to RegisterViewModel.
        /// Because the property has a public setter, replacing it later does not change the list
        /// the view model already received.
        /// </summary>
        public List<Pais> listaPaises { get; set; }
        /// <summary>
        /// The three steps must run in this order. Creating the list must come before filling it.
        /// InitializeComponent must come before building the view model, so the controls it
        /// receives are not null.
        /// </summary>
        public RegisterPage()
        {
            // Without this, the first Add in crearListaPaises would throw a
            // NullReferenceException, because the property starts out null.
            listaPaises = new List<Pais>();
            crearListaPaises();
            // InitializeComponent loads the compiled XAML and assigns the x:Name fields such as
            // txtUser and comboPais. Until it returns, those fields are null.
            InitializeComponent();
            // Passes the control objects themselves, not their current text, plus the filled
            // country list. The arguments are positional, so their order must match the parameter
            // order of RegisterViewModel's constructor. Swapping two entry controls here would
            // compile but feed the wrong fields.
            BindingContext = new RegisterViewModel(txtUser, txtPassword, txtDireccion, txtNombre, txtApellidos, comboPais, txtCiudad, txtEmail, txtTelefono, txtNif, txtCodPost, listaPaises);
        }

        /// <summary>
        /// Appends fixed Pais entries with no outside source and no duplicate check. A second call
        /// would append the whole set again, leaving every country twice. The constructor is its
        /// only caller here, which keeps the list at one copy.
        /// </summary>
        private void crearListaPaises()
        {
            // The list keeps insertion order. The entry with Codigo 11 comes first, ahead of
            // Codigo 1, and every later entry follows in ascending Codigo: 1 through 10, then 12,
            // 13, 23 and on up to 276. Each Codigo value appears only once, so Codigo is the field
            // that tells entries apart.
            listaPaises.Add(new Pais() { Codigo = 11, NomAbreviado = "ES", Nombre = "ESPAÑA" });
            listaPaises.Add(new Pais() { Codigo = 1, NomAbreviado = "FR", Nombre = "FRANCIA" });
            listaPaises.Add(new Pais() { Codigo = 2, NomAbreviado = "BE", Nombre = "BELGICA" });
            listaPaises.Add(new Pais() { Codigo = 3, NomAbreviado = "NL", Nombre = "HOLANDA" });
            listaPaises.Add(new Pais() { Codigo = 4, NomAbreviado = "DE", Nombre = "ALEMANIA" });
            listaPaises.Add(new Pais() { Codigo = 5, NomAbreviado = "IT", Nombre = "ITALIA" });
            listaPaises.Add(new Pais() { Codigo = 6, NomAbreviado = "GB", Nombre = "REINO UNIDO" });
            listaPaises.Add(new Pais() { Codigo = 7, NomAbreviado = "IE", Nombre = "IRLANDA" });
            listaPaises.Add(new Pais() { Codigo = 8, NomAbreviado = "DK", Nombre = "DINAMARCA" });
            listaPaises.Add(new Pais() { Codigo = 9, NomAbreviado = "GR", Nombre = "GRECIA" });
            listaPaises.Add(new Pais() { Codigo = 10, NomAbreviado = "PT", Nombre = "PORTUGAL" });
            listaPaises.Add(new Pais() { Codigo = 12, NomAbreviado = "LU", Nombre = "LUXEMBURG" });
            listaPaises.Add(new Pais() { Codigo = 13, NomAbreviado = "TN", Nombre = "TUNEZ" });
            listaPaises.Add(new Pais() { Codigo = 23, NomAbreviado = "XL", Nombre = "MELILLA" });
            listaPaises.Add(new Pais() { Codigo = 24, NomAbreviado = "IS", Nombre = "ISLANDIA" });
            listaPaises.Add(new Pais() { Codigo = 28, NomAbreviado = "NO", Nombre = "NORUEGA" });
            listaPaises.Add(new Pais() { Codigo = 30, NomAbreviado = "SE", Nombre = "SUECIA" });
            listaPaises.Add(new Pais() { Codigo = 32, NomAbreviado = "FI", Nombre = "FINLANDIA" });
            listaPaises.Add(new Pais() { Codigo = 37, NomAbreviado = "LI", Nombre = "LIECHTENSTEIN" });
            listaPaises.Add(new Pais() { Codigo = 38, NomAbreviado = "AT", Nombre = "AUSTRIA" });
            listaPaises.Add(new Pais() { Codigo = 39, NomAbreviado = "CH", Nombre = "SUIZA" });
            listaPaises.Add(new Pais() { Codigo = 43, NomAbreviado = "AD", Nombre = "PRINCIPAT D ANDORRA" });
            listaPaises.Add(new Pais() { Codigo = 46, NomAbreviado = "MT", Nombre = "MALTA" });
            listaPaises.Add(new Pais() { Codigo = 47, NomAbreviado = "SM", Nombre = "SAN MARINO" });
            listaPaises.Add(new Pais() { Codigo = 52, NomAbreviado = "TR", Nombre = "TURQUIA" });
            listaPaises.Add(new Pais() { Codigo = 54, NomAbreviado = "LV", Nombre = "LETONIA" });
            listaPaises.Add(new Pais() { Codigo = 55, NomAbreviado = "LT", Nombre = "LITUANIA" });
            listaPaises.Add(new Pais() { Codigo = 60, NomAbreviado = "PL", Nombre = "POLONIA" });
            listaPaises.Add(new Pais() { Codigo = 61, NomAbreviado = "CZ", Nombre = "REPUBLICA CHECA" });
            listaPaises.Add(new Pais() { Codigo = 63, NomAbreviado = "SK", Nombre = "ESLOVAQUIA" });
            listaPaises.Add(new Pais() { Codigo = 64, NomAbreviado = "HU", Nombre = "HUNGRIA" });
            listaPaises.Add(new Pais() { Codigo = 66, NomAbreviado = "RO", Nombre = "RUMANIA" });
            listaPaises.Add(new Pais() { Codigo = 68, NomAbreviado = "BG", Nombre = "BULGARIA" });
            listaPaises.Add(new Pais() { Codigo = 70, NomAbreviado = "AL", Nombre = "ALBANIA" });
            listaPaises.Add(new Pais() { Codigo = 72, NomAbreviado = "UA", Nombre = "UCRANIA" });
            listaPaises.Add(new Pais() { Codigo = 73, NomAbreviado = "BY", Nombre = "BIELORRUSIA" });
            listaPaises.Add(new Pais() { Codigo = 74, NomAbreviado = "FR", Nombre = "MOLDAVIA" });
            listaPaises.Add(new Pais() { Codigo = 75, NomAbreviado = "RU", Nombre = "RUSIA" });
            listaPaises.Add(new Pais() { Codigo = 76, NomAbreviado = "GE", Nombre = "GEORGIA" });
            listaPaises.Add(new Pais() { Codigo = 77, NomAbreviado = "AM", Nombre = "ARMENIA" });
            listaPaises.Add(new Pais() { Codigo = 78, NomAbreviado = "AZ", Nombre = "AZERBAIYAN" });
            listaPaises.Add(new Pais() { Codigo = 79, NomAbreviado = "KZ", Nombre = "KAZAJISTAN" });
            listaPaises.Add(new Pais() { Codigo = 80, NomAbreviado = "TM", Nombre = "TURKMENISTAN" });
            listaPaises.Add(new Pais() { Codigo = 81, NomAbreviado = "UZ", Nombre = "UZBEKISTAN" });
            listaPaises.Add(new Pais() { Codigo = 82, NomAbreviado = "TJ", Nombre = "TAYIKISTAN" });
            listaPaises.Add(new Pais() { Codigo = 83, NomAbreviado = "KG", Nombre = "KIRGUIZISTAN" });
            listaPaises.Add(new Pais() { Codigo = 87, NomAbreviado = "EE", Nombre = "ESTONIA" });
            listaPaises.Add(new Pais() { Codigo = 91, NomAbreviado = "SI", Nombre = "ESLOVENIA" });
            listaPaises.Add(new Pais() { Codigo = 92, NomAbreviado = "HR", Nombre = "CROACIA" });
            listaPaises.Add(new Pais() { Codigo = 93, NomAbreviado = "BA", Nombre = "BOSNIA Y HERZEGOVINA" });
            listaPaises.Add(new Pais() { Codigo = 95, NomAbreviado = "XK", Nombre = "KOSOVO" });
            listaPaises.Add(new Pais() { Codigo = 96, NomAbreviado = "MK", Nombre = "MACEDONIA" });
            listaPaises.Add(new Pais() { Codigo = 97, NomAbreviado = "ME", Nombre = "MONTENEGRO" });
            listaPaises.Add(new Pais() { Codigo = 98, NomAbreviado = "XS", Nombre = "SERBIA" });
            listaPaises.Add(new Pais() { Codigo = 100, NomAbreviado = "IS", Nombre = "ISRRAEL" });
            listaPaises.Add(new Pais() { Codigo = 204, NomAbreviado = "MA", Nombre = "MARRUECOS" });
            listaPaises.Add(new Pais() { Codigo = 208, NomAbreviado = "DZ", Nombre = "ARGELIA" });
            listaPaises.Add(new Pais() { Codigo = 212, NomAbreviado = "TN", Nombre = "TUNEZ" });
            listaPaises.Add(new Pais() { Codigo = 228, NomAbreviado = "MR", Nombre = "MAURITANIA" });
            listaPaises.Add(new Pais() { Codigo = 244, NomAbreviado = "TD", Nombre = "TCHAD" });
            listaPaises.Add(new Pais() { Codigo = 252, NomAbreviado = "TN", Nombre = "TUNEZ" });
            listaPaises.Add(new Pais() { Codigo = 268, NomAbreviado = "LR", Nombre = "LIBERIA" });
            listaPaises.Add(new Pais() { Codigo = 272, NomAbreviado = "CI", Nombre = "COSTA DE MARFIL" });
            // Last entry, bringing the list to 64 Pais objects, one per Add call in this method,
            // with the highest Codigo, 276.
            listaPaises.Add(new Pais() { Codigo = 276, NomAbreviado = "GH", Nombre = "GHANA" });
        }
    }
}
