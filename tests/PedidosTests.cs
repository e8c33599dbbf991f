/*
 * UI tests that drive the shopping app through the Phone harness and check the server's order API
 * afterwards. Helpers type box counts into product rows, open the cart, walk through checkout and
 * read a customer's orders over HTTP. The tests share the static cart CarritoLista.carro and the
 * signed-in ActiveUser. They depend on orders and customers already held by the server. Each test
 * signs in first; the cart and checkout helpers then assume the page each one leaves open.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using ModelsDORVIVIO.Models;
using PhoneStandIn;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace ShoppingApp.Tests
{
    /// <summary>
    /// Orders: the cart (lines, totals, VAT, line info, deleting a line), checkout (remarks,
    /// delivery date, order sent), my orders (list, lines, repeat) and the sales rep's orders.
    /// Orders are sent for hotel (1003) only; the sales rep marks order 5001 managed.
    /// </summary>
    public class PedidosTests : AppTest
    {
        public PedidosTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Row lookups and cart assertions compare these against Articulos.Nombre exactly, so they
        /// must match the product names the server sends.
        /// </summary>
        const string Cerveza = "Cerveza botellín retornable 25 cl", Vino = "Vino tinto Rioja crianza";

        /// <summary>
        /// Polls until the list has realized a StackLayout row bound to the named Articulos, then
        /// returns that row; the cast throws if a row is bound to anything else.
        /// </summary>
        static StackLayout Fila(SfListView lista, string nombre)
        {
            StackLayout fila = null;
            // The assignment inside the lambda keeps the row found, so it can be returned once the
            // wait ends.
            Esperar(() => (fila = lista.ItemViews.OfType<StackLayout>().FirstOrDefault(v => ((Articulos)v.BindingContext).Nombre == nombre)) != null);
            return fila;
        }

        /// <summary>Keys a number of boxes into the product's row of the list shown and taps its add button.</summary>
        static void Añadir(string lista, string producto, string cajas)
        {
            var fila = Fila(Phone.Find<SfListView>(lista), producto);
            int antes = Phone.Dialogs.Count;
            // Sets the last Entry in the row one prefix at a time on the UI thread, as typing
            // would: "12" is set as "1" and then "12".
            for (int i = 1; i <= cajas.Length; i++) Phone.Run(() => fila.Children.OfType<Entry>().Last().Text = cajas.Substring(0, i));
            Tocar(fila, "Añadir al carrito");
            // Adding to the cart opens a dialog, so a rise in the dialog count marks the add as
            // handled.
            Esperar(() => Phone.Dialogs.Count > antes);
        }

        /// <summary>Opens the cart from the page's toolbar.</summary>
        static void AbrirCarrito()
        {
            // The first toolbar item is the one that opens the cart.
            Phone.Click(Phone.Run(() => Phone.CurrentPage.ToolbarItems[0]));
            var carrito = Phone.WaitForPage<Carrito>();
            // The cart's binding context is set once its lines are loaded; reading labels before
            // that would see empty values.
            Esperar(() => carrito.BindingContext != null);
        }

        /// <summary>The label's text once it shows the value expected (the VAT total comes later).</summary>
        static void Muestra(string nombre, string texto)
        {
            // Waits up to five seconds, then asserts anyway, so a failure reports the text
            // actually shown rather than only a timeout.
            Phone.WaitFor(() => Texto(nombre) == texto, TimeSpan.FromSeconds(5));
            Assert.Equal(texto, Texto(nombre));
        }


        static string Texto(string nombre) => Phone.Run(() => Phone.Find<Label>(nombre).Text);

        /// <summary>
        /// Counts every cart line, deposit lines included.
        /// </summary>
        static int EnCarrito() => Phone.Run(() => CarritoLista.carro.Count);

        /// <summary>The customer's orders as the server holds them, newest number first.</summary>
        static JsonElement[] PedidosDe(int cliente)
        {
            using var http = new HttpClient();
            // Blocks on the request to the local server; a failing request surfaces as an
            // exception from Result.
            var json = http.GetStringAsync("http://127.0.0.1:1234/ApiTienda/api/Pedido?Cliente=" + cliente).Result;
            // Sorting by NroPed descending puts the latest order at [0]; if the customer has no
            // orders the array is empty and [0] throws.
            return JsonDocument.Parse(json).RootElement.EnumerateArray().OrderByDescending(p => p.GetProperty("NroPed").GetInt32()).ToArray();
        }

        /// <summary>Finalizar in the cart (confirmed); returns the remarks page's editor.</summary>
        static Editor Observaciones()
        {
            Pulsar("btnAinadir");
            var pagina = Phone.WaitForPage<ObserPedido>();
            Esperar(() => pagina.BindingContext != null);
            return Phone.Find<Editor>("txtObser");
        }

        /// <summary>Finalizar in the cart, then the remarks typed and Siguiente.</summary>
        static void Finalizar(string observaciones)
        {
            var editor = Observaciones();
            Phone.Run(() => editor.Text = observaciones);
            // Siguiente leads either to the delivery date page or straight to sending, depending
            // on the customer and installation.
            Pulsar("btnSiguiente");
        }

        [Fact]
        public void CartShowsLinesTotalsAndLineInfoAndDeletesALine()
        {
            Login("hotel", "hotel123");
            Añadir("ListViewOfertas", Cerveza, "2");
            Añadir("ListViewOfertas", Vino, "1");
            AbrirCarrito();
            // 48 beers at 0.52 with their 48 deposits at 0.10, and 6 bottles of wine at 6.90, all at 21 % VAT
            Assert.Equal(new[] { Cerveza, "Envase retornable botellín", Vino }, Phone.Run(() => CarritoLista.carro.Select(a => a.Nombre).ToArray()));
            // 2 boxes give 48 beers: 48 × 0.52 = 24.96, plus 48 deposits × 0.10 = 4.80, plus 6 ×
            // 6.90 = 41.40, for 71.16.
            Assert.Equal("Total: 71.16 €", Texto("lblTotal"));
            // 71.16 × 1.21 = 86.1036, shown rounded to 86.10.
            Muestra("lblTotalIva", "Total con IVA: 86.10 €");

            var lista = Phone.Find<SfListView>("listViewCarrito");
            // The answer is queued before the tap so the info dialog is closed as soon as it
            // appears.
            Phone.Answers.Enqueue("Cerrar");
            Tocar(Fila(lista, Vino), "Info");
            // One box of wine is 6 bottles, and 6 × 6.90 = 41.4.
            Assert.Contains("Cantidad: 6" + Environment.NewLine + "Importe total: 41.4", Alerta("Información del producto"));

            // the beer goes with its deposit line
            Tocar(Fila(lista, Cerveza), "Borrar");
            // Only the wine is left: 41.40 × 1.21 = 50.094, shown as 50.09.
            Muestra("lblTotalIva", "Total con IVA: 50.09 €");
            Assert.Equal(Vino, Phone.Run(() => CarritoLista.carro.Single().Nombre));
            Assert.Equal("Total: 41.40 €", Texto("lblTotal"));
        }

        [Fact]
        public void ReplacingTheBeerReplacesItsDepositInTheTotal()
        {
            Login("hotel", "hotel123");
            Añadir("ListViewOfertas", Cerveza, "2");
            // Adding a product already in the cart asks whether to overwrite it; "Si" accepts.
            Phone.Answers.Enqueue("Si");
            Añadir("ListViewOfertas", Cerveza, "1");
            Mensaje("El articulo se ha sobrescrito correctamente");
            AbrirCarrito();
            // 24 beers at 0.52 with their 24 deposits at 0.10
            Assert.Equal(new[] { Cerveza, "Envase retornable botellín" }, Phone.Run(() => CarritoLista.carro.Select(a => a.Nombre).ToArray()));
            // The second add replaces the first: 24 × 0.52 = 12.48 plus 24 × 0.10 = 2.40 gives
            // 14.88, with no leftover deposits from the 48.
            Assert.Equal("Total: 14.88 €", Texto("lblTotal"));
        }

        [Fact]
        public void VatTotalTakesEachLinesRate()
        {
            Login("hotel", "hotel123", "00004");
            Añadir("ListViewOfertas", "Agua mineral 1,5 L", "2");
            Añadir("ListViewOfertas", "Refresco de cola lata 33 cl", "1");
            AbrirCarrito();
            // 12 × 0.29 at 10 % and 24 × 0.49 at 21 %
            Assert.Equal("Total: 15.24 €", Texto("lblTotal"));
            // 12 × 0.29 = 3.48 at 10 % gives 3.828, and 24 × 0.49 = 11.76 at 21 % gives 14.2296;
            // the sum 18.0576 shows as 18.06.
            Muestra("lblTotalIva", "Total con IVA: 18.06 €");
        }

        [Fact]
        public void CheckoutSendsTheOrderWithRemarksAndDeliveryDate()
        {
            Login("hotel", "hotel123");
            Añadir("ListViewOfertas", Vino, "1");
            AbrirCarrito();
            // Records the latest order number before sending so the new order can be told apart by
            // a larger number.
            int ultimo = PedidosDe(1003)[0].GetProperty("NroPed").GetInt32();
            // hotel (HOST) on an installation of group ALIM: the delivery date is asked
            Finalizar("Llamar antes de venir");
            Phone.WaitForPage<FechaEntrega>();
            var fecha = DateTime.Today.AddDays(3);
            // Index 1 of the combo reveals stackFecha with its date picker, which the next line
            // checks.
            Phone.Run(() => Phone.Find<SfComboBox>("comboFecha").SelectedIndex = 1);
            Assert.True(Phone.Run(() => Phone.Find<StackLayout>("stackFecha").IsVisible));
            Phone.Run(() => Phone.Find<DatePicker>("pickerFecha").Date = fecha);
            Pulsar("btnFinalizar");
            Mensaje("Pedido finalizado");
            Phone.WaitForPage<Ofertas>();
            Assert.Equal(0, EnCarrito());

            var pedido = PedidosDe(1003)[0];
            Assert.True(pedido.GetProperty("NroPed").GetInt32() > ultimo);
            Assert.Equal("Pendiente", pedido.GetProperty("Estado").GetString());
            Assert.Equal("Llamar antes de venir", pedido.GetProperty("Observaciones").GetString());
            // The server returns the date in sortable "s" form, midnight of the chosen day.
            Assert.Equal(fecha.ToString("s"), pedido.GetProperty("FechaEntrega").GetString());
            Assert.Equal(41.4, pedido.GetProperty("Total").GetDouble());
        }

        [Fact]
        public void OnTheCustomersOfferGroupTheOrderIsSentWithoutADate()
        {
            Login("hotel", "hotel123", "00004");
            Añadir("ListViewOfertas", "Agua mineral 1,5 L", "1");
            AbrirCarrito();
            Finalizar("");
            Mensaje("Pedido finalizado");
            Phone.WaitForPage<Ofertas>();
            Assert.Equal(0, EnCarrito());
            var pedido = PedidosDe(1003)[0];
            // No delivery date page appears here, and the order reaches the server with a null
            // FechaEntrega.
            Assert.Equal(JsonValueKind.Null, pedido.GetProperty("FechaEntrega").ValueKind);
            // One box of water is 6 bottles: 6 × 0.29 = 1.74, before VAT.
            Assert.Equal(1.74, pedido.GetProperty("Total").GetDouble());
        }

        [Fact]
        public void EmptyCartCannotBeFinished()
        {
            Login("hotel", "hotel123");
            Abrir<Carrito>("Carrito");
            // Waits for the button's binding so its visibility reflects an empty cart, not a page
            // still loading.
            Esperar(() => Phone.Find<Button>("btnAinadir").BindingContext != null);
            Assert.False(Phone.Run(() => Phone.Find<Button>("btnAinadir").IsVisible));
            Pulsar("btnAinadir");
            // Even after the press, neither the remarks page nor any dialog may appear within one
            // second.
            Assert.False(Phone.WaitFor(() => Phone.CurrentPage is ObserPedido || Phone.Dialogs.Any(), TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void AnsweringNoToFinishLeavesTheButtonWorking()
        {
            Login("hotel", "hotel123");
            Añadir("ListViewOfertas", Vino, "1");
            AbrirCarrito();
            // The answer refuses the confirmation; Observaciones then presses again and must reach
            // the remarks page.
            Phone.Answers.Enqueue("No");
            Pulsar("btnAinadir");
            Alerta("Finalizar la compra");
            Observaciones();
        }

        [Fact]
        public void NotSignedInAnsweringNoToLoginLeavesTheButtonWorking()
        {
            Login("hotel", "hotel123");
            Añadir("ListViewOfertas", Vino, "1");
            Phone.Run(() => ActiveUser.user.Nombre = null); // the customer's data not loaded
            AbrirCarrito();
            // One "No" for each of the two presses below.
            Phone.Answers.Enqueue("No");
            Phone.Answers.Enqueue("No");
            Pulsar("btnAinadir");
            Alerta("Inicio de sesión necesario");
            Pulsar("btnAinadir");
            // Two login prompts prove the second press still ran its check after the first
            // refusal.
            Esperar(() => Phone.Dialogs.Count(d => d.Title == "Inicio de sesión necesario") == 2);
        }

        [Fact]
        public void RemarksAreCutAtOneHundredCharacters()
        {
            Login("hotel", "hotel123");
            Añadir("ListViewOfertas", Vino, "1");
            AbrirCarrito();
            var editor = Observaciones();
            // 104 characters are set; the editor keeps the first 100.
            Phone.Run(() => editor.Text = new string('x', 95) + "123456789");
            Assert.Equal(new string('x', 95) + "12345", Phone.Run(() => editor.Text));
        }

        /// <summary>Taps Ver on the order's row of the list shown and waits for its lines.</summary>
        static T VerPedido<T>(int numero) where T : Page
        {
            var lista = Phone.Find<ListView>("ListViewPedidos");
            Cell fila = null;
            // Finds the row whose bound Pedido has that number; the cast throws if a row holds
            // anything else.
            Esperar(() => (fila = Phone.Rows(lista).FirstOrDefault(c => ((Pedido)c.BindingContext).NroPed == numero)) != null);
            // Single throws unless the row's view holds exactly one Button.
            Phone.Click(Phone.Run(() => ((StackLayout)((ViewCell)fila).View).Children.OfType<Button>().Single()));
            var pagina = Phone.WaitForPage<T>();
            Esperar(() => pagina.BindingContext != null);
            return pagina;
        }

        /// <summary>
        /// Each line as "Nombre Cant", in list order, for direct comparison with expected arrays.
        /// </summary>
        static string[] Lineas() => Phone.Run(() => Phone.Rows(Phone.Find<ListView>("ListViewLineas")).Select(c => (Articulos)c.BindingContext)
            .Select(a => $"{a.Nombre} {a.Cant}").ToArray());

        /// <summary>The orders listed once the list holds that one.</summary>
        static Pedido[] Listados(int numero)
        {
            Pedido[] pedidos = null;
            // The wanted number acts as a marker that the list has finished loading; all listed
            // orders are returned.
            Esperar(() => (pedidos = Phone.Rows(Phone.Find<ListView>("ListViewPedidos")).Select(c => (Pedido)c.BindingContext).ToArray()).Any(p => p.NroPed == numero));
            return pedidos;
        }

        static void Repetir(int lineas)
        {
            Pulsar("btnRepetir");
            Alerta("Pedido añadido al carrito");
            // Waits until the repeated lines are in the cart, since the alert can come before they
            // are all added.
            Esperar(() => EnCarrito() == lineas);
        }

        [Fact]
        public void MyOrdersListsTheMonthsAskedShowsLinesAndRepeatsAnOrder()
        {
            Login("tienda", "tienda123");
            Abrir<Pedidos>("Mis pedidos");
            // Order 5004 would otherwise appear among the listed orders.
            Assert.DoesNotContain(Listados(5003), p => p.NroPed == 5004); // 400 days old, the installation asks for 12 months
            Assert.Equal("Pedido 5003", VerPedido<PedidoDetailPage>(5003).Title);
            Assert.Equal(new[] { "Aceite de oliva virgen extra 1 L 12", "Limones en malla 2", "Naranjas de mesa 3.5" }, Lineas());
            // the lemons' 2 bags are priced by their 12 units, so the lines add up to the order's total
            Assert.Equal(78.59, Phone.Run(() => Phone.Rows(Phone.Find<ListView>("ListViewLineas")).Sum(c => ((Articulos)c.BindingContext).PrecioTotal.Value)), 2);

            // units, bags and kilos come back into the cart at today's prices
            Repetir(3);
            // Each entry is "Articulo Cant Cantidad": the lemons (121) come back as 2 bags holding
            // 12 units, while oil and oranges keep equal counts.
            Assert.Equal(new[] { "101 12 12", "120 3.5 3.5", "121 2 12" },
                Phone.Run(() => CarritoLista.carro.OrderBy(a => a.Articulo).Select(a => $"{a.Articulo} {a.Cant} {a.Cantidad}").ToArray()));
        }

        [Fact]
        public void OrderRefusedByTheServerKeepsTheCart()
        {
            Login("hotel", "hotel123");
            Abrir<Pedidos>("Mis pedidos");
            VerPedido<PedidoDetailPage>(5006);
            // Order 5006 has a single line, so the cart holds one line after repeating it.
            Repetir(1);
            int ultimo = PedidosDe(1003)[0].GetProperty("NroPed").GetInt32();
            // The last button of the current page's content opens the cart, as the wait below
            // confirms.
            Phone.Click(Phone.Run(() => ((StackLayout)((ContentPage)Phone.CurrentPage).Content).Children.OfType<Button>().Last()));
            Phone.WaitForPage<Carrito>();
            Finalizar("");
            Phone.WaitForPage<FechaEntrega>();
            Pulsar("btnFinalizar"); // usual delivery
            // The server refuses this order, and the app reports it instead of clearing the cart.
            Mensaje("No se ha podido finalizar el pedido");
            Phone.WaitForPage<Carrito>();
            Assert.Equal("Gaseosa lata 33 cl", Phone.Run(() => CarritoLista.carro.Single().Nombre));
            // No new order was stored: the latest number is the one read before sending.
            Assert.Equal(ultimo, PedidosDe(1003)[0].GetProperty("NroPed").GetInt32());
        }

        [Fact]
        public void SalesRepSeesCustomersOrdersAndMarksOneManaged()
        {
            Login("c/ana", "ana123");
            Phone.WaitForPage<PedidosComercial>();
            // customers 1001 and 1002 are hers, hotel (1003) has no sales rep
            var pedidos = Listados(5003);
            Assert.Contains(pedidos, p => p.NroPed == 5001);
            // Order 5005 must not be listed for this sales rep.
            Assert.DoesNotContain(pedidos, p => p.NroPed == 5005);
            var detalle = VerPedido<PedidoComercialDetailPage>(5001);
            Assert.Equal("Pedido 5001", Phone.Run(() => detalle.Title));
            Assert.Equal(new[] { "Cerveza botellín retornable 25 cl 48", "Envase retornable botellín 48", "Agua mineral 1,5 L 12" }, Lineas());
            // The manage button is offered while the order is still unmanaged.
            Assert.True(Phone.Run(() => Phone.Find<Button>("btnGestionar").IsVisible));
            Pulsar("btnGestionar");
            Alerta("Pedido gestionado");
            Phone.WaitForPage<PedidosComercial>();
            // Waits for the list to reload with order 5001 bound as "Gestionado".
            Esperar(() => Phone.Rows(Phone.Find<ListView>("ListViewPedidos")).Any(c => c.BindingContext is Pedido { NroPed: 5001, Estado: "Gestionado" }));
            VerPedido<PedidoComercialDetailPage>(5001);
            // Once managed, the order's detail hides the manage button.
            Assert.False(Phone.Run(() => Phone.Find<Button>("btnGestionar").IsVisible));
        }

        [Fact]
        public void SalesRepsOrderLinesAddUpToItsTotal()
        {
            Login("c/ana", "ana123");
            Phone.WaitForPage<PedidosComercial>();
            Listados(5003);
            VerPedido<PedidoComercialDetailPage>(5003);
            // tienda's 5 % is in the prices; the lemons are 2 bags of 6 at 0.24 each
            var importes = Phone.Run(() => Phone.Rows(Phone.Find<ListView>("ListViewLineas")).Select(c => (Articulos)c.BindingContext).ToDictionary(a => a.Nombre, a => a.PrecioTotal.Value));
            // 2 bags × 6 lemons × 0.24 = 2.88.
            Assert.Equal(2.88, importes["Limones en malla"], 2);
            // The same 78.59 the customer sees for this order in Mis pedidos.
            Assert.Equal(78.59, importes.Values.Sum(), 2);
        }
    }
}
