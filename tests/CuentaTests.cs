/*
 * Drives the app through start and account flows with the Phone helper. Each test checks what a
 * step leaves behind: the values in IPClient, the page and Shell that end up current, the alert
 * and error label texts, ActiveUser's data and the cart after log out. Most tests begin with
 * Arrancar or Login and then type, tap and wait through the shared AppTest helpers. Values that
 * belong to the UI, such as a label's text or Shell.Current, are read inside Phone.Run. Registrar
 * is shared by the registration tests, and the Shell checks are table driven by installation code.
 */
using System;
using System.IO;
using System.Linq;
using ModelsDORVIVIO.Models;
using PhoneStandIn;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace ShoppingApp.Tests
{
    /// <summary>
    /// Start and account: configuration, login, remembered credentials, registration, account
    /// page and log out, about page, and the Shell each installation's switches pick.
    /// </summary>
    public class CuentaTests : AppTest
    {
        public CuentaTests(ITestOutputHelper output) : base(output) { }

        [Fact]
        public void StartLoadsTheConfigurationAndShowsTheLoginPage()
        {
            // Arrancar without an argument must leave IPClient on the local test server, with
            // VerOfertas and GranFamilias both true and MesesPedFac at 12; later tests that log in
            // rely on these values.
            Arrancar();
            Assert.Equal("http://127.0.0.1:1234", IPClient.IP);
            Assert.Equal("/ApiTienda", IPClient.Ruta);
            Assert.True(IPClient.VerOfertas && IPClient.GranFamilias);
            Assert.Equal(12, IPClient.MesesPedFac);
        }

        [Fact]
        public void UnknownInstallationShowsTheLoadError()
        {
            // An installation code the configuration does not know makes start end with the "Info"
            // alert about loading the IPs.
            Phone.Start("127.0.0.1", "99999");
            Assert.Equal("Error en la carga de las IP's", Alerta("Info"));
        }

        [Fact]
        public void CustomerLogsInToTheShellTheSwitchesPick()
        {
            Arrancar();
            Entrar("tienda", "tienda123");
            // Shell.Current and ActiveUser are read only after the Shell's first page is up, and
            // the Loading page must have been logged on the way there.
            Phone.WaitForPage<Ofertas>();
            Assert.Contains("PAGE ShoppingApp.Loading", Phone.Log);
            Assert.IsType<MenuInicioOferDestNovFav>(Phone.Run(() => Shell.Current));
            Assert.Equal(1002, ActiveUser.user.Codigo);
            Assert.Equal("Ultramarinos Lola", ActiveUser.user.Nombre);
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessage()
        {
            Arrancar();
            Entrar("tienda", "mal");
            // Esperar polls until the label turns visible, so the check waits for the login
            // answer; the text is trimmed before it is compared.
            var error = Phone.Find<Label>("lblError");
            Esperar(() => error.IsVisible);
            Assert.Equal("Contraseña incorrecta", Phone.Run(() => error.Text).Trim());
            // A failed login leaves MainPage current, so no Shell was installed.
            Assert.IsType<MainPage>(Phone.CurrentPage);
        }

        [Fact]
        public void UnreachableServerShowsItsErrorInsteadOfCrashing()
        {
            Arrancar();
            Phone.Run(() => IPClient.IP = "http://127.0.0.1:1"); // nothing listens there
            Entrar("tienda", "tienda123");
            var error = Phone.Find<Label>("lblError");
            Esperar(() => error.IsVisible);
            // Only the "Error: " prefix is checked, because the test does not fix the rest of the
            // text.
            Assert.StartsWith("Error: ", Phone.Run(() => error.Text));
            Assert.IsType<MainPage>(Phone.CurrentPage);
        }

        [Fact]
        public void ApiOfAnotherVersionIsRefused()
        {
            // With installation 00006 the login is refused with the version mismatch alert, and
            // MainPage stays current.
            Arrancar("00006");
            Entrar("tienda", "tienda123");
            Assert.Equal("La versión de la aplicación no se corresponde con la de la API", Alerta("Error"));
            Assert.IsType<MainPage>(Phone.CurrentPage);
        }

        [Fact]
        public void SalesRepLogsInToTheSalesRepShell()
        {
            Arrancar();
            // Logging in as c/ana opens the sales rep Shell on PedidosComercial and sets
            // ActiveUser.Comercial to "50".
            Entrar("c/ana", "ana123");
            Phone.WaitForPage<PedidosComercial>();
            Assert.IsType<MenuInicioComercial>(Phone.Run(() => Shell.Current));
            Assert.Equal("50", ActiveUser.Comercial);
            // The sales rep menu has exactly these three sections, in this order.
            Assert.Equal(new[] { "Pedidos de clientes", "Acerca de", "Cerrar sesión" }, Secciones());
        }

        [Fact]
        public void SalesRepWithAWrongPasswordStaysOnTheLoginPage()
        {
            Arrancar();
            Entrar("c/ana", "mal");
            var error = Phone.Find<Label>("lblError");
            Esperar(() => error.IsVisible);
            // The sales rep error carries the "Error: " prefix, and only the start of the text is
            // compared.
            Assert.StartsWith("Error: Usuario o contraseña incorrecta", Phone.Run(() => error.Text));
        }

        [Fact]
        public void RememberedCredentialsFillTheLoginPageOnTheNextStart()
        {
            Arrancar();
            // switchRecordad is ticked before logging in, and this is what keeps the credentials
            // for the next Arrancar.
            Phone.Run(() => Phone.Find<CheckBox>("switchRecordad").IsChecked = true);
            Entrar("bar", "bar123");
            Phone.WaitForPage<Ofertas>();

            // A second Arrancar in the same test plays the next start; both fields and the
            // checkbox must come back filled.
            Arrancar();
            Assert.Equal("bar", Phone.Run(() => Phone.Find<Entry>("txtUser").Text));
            Assert.Equal("bar123", Phone.Run(() => Phone.Find<Entry>("txtPass").Text));
            Assert.True(Phone.Run(() => Phone.Find<CheckBox>("switchRecordad").IsChecked));
            // The file named by SETTINGS_FILE must not contain the password as plain text.
            Assert.DoesNotContain("bar123", File.ReadAllText(Environment.GetEnvironmentVariable("SETTINGS_FILE")));
        }

        /// <summary>
        /// Opens registration from the login page, fills every field with fixed data and submits.
        /// With sinPais the country combo is cleared first. MainPage must be current when this is
        /// called.
        /// </summary>
        static void Registrar(string usuario, bool sinPais = false)
        {
            Pulsar("btnRegistro");
            var pagina = Phone.WaitForPage<RegisterPage>();
            Escribir("txtUser", usuario);
            Escribir("txtPassword", "secreta1");
            Escribir("txtNombre", "Frutas");
            Escribir("txtApellidos", "Pérez");
            Escribir("txtNif", "12345678Z");
            Escribir("txtDireccion", "Calle Mayor 1");
            Escribir("txtCiudad", "Bilbao");
            Escribir("txtCodPost", "48001");
            Escribir("txtEmail", "frutas@example.com");
            Escribir("txtTelefono", "944000000");
            // The country combo must come preselected with ESPAÑA, otherwise the test fails here.
            Assert.Equal("ESPAÑA", Phone.Run(() => ((Pais)Phone.Find<Syncfusion.XForms.ComboBox.SfComboBox>("comboPais").SelectedItem).Nombre));
            if (sinPais) Phone.Run(() => Phone.Find<Syncfusion.XForms.ComboBox.SfComboBox>("comboPais").SelectedItem = null);
            // btnRegistro is pressed twice: first on the login page to open RegisterPage, then on
            // RegisterPage to send the form.
            Pulsar("btnRegistro");
        }

        [Fact]
        public void NewCustomerRegistersAndLogsIn()
        {
            Arrancar();
            Registrar("frutas");
            // After the "Usuario creado" alert the app returns to MainPage, where the new user can
            // log in at once.
            Assert.Equal("Usuario creado correctamente", Alerta("Usuario creado"));
            Phone.WaitForPage<MainPage>();

            Entrar("frutas", "secreta1");
            Phone.WaitForPage<Ofertas>();
            // The account's name joins txtNombre and txtApellidos with a space: "Frutas" and
            // "Pérez" give "Frutas Pérez".
            Assert.Equal("Frutas Pérez", ActiveUser.user.Nombre);
        }

        [Fact]
        public void RegistrationWithATakenUserNameShowsTheServersMessage()
        {
            Arrancar();
            Registrar("tienda");
            // "tienda" already exists, so the server's message is shown and RegisterPage stays
            // current.
            Assert.Equal("El usuario tienda ya existe", Alerta("Error"));
            Assert.IsType<RegisterPage>(Phone.CurrentPage);
        }

        [Fact]
        public void RegistrationWithoutACountryAsksToCompleteTheFields()
        {
            Arrancar();
            Registrar("sinpais", sinPais: true);
            // Clearing the country alone fails validation, even though every text field is filled.
            Assert.Equal("Complete todos los campos", Alerta("Error en los datos"));
            Assert.IsType<RegisterPage>(Phone.CurrentPage);
        }

        [Fact]
        public void AccountPageShowsTheCustomerAndLogsOut()
        {
            Login("tienda", "tienda123");
            var pagina = Abrir<User>("Mi cuenta");
            // The page's data is loaded before btnSesion is read.
            Esperar(() => pagina.BindingContext != null);
            Assert.Equal("Cerrar Sesión", Phone.Run(() => Phone.Find<Button>("btnSesion").Text));
            Pulsar("btnSesion");
            Assert.Equal("Cerrar sesión completado", Alerta("Info"));
            Phone.WaitForPage<MainPage>();
            // Log out also empties CarritoLista.carro, so the next login starts with no cart.
            Assert.Empty(CarritoLista.carro);
            Assert.False(Phone.Back());
        }

        [Fact]
        public void LogOutPageAndBackButtonReturnToTheLoginPage()
        {
            // Log out is also reachable from its own menu section, through btnCerrar.
            Login("tienda", "tienda123");
            Abrir<CerrarSesion>("Cerrar sesión");
            Pulsar("btnCerrar");
            Phone.WaitForPage<MainPage>();
            // The login page is the app's root again: back leaves the app, not into the Shell.
            Assert.False(Phone.Back());

            Login("tienda", "tienda123");
            // The answer is queued before Back so the "Desea salir?" dialog raised from the Shell
            // finds it and chooses "Cerrar sesión".
            Phone.Answers.Enqueue("Cerrar sesión");
            Phone.Back();
            Phone.WaitForPage<MainPage>();
            Assert.Equal("Desea salir?", Phone.Dialogs.Last().Title);
            Assert.False(Phone.Back());
            Assert.IsType<MainPage>(Phone.CurrentPage);
        }

        [Fact]
        public void AboutPageShowsTheAppAndItsVersion()
        {
            Login("tienda", "tienda123");
            var pagina = Abrir<AcercaDe>("Acerca de");
            // AcercaDe's content is a StackLayout whose Label children show IPClient.Nombre and
            // then IPClient.Version, with no other labels.
            var textos = Phone.Run(() => ((StackLayout)pagina.Content).Children.OfType<Label>().Select(l => l.Text).ToList());
            Assert.Equal(new[] { IPClient.Nombre, IPClient.Version }, textos);
        }

        /// <summary>
        /// Each row pairs an installation code with the Shell type it must install and its leading
        /// section titles, comma separated.
        /// </summary>
        [Theory]
        [InlineData("00000", typeof(MenuInicioOferDestNovFav), "Ofertas,Novedades,Destacados,Favoritos")]
        [InlineData("00001", typeof(MenuInicioNada), "Historial")]
        [InlineData("00002", typeof(MenuInicioOfertas), "Ofertas")]
        [InlineData("00003", typeof(MenuInicioFav), "Favoritos")]
        [InlineData("00004", typeof(MenuInicioOferNov), "Ofertas,Novedades")]
        [InlineData("00005", typeof(MenuInicioNovDest), "Novedades,Destacados")]
        [InlineData("00008", typeof(MenuInicioOferNov), "Ofertas,Novedades")]
        public void EachInstallationGetsTheShellOfItsSwitches(string instalacion, System.Type menu, string primeras)
        {
            // Login with an installation code returns the Shell it installs.
            var shell = Login("tienda", "tienda123", instalacion);
            Assert.IsType(menu, shell);
            var secciones = Secciones();
            var esperadas = primeras.Split(',');
            // The leading sections come first, in order. For 00004, Take(2) must give Ofertas,
            // Novedades.
            Assert.Equal(esperadas, secciones.Take(esperadas.Length));
            // Whatever the leading sections are, the rest of the menu is these nine entries in
            // this order. Historial is dropped from the rest so its place there does not matter;
            // for 00001 it is the leading section itself.
            Assert.Equal(new[] { "Familias", "Catálogos", "Mis pedidos", "Facturas", "Carrito", "Lector de códigos", "Mi cuenta", "Acerca de", "Cerrar sesión" },
                secciones.Skip(esperadas.Length).Where(s => s != "Historial"));
            // The Shell opens on its first leading section.
            Assert.Equal(esperadas[0], Phone.Run(() => Shell.Current.CurrentItem.Title));
        }

        [Fact]
        public void EverySectionOfTheMenuOpens()
        {
            Login("tienda", "tienda123");
            // Every section is selected in turn. A section counts as open once the current page's
            // parent is the ShellContent with that title.
            foreach (var titulo in Secciones())
            {
                Phone.Run(() => Shell.Current.CurrentItem = Shell.Current.Items.First(i => i.Title == titulo));
                Esperar(() => Phone.CurrentPage.Parent is ShellContent contenido && contenido.Title == titulo);
            }
            // No "Info" or "Error" dialog may appear during the visit, which catches sections that
            // fail with an alert.
            Assert.DoesNotContain(Phone.Dialogs, d => d.Title == "Info" || d.Title == "Error");
        }
    }
}
