/*
 * Checks the document and history sections of a customer's Shell. Catalogues and invoices are
 * opened from list rows and shown in PDFReader, and their bytes are compared with the fixture PDFs
 * under the output's pdf folder. They are then saved into Phone.FilesDir and shared, and the share
 * is checked through the line it writes to Phone.Log. The purchase history tests type quantities
 * into Historial's rows, review them on ListaHistoricos and check what reaches CarritoLista.carro.
 * The helpers wait for the page or its BindingContext before touching it.
 */
using System.IO;
using System.Linq;
using ModelsDORVIVIO.Models;
using PhoneStandIn;
using ShoppingApp.Controls;
using ShoppingApp.Views;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;
using Facturas = ShoppingApp.Views.Facturas;

namespace ShoppingApp.Tests
{
    /// <summary>
    /// PDF catalogues and invoices (list, view, save, share) and the purchase history (quantities,
    /// review list, add to cart).
    /// </summary>
    public class DocumentosTests : AppTest
    {
        public DocumentosTests(ITestOutputHelper output) : base(output) { }

        /// <summary>
        /// Opens the section, waits for its list and taps the row's button whose text is texto.
        /// </summary>
        static void AbrirFila<T>(string seccion, string lista, string texto) where T : Page
        {
            // Waiting for the BindingContext lets the list rows be filled before they are
            // searched.
            var pagina = Abrir<T>(seccion);
            Esperar(() => pagina.BindingContext != null);
            // Every row must be a ViewCell whose View is a Button. The first button whose text
            // equals texto is clicked, so for invoices texto is the row's date.
            var boton = Phone.Rows(Phone.Find<ListView>(lista)).Select(c => (Button)((ViewCell)c).View).First(b => b.Text == texto);
            Phone.Click(boton);
        }

        /// <summary>
        /// Clicks the current page's toolbar item with that text; First throws if the page has no
        /// such item.
        /// </summary>
        static void Herramienta(string texto) => Phone.Click(Phone.Run(() => Phone.CurrentPage.ToolbarItems.First(t => t.Text == texto)));

        /// <summary>
        /// Waits for the PDF page to show the document and returns its bytes.
        /// </summary>
        static byte[] Documento()
        {
            var visor = Phone.Find<SfPdfViewer>("pdfViewer", Phone.WaitForPage<PDFReader>());
            // The bytes are read only once InputFileStream is set. The cast requires the viewer to
            // hold a MemoryStream.
            Esperar(() => visor.InputFileStream != null);
            return Phone.Run(() => ((MemoryStream)visor.InputFileStream).ToArray());
        }

        /// <summary>Waits for the phone's share sheet to be handed the saved file of that name.</summary>
        static void Compartido(string titulo, string nombre)
            => Esperar(() => Phone.Log.Contains($"SHARED {titulo}: {nombre} ({new FileInfo(Path.Combine(Phone.FilesDir, nombre)).Length} bytes)"));

        /// <summary>
        /// Builds the path of a fixture PDF under the test output folder, as pdf/carpeta/nombre.
        /// </summary>
        static string Pdf(string carpeta, string nombre) => Path.Combine(System.AppContext.BaseDirectory, "pdf", carpeta, nombre);

        [Fact]
        public void CatalogueIsShownSavedAndShared()
        {
            // The file is deleted first so the later comparison reads the copy this test saved.
            File.Delete(Path.Combine(Phone.FilesDir, "Catalogo_General.pdf"));
            Login("tienda", "tienda123");
            AbrirFila<Catalogos>("Catálogos", "ListViewCatalogos", "Catalogo_General");
            // The viewer must show exactly the bytes of the fixture catalogue.
            Assert.Equal(File.ReadAllBytes(Pdf("catalogos", "Catalogo_General.pdf")), Documento());

            Herramienta("Guardar");
            Assert.Equal("Fichero guardado correctamente", Alerta("Descarga de ficheros"));
            // The saved file must equal what the viewer shows.
            Assert.Equal(Documento(), File.ReadAllBytes(Path.Combine(Phone.FilesDir, "Catalogo_General.pdf")));

            Herramienta("Compartir");
            // A catalogue's share title also uses the "PDF factura: " prefix, and the logged size
            // must equal the saved file's size.
            Compartido("PDF factura: Catalogo_General", "Catalogo_General.pdf");
        }

        [Fact]
        public void SharingACatalogueNotSavedOffersToSaveIt()
        {
            // With no saved copy, Compartir cannot find the file and offers to download it.
            File.Delete(Path.Combine(Phone.FilesDir, "Ofertas_del_mes.pdf"));
            Login("tienda", "tienda123");
            AbrirFila<Catalogos>("Catálogos", "ListViewCatalogos", "Ofertas_del_mes");
            Documento();
            Herramienta("Compartir");
            // The "Error" offer comes first, then the save confirmation, and the file on the phone
            // then matches the fixture.
            Assert.Equal("No se encuentra el archivo. Desea descargarlo?", Alerta("Error"));
            Assert.Equal("Fichero guardado correctamente", Alerta("Descarga de ficheros"));
            Assert.Equal(File.ReadAllBytes(Pdf("catalogos", "Ofertas_del_mes.pdf")), File.ReadAllBytes(Path.Combine(Phone.FilesDir, "Ofertas_del_mes.pdf")));
        }

        [Fact]
        public void InvoiceIsListedShownSavedAndShared()
        {
            File.Delete(Path.Combine(Phone.FilesDir, "FAC-2003.pdf"));
            Login("tienda", "tienda123");
            // Rows are labelled dd/MM/yyyy, so the invoice of ten days ago is picked by its date
            // text.
            var fecha = System.DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy");
            AbrirFila<Facturas>("Facturas", "ListViewFacturas", fecha);
            Assert.Equal(new[] { "FAC-2003.pdf" }, Phone.Run(() => AllArticulos.objFac.Select(f => f.PDF)));   // last 12 months only
            Assert.Equal(File.ReadAllBytes(Pdf("facturas", "FAC-2003.pdf")), Documento());

            Herramienta("Guardar");
            Assert.Equal("Fichero guardado correctamente", Alerta("Descarga de ficheros"));
            // Only existence is checked here, because the bytes were compared with the fixture
            // just above.
            Assert.True(File.Exists(Path.Combine(Phone.FilesDir, "FAC-2003.pdf")));

            Herramienta("Compartir");
            // For invoices the share title keeps the .pdf extension.
            Compartido("PDF factura: FAC-2003.pdf", "FAC-2003.pdf");
        }

        [Fact]
        public void MissingInvoicePdfShowsTheAppsMessageAndGoesBack()
        {
            Login("bar", "bar123");
            // bar's invoice of 65 days ago has no PDF. The "Info" alert appears and the Facturas
            // list becomes current again.
            AbrirFila<Facturas>("Facturas", "ListViewFacturas", System.DateTime.Today.AddDays(-65).ToString("dd/MM/yyyy"));
            Assert.Equal("El PDF seleccionado no existe", Alerta("Info"));
            Phone.WaitForPage<Facturas>();
        }

        /// <summary>
        /// Opens the purchase history of the customer logged in, with an empty cart.
        /// </summary>
        static SfListView Historial()
        {
            // Clearing the cart first means the cart counts in these tests come only from the
            // history.
            Phone.Run(() => CarritoLista.carro.Clear());
            var pagina = Abrir<Historial>("Historial");
            Esperar(() => pagina.BindingContext != null);
            return Phone.Find<SfListView>("listViewHistoricos");
        }

        /// <summary>
        /// Types into the row's entry (0: Cant, 1: Cajas) of the product with that name.
        /// </summary>
        static void Teclear(SfListView lista, string nombre, int entrada, string texto) => Phone.Run(() =>
        {
            // Rows are matched by the Nombre of the bound ArticuloHistorico; First throws if no
            // row has that name.
            var fila = lista.ItemViews.Cast<StackLayout>().First(f => ((ArticuloHistorico)f.BindingContext).Nombre == nombre);
            fila.Children.OfType<Entry>().ElementAt(entrada).Text = texto;
        });

        [Fact]
        public void PurchaseHistoryQuantitiesAreReviewedAndAddedToTheCart()
        {
            Login("tienda", "tienda123");
            var lista = Historial();
            // objHist holds these five products. They are sorted before comparing, so the list's
            // own order is not checked.
            Assert.Equal(new[] { 101, 102, 120, 121, 202 }, Phone.Run(() => AllArticulos.objHist.Select(a => (int)a.Articulo).OrderBy(a => a)));
            Teclear(lista, "Aceite de oliva virgen extra 1 L", 0, "12");
            Teclear(lista, "Refresco de cola lata 33 cl", 1, "2");
            Teclear(lista, "Naranjas de mesa", 0, "2.5");
            Pulsar("btnRevisar");

            Phone.WaitForPage<ListaHistoricos>();
            var revision = Phone.Find<SfListView>("listViewHistoricos");
            var filas = Phone.Run(() => revision.ItemViews.Cast<StackLayout>().ToList());
            // After its first label, each review row shows the quantity typed and its other unit.
            // 12 units of oil show as 1 box, 2.5 kilos show 0 units, and 2 boxes show 48 units.
            Assert.Equal(new[] { "12 Unidades", "1 Cajas", "2.5 Kilos", "0 Unidades", "48 Unidades", "2 Cajas" },
                Phone.Run(() => filas.SelectMany(f => f.Children.OfType<Label>().Skip(1).Select(l => l.Text))));
            // The row of article 120 is removed with its only button, which leaves two rows.
            Phone.Click(Phone.Run(() => filas.Single(f => ((ArticuloHistorico)f.BindingContext).Articulo == 120).Children.OfType<Button>().Single()));
            Assert.Equal(2, Phone.Run(() => revision.ItemViews.Count));
            Pulsar("btnAinadir");

            Assert.Equal("Articulos añadidos satisfactoriamente al carrito", Alerta("Articulos añadidos"));
            Phone.WaitForPage<Historial>();
            Esperar(() => CarritoLista.carro.Count == 2);
            // Only 101 with 12 units and 202 with 48 units reach the cart, so the 2 boxes were
            // stored as 48 units.
            Assert.Equal(new[] { (101.0, 12.0), (202.0, 48.0) }, Phone.Run(() => CarritoLista.carro.Select(a => (a.Articulo, (double)a.Cantidad)).OrderBy(a => a)));
        }

        [Fact]
        public void PurchaseHistoryLeavesTheOffersListAsItWas()
        {
            Login("hotel", "hotel123");
            // The offers are captured before the history opens, and opening it must not change
            // AllArticulos.objArt.
            var ofertas = Phone.Run(() => AllArticulos.objArt.Select(a => a.Nombre).ToList());
            Assert.NotEmpty(ofertas);
            Historial();
            Assert.Equal(ofertas, Phone.Run(() => AllArticulos.objArt.Select(a => a.Nombre).ToList()));
        }

        [Fact]
        public void PurchaseHistoryRefusesNothingTypedAndQuantitiesNotMultiples()
        {
            Login("tienda", "tienda123");
            var lista = Historial();
            Pulsar("btnRevisar");
            // Reviewing with nothing typed is refused with this alert.
            Assert.Equal("No hay articulos a añadir al carrito, cambie las cantidades para que esten disponibles", Alerta("No hay articulos para añadir"));

            Teclear(lista, "Aceite de oliva virgen extra 1 L", 0, "12");
            Teclear(lista, "Aceite de girasol 1 L", 0, "7");
            Pulsar("btnRevisar");
            // 7 is not a multiple of 5, so the alert names that product.
            Assert.Equal("El articulo Aceite refinado de girasol tiene que ser multiplo de 5", Alerta("La cantidad del articulo es incorrecta"));
            // A second "No hay articulos para añadir" alert follows the multiple error, and
            // Historial stays current.
            Esperar(() => Phone.Dialogs.Count(d => d.Title == "No hay articulos para añadir") == 2);
            Assert.IsType<Historial>(Phone.CurrentPage);
        }
    }
}
