using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using PhoneStandIn;
using ShoppingApp.Controls;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShoppingApp.Tests
{
    /// <summary>
    /// The server stand-in, started once in this process on 127.0.0.1:1234 with a copy of its data file
    /// in which product 110 has a same-article offer line.
    /// </summary>
    static class Servidor
    {
        static readonly Lazy<bool> arrancado = new Lazy<bool>(() =>
        {
            var datos = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            datos["articulos"].AsArray().First(a => (int)a["id"] == 110)["vinc"] = new JsonArray(110);
            var ruta = Path.Combine(AppContext.BaseDirectory, "data-tests.json"); // the server reads pdf/ beside it
            File.WriteAllText(ruta, datos.ToJsonString());
            var main = Assembly.Load("Server").EntryPoint;
            new Thread(() => main.Invoke(null, new object[] { new[] { "--data", ruta } })) { IsBackground = true }.Start();
            using var http = new HttpClient();
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    if (http.GetAsync("http://127.0.0.1:1234/IPApi/api/IP?idInstalacion=00000").Result.IsSuccessStatusCode) return true;
                }
                catch (AggregateException) { }
                Thread.Sleep(100);
            }
            throw new InvalidOperationException("the server stand-in did not start");
        });

        public static void Arrancar() => _ = arrancado.Value;
    }

    /// <summary>
    /// A test that runs the app on the phone stand-in against the server stand-in.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        readonly ITestOutputHelper output;

        /// <summary>
        /// Errors the test has checked for (e.g. a call into the phone's own parts): Dispose lets them pass.
        /// </summary>
        protected readonly List<Exception> Esperados = new List<Exception>();

        protected AppTest(ITestOutputHelper output)
        {
            this.output = output;
            Servidor.Arrancar();
            Phone.Echo = false;
            Phone.DataDir = Path.Combine(Path.GetTempPath(), "shoppingapp-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(Phone.FilesDir);
            Environment.SetEnvironmentVariable("SETTINGS_FILE", Path.Combine(Phone.DataDir, "settings.json"));
            while (Phone.Answers.TryDequeue(out _)) { }
        }

        /// <summary>
        /// Starts the app for the installation and waits for the login page shown once the
        /// configuration has loaded.
        /// </summary>
        protected MainPage Arrancar(string instalacion = "00000")
        {
            Phone.Start("127.0.0.1", instalacion);
            Esperar(() => Phone.Log.Count(l => l == "PAGE ShoppingApp.MainPage") == 2);
            return Phone.WaitForPage<MainPage>();
        }

        protected static void Escribir(string nombre, string texto) => Phone.Run(() => Phone.Find<Entry>(nombre).Text = texto);

        protected static void Pulsar(string nombre) => Phone.Click(Phone.Find<Element>(nombre));

        /// <summary>
        /// Types the credentials on the login page shown and taps the button.
        /// </summary>
        protected static void Entrar(string usuario, string clave)
        {
            Escribir("txtUser", usuario);
            Escribir("txtPass", clave);
            Pulsar("btnLogin");
        }

        /// <summary>
        /// Starts the app and logs in; returns the Shell shown with its first page.
        /// </summary>
        protected Shell Login(string usuario, string clave, string instalacion = "00000")
        {
            Arrancar(instalacion);
            Entrar(usuario, clave);
            Esperar(() => Shell.Current != null && Shell.Current.CurrentPage != null && Shell.Current.CurrentPage.BindingContext != null);
            return Phone.Run(() => Shell.Current);
        }

        /// <summary>
        /// The titles of the Shell's menu entries.
        /// </summary>
        protected static List<string> Secciones() => Phone.Run(() => Shell.Current.Items.Select(i => i.Title).ToList());

        /// <summary>
        /// Opens the Shell's menu entry with that title and waits for its page.
        /// </summary>
        protected static T Abrir<T>(string titulo) where T : Page
        {
            Phone.Run(() => Shell.Current.CurrentItem = Shell.Current.Items.First(i => i.Title == titulo));
            return Phone.WaitForPage<T>();
        }

        protected static void Esperar(Func<bool> condicion)
        {
            Assert.True(Phone.WaitFor(condicion), "timed out; shown: " + Phone.CurrentPage?.GetType().Name + "; " + string.Join(" | ", Phone.Log.TakeLast(5)));
        }

        /// <summary>
        /// Taps the button with that text in a row of a list.
        /// </summary>
        protected static void Tocar(Layout<View> fila, string boton) => Phone.Click(Phone.Run(() => fila.Children.OfType<Button>().First(b => b.Text == boton)));

        /// <summary>
        /// Waits for a dialog with that message.
        /// </summary>
        protected static void Mensaje(string texto) => Esperar(() => Phone.Dialogs.Any(d => d.Message == texto));

        /// <summary>
        /// Waits for an alert with that title and returns its message.
        /// </summary>
        protected static string Alerta(string titulo)
        {
            Esperar(() => Phone.Dialogs.Any(d => d.Title == titulo));
            return Phone.Dialogs.Last(d => d.Title == titulo).Message;
        }

        public void Dispose()
        {
            foreach (var linea in Phone.Log) output.WriteLine(linea);
            var errores = Phone.Errors;
            Phone.Stop();
            Assert.Empty(errores.Except(Esperados));
        }
    }
}
