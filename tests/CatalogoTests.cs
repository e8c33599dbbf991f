using System.Collections.Generic;
using System.Linq;
using ModelsDORVIVIO.Models;
using PhoneStandIn;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using Catalogo = ShoppingApp.Views.Catalogo;

namespace ShoppingApp.Tests
{
    /// <summary>
    /// The catalogue: product groups and families, a family's products, product detail, quantities
    /// and add to cart, and the search box.
    /// </summary>
    public class CatalogoTests : AppTest
    {
        // A new app starts with no group chosen; the static outlives the app between tests.
        public CatalogoTests(ITestOutputHelper output) : base(output) { Familia.granfam = false; }

        /// <summary>
        /// The same list holds groups or families, depending on what the Familia page is showing.
        /// </summary>
        static ListView ListaFamilias() => Phone.Find<ListView>("ListViewFamilias");

        /// <summary>
        /// Each row's view is a StackLayout with several buttons, and the first visible one carries
        /// the row's text.
        /// </summary>
        static Button Visible(Cell fila) => Phone.Run(() => ((StackLayout)((ViewCell)fila).View).Children.OfType<Button>().First(b => b.IsVisible));

        /// <summary>The texts of the rows of the Familia page shown, once they are bound.</summary>
        static List<string> Filas()
        {
            var lista = ListaFamilias();
            // Waiting for ItemsSource to be one of the two static collections makes sure the rows
            // read are the page's bound data and not an earlier list.
            Esperar(() => lista.BindingContext != null && (lista.ItemsSource == AllArticulos.objFam || lista.ItemsSource == AllArticulos.objGranFam));
            return Phone.Rows(lista).Select(f => Phone.Run(() => Visible(f).Text)).ToList();
        }

        /// <summary>Taps the row's button with that text on the Familia page shown.</summary>
        static void Elegir(string texto)
        {
            Filas();
            // Filas runs first only to wait until the rows are bound before one is tapped.
            Phone.Click(Phone.Rows(ListaFamilias()).Select(Visible).First(b => Phone.Run(() => b.Text) == texto));
        }

        /// <summary>Opens the Familias section and taps through the rows to a family's catalogue.</summary>
        static Catalogo AbrirCatalogo(params string[] filas)
        {
            Abrir<Familia>("Familias");
            foreach (var fila in filas)
            {
                // Each tap opens a new page, so the loop waits for the page to change before the
                // next Elegir reads rows; without the wait it would read the old page.
                var antes = Phone.CurrentPage;
                Elegir(fila);
                Esperar(() => Phone.CurrentPage != antes);
            }
            var pagina = Phone.WaitForPage<Catalogo>();
            Esperar(() => pagina.BindingContext != null);
            return pagina;
        }

        /// <summary>
        /// Rows are matched by the Articulos bound to them, so the order they are shown in does not
        /// matter.
        /// </summary>
        static StackLayout Fila(double articulo) => Phone.Run(() =>
            Phone.Find<SfListView>("ListViewCatalogo").ItemViews.Cast<StackLayout>().First(v => ((Articulos)v.BindingContext).Articulo == articulo));

        /// <summary>
        /// Each catalogue row has its own buttons, such as "Ver producto" and "Añadir al carrito".
        /// </summary>
        static Button Boton(StackLayout fila, string texto) => Phone.Run(() => fila.Children.OfType<Button>().First(b => b.Text == texto));

        /// <summary>Types into the entry one key at a time, as the phone's keyboard does.</summary>
        static void Teclear(Entry entrada, string texto)
        {
            // Setting each prefix raises one Text change per key: "1.5" is set as "1", then "1.",
            // then "1.5".
            for (int i = 1; i <= texto.Length; i++) Phone.Run(() => entrada.Text = texto.Substring(0, i));
        }

        /// <summary>Clicks the button and waits for the dialogs the add shows (one, or the prompt and its outcome).</summary>
        static void PulsarYEsperar(Element boton, int dialogos = 1)
        {
            // The count is taken before the click, so dialogs left over from earlier steps are not
            // counted.
            int antes = Phone.Dialogs.Count;
            Phone.Click(boton);
            Esperar(() => Phone.Dialogs.Count >= antes + dialogos);
        }

        /// <summary>Types the quantity (purchase unit) or boxes in a catalogue row and adds it to the cart.</summary>
        static void Anadir(double articulo, string cant, string cajas = null, int dialogos = 1)
        {
            // The first entry of a row is the quantity in the purchase unit and the second is
            // boxes.
            var entradas = Phone.Run(() => Fila(articulo).Children.OfType<Entry>().ToList());
            if (cant != null) Teclear(entradas[0], cant);
            if (cajas != null) Teclear(entradas[1], cajas);
            PulsarYEsperar(Boton(Fila(articulo), "Añadir al carrito"), dialogos);
        }

        /// <summary>The cart's lines as "article:price:units".</summary>
        static string Lineas() => Phone.Run(() => string.Join(",", CarritoLista.carro.Select(l => $"{l.Articulo}:{l.Precio}:{l.Cantidad}")));

        /// <summary>
        /// The search box is the Shell search handler attached to the page shown.
        /// </summary>
        static SearchHandler Buscador() => Phone.Run(() => Shell.GetSearchHandler(Phone.CurrentPage));

        static List<Articulos> Buscar(string texto)
        {
            var buscador = Buscador();
            Phone.Run(() => buscador.Query = texto);
            // A null ItemsSource means the query produced no result list, as happens with a blank
            // query.
            return Phone.Run(() => buscador.ItemsSource?.Cast<Articulos>().ToList());
        }

        /// <summary>
        /// Calls the handler's selection as a tap on a result would, so any Articulos can be
        /// passed, even one the server does not have.
        /// </summary>
        static void Escoger(Articulos resultado) => Phone.Run(() => ((ISearchHandlerController)Buscador()).ItemSelected(resultado));

        [Fact]
        public void GroupsListTheirFamilies()
        {
            // Installation 00000 shows the three groups before any family.
            Login("tienda", "tienda123");
            var grupos = Abrir<Familia>("Familias");
            Assert.Equal(new[] { "Alimentación", "Bebidas", "Droguería" }, Filas());
            Elegir("Bebidas");
            Esperar(() => Phone.CurrentPage != grupos);
            Assert.Equal(new[] { "Refrescos y aguas", "Vinos y cervezas" }, Filas());
        }

        [Fact]
        public void GroupsLeaveTheOffersListAsItWas()
        {
            Login("hotel", "hotel123");
            // After login objArt already holds a list, and it must come out unchanged after the
            // group rows are loaded.
            var ofertas = Phone.Run(() => AllArticulos.objArt.Select(a => a.Nombre).ToList());
            Assert.NotEmpty(ofertas);
            Abrir<Familia>("Familias");
            Filas();
            Assert.Equal(ofertas, Phone.Run(() => AllArticulos.objArt.Select(a => a.Nombre).ToList()));
        }

        [Fact]
        public void FamiliesOpenTheirProductsMarkedWhenInTheCart()
        {
            // Installation 00002 lists every family directly, with no group level.
            Login("tienda", "tienda123", "00002");
            Abrir<Familia>("Familias");
            Assert.Equal(new[] { "Aceites", "Conservas", "Frutas y verduras", "Refrescos y aguas", "Vinos y cervezas", "Limpieza", "Envases" }, Filas());
            AbrirCatalogo("Aceites");
            // 101 carries its group offer price of 5.95, and 102 its list price less the
            // customer's discount, 2.28.
            Assert.Equal(new[] { "101:5.95", "102:2.28" }, AllArticulos.objCat.Select(a => $"{a.Articulo}:{a.Precio}"));
            Assert.DoesNotContain(AllArticulos.objCat, a => a.LblAinadido);
            // Going back and reopening the family reloads objCat, and LblAinadido then marks only
            // the product in the cart.
            Anadir(101, "12");

            Phone.Back();
            AbrirCatalogo("Aceites");
            Assert.Equal(new[] { "101:True", "102:False" }, AllArticulos.objCat.Select(a => $"{a.Articulo}:{a.LblAinadido}"));
        }

        [Fact]
        public void EmptyFamilySaysSoAndStays()
        {
            Login("tienda", "tienda123", "00002");
            Abrir<Familia>("Familias");
            Elegir("Limpieza");
            // An empty family shows only an alert, and the app stays on the Familia page.
            Assert.Equal("La categoria esta vacia", Alerta("Info"));
            Assert.IsType<Familia>(Phone.CurrentPage);
        }

        [Fact]
        public void ProductDetailShowsPriceFavouriteAndFormatsAndAddsInTheChosenFormat()
        {
            Login("tienda", "tienda123", "00003");
            AbrirCatalogo("Aceites");
            Phone.Click(Boton(Fila(101), "Ver producto"));
            var pagina = Phone.WaitForPage<ProductoDetailPage>();
            Esperar(() => pagina.BindingContext != null);
            // The detail page is laid out as a ScrollView holding a StackLayout whose first child
            // holds the labels, the favourite button and the format picker.
            var vista = Phone.Run(() => ((StackLayout)((StackLayout)((ScrollView)pagina.Content).Content).Children[0]).Children);
            var producto = AllArticulos.objSelectArt;
            Assert.Equal(5.95, producto.Precio);
            Assert.Equal(new[] { "Aceite de oliva virgen extra 1 L", "Aceite de oliva virgen extra, botella de 1 litro" }, Phone.Run(() => vista.OfType<Label>().Take(2).Select(l => l.Text)));
            var favorito = Phone.Run(() => vista.OfType<ImageButton>().Single());
            // When the favourite button is hidden, the lambda yields null, so this assertion also
            // checks that it is visible.
            Assert.Equal("starF32.png", Phone.Run(() => favorito.IsVisible ? ((FileImageSource)favorito.Source).File : null));
            var formatos = Phone.Run(() => vista.OfType<Picker>().Single());
            Assert.True(Phone.Run(() => formatos.IsVisible));
            Assert.False(producto.LblAinadido);

            // Index 1 picks the second format, "Garrafa 5 L", which the cart line keeps.
            Phone.Run(() => formatos.SelectedIndex = 1);
            // 2 boxes give 24 units, so the line is 24 × 5.95 = 142.8.
            Teclear(Phone.Find<Entry>("txtCajas"), "2");
            PulsarYEsperar(Phone.Find<Button>("btnAinadir"));
            Assert.Equal("El articulo se ha añadido correctamente", Alerta("Info"));
            Assert.Equal("101:5.95:24", Lineas());
            Assert.Equal("Garrafa 5 L", CarritoLista.carro[0].formato.Descripcion);
            Assert.Equal(142.8, CarritoLista.Total, 6);
            Assert.True(producto.LblAinadido);
        }

        [Fact]
        public void ProductNotFoundShowsTheLoadError()
        {
            Login("tienda", "tienda123");
            Abrir<Familia>("Familias");
            // Article 999 is not in the server's data, so loading its detail fails with the load
            // error.
            Escoger(new Articulos { Articulo = 999, Nombre = "Retirado" });
            Assert.Equal("Error en la carga de los articulos", Alerta("Info"));
        }

        // Offer price of the customer's group, list price less discount through /api/Articulo (no
        // offer, no linked line), the deposit linked to the beer, and units typed as boxes, bags, kilos.
        [Theory]
        [InlineData("tienda", "Aceites", 101, "12", null, "101:5.95:12", 71.4)]
        [InlineData("tienda", "Aceites", 102, "10", null, "102:2.28:10", 22.8)]
        [InlineData("bar", "Vinos y cervezas", 211, "24", null, "211:0.52:24,900:0.1:24", 14.88)]
        [InlineData("tienda", "Aceites", 101, null, "2", "101:5.95:24", 142.8)]
        [InlineData("tienda", "Frutas y verduras", 121, "6", null, "121:0.24:36", 8.64)]
        [InlineData("tienda", "Frutas y verduras", 120, "1.5", null, "120:1.23:1.5", 1.845)]
        public void QuantityAddsTheLinesPricedForTheCustomer(string usuario, string familia, double articulo, string cant, string cajas, string lineas, double total)
        {
            Login(usuario, usuario + "123", "00002");
            AbrirCatalogo(familia);
            Anadir(articulo, cant, cajas);
            Assert.Equal("El articulo se ha añadido correctamente", Alerta("Info"));
            Assert.Equal(lineas, Lineas());
            Assert.Equal(total, CarritoLista.Total, 6);
        }

        [Theory]
        [InlineData("Si", "101:5.95:24", 142.8)]
        [InlineData("No", "101:5.95:12", 71.4)]
        public void ProductAlreadyInTheCartAsksToReplaceIt(string respuesta, string lineas, double total)
        {
            Login("tienda", "tienda123", "00002");
            AbrirCatalogo("Aceites");
            Anadir(101, "12");
            // The queued answer replies to the duplicate prompt. "Si" is followed by an overwrite
            // message, so that add waits for 2 dialogs, while "No" waits for the prompt alone.
            Phone.Answers.Enqueue(respuesta);
            Anadir(101, "24", dialogos: respuesta == "Si" ? 2 : 1);
            Assert.Equal("Desea reemplazar el valor nuevo por el anterior?", Alerta("Articulo duplicado"));
            // With "No", the last Info alert is still the one from the first add.
            Assert.Equal(respuesta == "Si" ? "El articulo se ha sobrescrito correctamente" : "El articulo se ha añadido correctamente", Alerta("Info"));
            Assert.Equal(lineas, Lineas());
            Assert.Equal(total, CarritoLista.Total, 6);
        }

        // The beer's deposit line, and lemons typed in bags (Cant 6, Cantidad 36): each replaced
        // line comes off the total with what it added.
        [Theory]
        [InlineData("bar", "Vinos y cervezas", 211, "24", "48", "211:0.52:48,900:0.1:48", 29.76)]
        [InlineData("tienda", "Frutas y verduras", 121, "6", "12", "121:0.24:72", 17.28)]
        public void ReplacingALineTakesOffWhatEachOfItsLinesAdded(string usuario, string familia, double articulo, string antes, string despues, string lineas, double total)
        {
            // Only the new lines count in the total: 48 × 0.52 + 48 × 0.1 = 29.76, and 12 bags are
            // 72 units × 0.24 = 17.28.
            Login(usuario, usuario + "123", "00002");
            AbrirCatalogo(familia);
            Anadir(articulo, antes);
            Phone.Answers.Enqueue("Si");
            Anadir(articulo, despues, dialogos: 2);
            Assert.Equal("El articulo se ha sobrescrito correctamente", Alerta("Info"));
            Assert.Equal(lineas, Lineas());
            Assert.Equal(total, CarritoLista.Total, 6);
        }

        // The tuna's offer line is the same article.
        [Fact]
        public void DecliningAReplacementLeavesTheLineAsItWas()
        {
            Login("tienda", "tienda123", "00002");
            AbrirCatalogo("Conservas");
            // Product 110 has itself as a linked product in data-tests.json, so one add makes two
            // lines of 110, each with 3 units.
            Anadir(110, "3");
            // Declining twice checks that a refused replacement leaves quantities and total
            // unchanged: 6 × 3.04 = 18.24.
            for (int i = 0; i < 2; i++)
            {
                Phone.Answers.Enqueue("No");
                Anadir(110, "5");
            }
            Assert.Equal("110:3.04:3,110:3.04:3", Lineas());
            Assert.Equal(3, Phone.Run(() => CarritoLista.carro[0].Cant));
            Assert.Equal(18.24, CarritoLista.Total, 6);
        }

        [Fact]
        public void ReplacementThatCannotBeFetchedKeepsTheOldLines()
        {
            Login("bar", "bar123", "00002");
            AbrirCatalogo("Vinos y cervezas");
            Anadir(211, "24");
            // Nothing is expected to answer on port 1, so fetching the replacement fails. The
            // address is restored afterwards so later requests reach the server again.
            var ip = IPClient.IP;
            Phone.Run(() => IPClient.IP = "http://127.0.0.1:1");
            Phone.Answers.Enqueue("Si");
            Anadir(211, "48", dialogos: 2);
            Phone.Run(() => IPClient.IP = ip);
            Assert.DoesNotContain(Phone.Dialogs, d => d.Message == "El articulo se ha sobrescrito correctamente");
            Assert.Equal("211:0.52:24,900:0.1:24", Lineas());
            Assert.Equal(14.88, CarritoLista.Total, 6);
        }

        [Fact]
        public void SearchListsMatchingProductsAndOpensTheChosenOne()
        {
            Login("tienda", "tienda123");
            var familias = Abrir<Familia>("Familias");
            Filas();
            // A blank query gives no result list.
            Assert.Null(Buscar(" "));
            // The upper-case query still finds three products, so the match does not depend on
            // case.
            var resultados = Buscar("ACEITE");
            Assert.Equal(new[] { 101d, 102, 110 }, resultados.Select(a => a.Articulo));
            Escoger(resultados[1]);
            Phone.WaitForPage<ProductoDetailPage>();
            // The detail page is shown before its product loads, so the wait is on objSelectArt
            // becoming the chosen result, 102.
            Esperar(() => AllArticulos.objSelectArt.Articulo == 102 && Phone.CurrentPage.BindingContext != null);
        }

        [Fact]
        public void SearchOpensAFamilysCatalogue()
        {
            // With installation 00005 the search also lists families, and such a result is tagged
            // "s" and opens that family's catalogue.
            Login("tienda", "tienda123", "00005");
            Abrir<Familia>("Familias");
            Filas();
            var resultados = Buscar("conser");
            Assert.Equal(new[] { "Conservas:s" }, resultados.Select(a => $"{a.Nombre}:{a.ClaveSearch}"));
            Escoger(resultados[0]);
            var pagina = Phone.WaitForPage<Catalogo>();
            Esperar(() => pagina.BindingContext != null);
            Assert.Equal(new[] { 110d, 111 }, AllArticulos.objCat.Select(a => a.Articulo));
        }

        [Fact]
        public void SearchOpensAGroupsFamilies()
        {
            // With installation 00007 a group result is tagged "g", and choosing it opens the
            // group's families.
            Login("tienda", "tienda123", "00007");
            var grupos = Abrir<Familia>("Familias");
            Filas();
            var resultados = Buscar("beb");
            Assert.Equal(new[] { "Bebidas:g" }, resultados.Select(a => $"{a.Nombre}:{a.ClaveSearch}"));
            Escoger(resultados[0]);
            Esperar(() => Phone.CurrentPage != grupos);
            Assert.Equal(new[] { "Refrescos y aguas", "Vinos y cervezas" }, Filas());
        }
    }
}
