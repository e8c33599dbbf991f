/*
 * Exercises the product lists of a customer's Shell and checks their effect on the cart and on the
 * favourites the server keeps. Rows are found in a SfListView through the Articulos bound to each
 * item view. Buttons and stars inside a row are reached through its logical tree. Favourites are
 * checked by querying the test server's Favoritos endpoint over HTTP and polling until its list
 * matches. The barcode tests drive CBLector and ZXingScannerPage, feed a scanned code and wait for
 * the view model to settle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using ModelsDORVIVIO.Models;
using PhoneStandIn;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace ShoppingApp.Tests
{
    /// <summary>
    /// Product lists from a customer's Shell: offers (customer or generic), new and featured
    /// products, favourites (mark, unmark, reorder) and the barcode reader.
    /// </summary>
    public class OfertasTests : AppTest
    {
        public OfertasTests(ITestOutputHelper output) : base(output) { }

        /// <summary>The products the list shows now.</summary>
        static List<double> Muestra(string lista) => Phone.Run(() =>
            Phone.Find<SfListView>(lista).ItemViews.Cast<View>().Select(v => ((Articulos)v.BindingContext).Articulo).ToList());

        /// <summary>The products the list shows, once it shows some.</summary>
        static List<double> Productos(string lista)
        {
            // Because it waits for a non-empty list, this cannot be used for a list expected to
            // stay empty.
            Esperar(() => Muestra(lista).Count > 0);
            return Muestra(lista);
        }

        /// <summary>
        /// First throws when no item view is bound to that article code.
        /// </summary>
        static StackLayout Fila(string lista, double articulo) => Phone.Run(() =>
            Phone.Find<SfListView>(lista).ItemViews.Cast<StackLayout>().First(v => ((Articulos)v.BindingContext).Articulo == articulo));

        /// <summary>The first view of type T in the element's tree (the star of a row or a page).</summary>
        static T Primero<T>(Element e) where T : Element => Phone.Run(() => Buscar<T>(e));

        /// <summary>
        /// Depth first, parent before children: returns e itself when it is a T, otherwise the
        /// first match among its logical children in order, or null.
        /// </summary>
        static T Buscar<T>(Element e) where T : Element
            => e as T ?? ((IElementController)e).LogicalChildren.Select(Buscar<T>).FirstOrDefault(x => x != null);

        /// <summary>Types boxes in the row, taps its add button and waits for the app's message.</summary>
        static void Anadir(string lista, double articulo, string cajas)
        {
            var fila = Fila(lista, articulo);
            // The boxes entry is the row's last Entry.
            Phone.Run(() => fila.Children.OfType<Entry>().Last().Text = cajas);
            Tocar(fila, "Añadir al carrito");
            Mensaje("El articulo se ha añadido correctamente");
        }

        static List<double> Carrito() => Phone.Run(() => CarritoLista.carro.Select(a => a.Articulo).ToList());

        /// <summary>The customer's favourites as the server keeps them, in order.</summary>
        static List<double> EnServidor(int cliente)
        {
            using var http = new HttpClient();
            // Blocks on Result. The answer is a JSON array whose objects' Articulo field is read
            // as a number, in the server's order.
            var json = http.GetStringAsync("http://127.0.0.1:1234/ApiTienda/api/Favoritos?CodCliente=" + cliente).Result;
            return JsonDocument.Parse(json).RootElement.EnumerateArray().Select(a => a.GetProperty("Articulo").GetDouble()).ToList();
        }

        /// <summary>
        /// Polls for up to 10 s until the server's list equals esperados in order. With no
        /// esperados it waits for an empty list. The failure message shows what the server holds.
        /// </summary>
        static void Guardados(int cliente, params double[] esperados)
            => Assert.True(SpinWait.SpinUntil(() => EnServidor(cliente).SequenceEqual(esperados), 10000), "favourites: " + string.Join(", ", EnServidor(cliente)));

        /// <summary>Taps the star of a row and waits until the server holds the given favourites.</summary>
        static void Estrella(string lista, double articulo, int cliente, params double[] esperados)
        {
            // The star is the first ImageButton in the row's tree.
            Phone.Click(Primero<ImageButton>(Fila(lista, articulo)));
            Guardados(cliente, esperados);
        }

        [Fact]
        public void OffersOfTheCustomersGroupAreAddedToTheCart()
        {
            Login("bar", "bar123", "00002");
            Phone.WaitForPage<Ofertas>();
            // With installation 00002 the list shows bar's offers, 210 and 211.
            Assert.Equal(new double[] { 210, 211 }, Productos("ListViewOfertas"));
            Anadir("ListViewOfertas", 210, "1");
            var linea = Phone.Run(() => CarritoLista.carro.Single());
            Assert.Equal(210, linea.Articulo);
            // One box of 210 becomes 6 units in the cart, priced at 6.9.
            Assert.Equal(6, linea.Cantidad);
            Assert.Equal(6.9, linea.Precio);
        }

        [Fact]
        public void GenericOffersSwitchListsTheOffersForEveryone()
        {
            Login("bar", "bar123", "00004");
            Phone.WaitForPage<Ofertas>();
            // With 00004 the list shows 201 and 202 instead of bar's 210 and 211.
            Assert.Equal(new double[] { 201, 202 }, Productos("ListViewOfertas"));
        }

        [Fact]
        public void NewProductsAreOpenedAddedAndMarkedFavourite()
        {
            Login("bar", "bar123");
            Abrir<Novedades>("Novedades");
            Assert.Equal(new double[] { 101, 111, 120, 202 }, Productos("ListViewNovedades"));
            // "Ver producto" opens the detail and sets AllArticulos.objSelectArt to the tapped
            // product.
            Tocar(Fila("ListViewNovedades", 111), "Ver producto");
            Phone.WaitForPage<ProductoDetailPage>();
            Assert.Equal("Tomate triturado 400 g", Phone.Run(() => AllArticulos.objSelectArt.Nombre));
            Phone.Back();
            Phone.WaitForPage<Novedades>();

            Anadir("ListViewNovedades", 202, "1");
            Assert.Equal(new double[] { 202 }, Carrito());
            // Marking appends 202 at the end of the server's list, and unmarking restores that
            // list exactly.
            var antes = EnServidor(1001);
            Estrella("ListViewNovedades", 202, 1001, antes.Append(202).ToArray());
            Estrella("ListViewNovedades", 202, 1001, antes.ToArray());
        }

        [Fact]
        public void OneKeyQuantityTypedOnANewProductIsAdded()
        {
            Login("hotel", "hotel123");
            Abrir<Novedades>("Novedades");
            Productos("ListViewNovedades");
            var fila = Fila("ListViewNovedades", 101);
            var unidades = Phone.Run(() => fila.Children.OfType<Entry>().First());
            // The entry is cleared and then set to "5" as two separate changes, and the cart must
            // hold exactly 5 units.
            Phone.Run(() => unidades.Text = "");
            Phone.Run(() => unidades.Text = "5");
            Tocar(fila, "Añadir al carrito");
            Mensaje("El articulo se ha añadido correctamente");
            Assert.Equal(5, Phone.Run(() => CarritoLista.carro.Single().Cantidad));
        }

        [Fact]
        public void FeaturedProductsAreOpenedAddedAndMarkedFavourite()
        {
            Login("bar", "bar123", "00005");
            Abrir<Destacados>("Destacados");
            Assert.Equal(new double[] { 110, 111, 201, 210 }, Productos("ListViewDestacados"));
            Tocar(Fila("ListViewDestacados", 210), "Ver producto");
            Phone.WaitForPage<ProductoDetailPage>();
            Assert.Equal("Vino tinto Rioja crianza", Phone.Run(() => AllArticulos.objSelectArt.Nombre));
            Phone.Back();
            Phone.WaitForPage<Destacados>();

            Anadir("ListViewDestacados", 111, "1");
            Assert.Equal(new double[] { 111 }, Carrito());
            var antes = EnServidor(1001);
            Estrella("ListViewDestacados", 111, 1001, antes.Append(111).ToArray());
            Estrella("ListViewDestacados", 111, 1001, antes.ToArray());
        }

        [Fact]
        public void FavouritesAreMarkedFromOffersAndUnmarkedFromTheirListAndTheDetail()
        {
            Login("hotel", "hotel123");
            Phone.WaitForPage<Ofertas>();
            Productos("ListViewOfertas");
            // Each star appends to the server's list: the first leaves just 210, the second gives
            // 210, 211.
            Estrella("ListViewOfertas", 210, 1003, 210);
            Estrella("ListViewOfertas", 211, 1003, 210, 211);

            Abrir<Favoritos>("Favoritos");
            Assert.Equal(new double[] { 210, 211 }, Productos("ListViewFavoritos"));
            Estrella("ListViewFavoritos", 210, 1003, 211);
            // The unmarked product stays in the list, with its icon set to starE32.png.
            Assert.Equal("starE32.png", Phone.Run(() => ((Articulos)Fila("ListViewFavoritos", 210).BindingContext).favIcon));

            Tocar(Fila("ListViewFavoritos", 211), "Ver producto");
            var detalle = Phone.WaitForPage<ProductoDetailPage>();
            Esperar(() => detalle.BindingContext != null);
            // The star on the detail page unmarks 211, which leaves the server with no favourites.
            Phone.Click(Primero<ImageButton>(detalle));
            Guardados(1003);
            Phone.Back();
            Phone.WaitForPage<Favoritos>();
            // Back on Favoritos, the emptied list is hidden.
            Esperar(() => !Phone.Find<SfListView>("ListViewFavoritos").IsVisible);
        }

        [Fact]
        public void FavouritesShellOpensOnTheCustomersFavourites()
        {
            Login("bar", "bar123", "00003");
            Phone.WaitForPage<Favoritos>();
            // The favourites Shell opens on Favoritos, shown in the server's order.
            Assert.Equal(EnServidor(1001), Productos("ListViewFavoritos"));
        }

        [Fact]
        public void DraggingAFavouriteDownAndBackUpKeepsEachOrder()
        {
            var shell = Login("bar", "bar123");
            // The Ofertas page is kept so its later reload can be detected.
            var ofertas = Phone.Run(() => (Ofertas)shell.CurrentPage);
            Abrir<Favoritos>("Favoritos");
            var orden = EnServidor(1001);
            // The drag needs at least three favourites.
            Assert.True(orden.Count >= 3);
            Assert.Equal(orden, Productos("ListViewFavoritos"));

            // Drop(0, 2) moves the first favourite to third place: a, b, c, d becomes b, c, a, d,
            // and the server must then hold that order.
            Phone.Run(() => Phone.Find<SfListView>("ListViewFavoritos").Drop(0, 2));
            var abajo = new[] { orden[1], orden[2], orden[0] }.Concat(orden.Skip(3)).ToArray();
            Guardados(1001, abajo);

            // A person waits for the offers of this visit before changing tab: both pages fill AllArticulos.objArt.
            var antes = Phone.Run(() => ofertas.BindingContext);
            Abrir<Ofertas>("Ofertas");
            Esperar(() => ofertas.BindingContext != antes);
            Abrir<Favoritos>("Favoritos");
            // The favourites page must show the new order before the reverse drag.
            Esperar(() => Muestra("ListViewFavoritos").SequenceEqual(abajo));
            // Drop(2, 0) moves that favourite back to the top, restoring the original order on the
            // server.
            Phone.Run(() => Phone.Find<SfListView>("ListViewFavoritos").Drop(2, 0));
            Guardados(1001, orden.ToArray());
        }

        /// <summary>Opens the reader, scans the code and waits for the reader page's answer to it.</summary>
        static ViewModels.CBLectorViewModel Escanear(string codigo)
        {
            var lector = Abrir<CBLector>("Lector de códigos");
            // The page first looks up the code scanned last; a person waits for that answer before scanning.
            Esperar(() => lector.BindingContext is ViewModels.CBLectorViewModel primero && (primero.isVisible || primero.isNotVisible));
            Pulsar("btnEscanear");
            var camara = Phone.WaitForPage<ZXingScannerPage>();
            // Scan hands the camera page the code as an EAN-13 result.
            Phone.Run(() => camara.Scan(codigo, BarcodeFormat.EAN_13));
            lector = Phone.WaitForPage<CBLector>();
            // Requiring result to equal the code tells this answer apart from the earlier lookup.
            Esperar(() => lector.BindingContext is ViewModels.CBLectorViewModel vm && vm.result == codigo && (vm.isVisible || vm.isNotVisible));
            return Phone.Run(() => (ViewModels.CBLectorViewModel)lector.BindingContext);
        }

        [Fact]
        public void ScannedBarcodeFindsTheProductWhichIsAdded()
        {
            Login("bar", "bar123", "00003");
            Assert.Equal(210, Escanear("8410000002100").Articulo.Articulo);
            // The add block, which is the button's parent, is visible once a product is found.
            Assert.True(Phone.Run(() => ((View)Phone.Find<Button>("btnAinadir").Parent).IsVisible));
            Escribir("txtCajas", "1");
            Pulsar("btnAinadir");
            Mensaje("El articulo se ha añadido correctamente");
            Assert.Equal(new double[] { 210 }, Carrito());
        }

        [Fact]
        public void UnknownBarcodeShowsNotFound()
        {
            Login("bar", "bar123", "00003");
            // An unknown code sets isNotVisible and shows the not-found message.
            Assert.True(Escanear("8410000009999").isNotVisible);
            Mensaje("No existe ningun articulo con este código");
            // With no product found, the add block stays hidden.
            Assert.False(Phone.Run(() => ((View)Phone.Find<Button>("btnAinadir").Parent).IsVisible));
        }
    }
}
