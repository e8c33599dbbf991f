/*
 * Unit tests of the Articulos model alone, with no app or server: each test builds a product in
 * one purchase unit, sets Cant or Cajas the way an entry would, and asserts the quantities the
 * setters derive. The handlers added with conEco stand in for bound entries that write a notified
 * value back into the same property, so the tests show those writes leave the typed values in
 * place.
 */
using ModelsDORVIVIO.Models;
using Xunit;

namespace ShoppingApp.Tests
{
    /// <summary>
    /// The quantity conversion of a product line in API mode: Cant is typed in the purchase unit
    /// (units, bags or kilos) and Cajas in boxes, and each derives the others.
    /// </summary>
    public class ArticulosTests
    {
        /// <summary>
        /// With 24 units per box and 6 per bag, the conversions give whole numbers: one box is four
        /// bags.
        /// </summary>
        static Articulos Producto(Articulos.UnidadesCompra unidad, bool conEco = false)
        {
            // isAPI is set here; the last test leaves it unset and no quantity is converted.
            var art = new Articulos { UnidadCompra = unidad, UnidadesCaja = 24, UnidadesBolsa = 6, isAPI = true };
            if (conEco)
            {
                // As a bound entry does: each notification of Cajas writes the value back.
                art.PropertyChanged += (s, e) => { if (e.PropertyName == "Cajas") art.Cajas = art.Cajas; };
            }
            return art;
        }

        [Fact]
        public void UnitsGiveBoxesAndBoxesGiveUnits()
        {
            var art = Producto(Articulos.UnidadesCompra.Unidades);
            // 30 units over 24 per box give 1.25 boxes, and Cantidad equals Cant because the
            // purchase unit is units.
            art.Cant = 30;
            Assert.Equal(30, art.Cantidad);
            Assert.Equal(1.25, art.Cajas);

            // Setting boxes works the other way: 2 × 24 = 48 units, copied back into Cant.
            art.Cajas = 2;
            Assert.Equal(48, art.Cantidad);
            Assert.Equal(48, art.Cant);
        }

        [Fact]
        public void BagsGiveUnitsAndBoxes()
        {
            var art = Producto(Articulos.UnidadesCompra.Bolsas);
            // 8 bags × 6 = 48 units, and 48 / 24 = 2 boxes.
            art.Cant = 8;
            Assert.Equal(8, art.Bolsas);
            Assert.Equal(48, art.Cantidad);
            Assert.Equal(2, art.Cajas);

            // 1 box is 24 units, which is 24 / 6 = 4 bags, and Cant follows the bags.
            art.Cajas = 1;
            Assert.Equal(24, art.Cantidad);
            Assert.Equal(4, art.Bolsas);
            Assert.Equal(4, art.Cant);
        }

        [Fact]
        public void KilosClearBoxesAndBoxesClearKilos()
        {
            var art = Producto(Articulos.UnidadesCompra.Peso);
            // Kilos and boxes do not convert into each other: setting one sets the other to 0.
            art.Cant = 2.5;
            Assert.Equal(2.5, art.Cantidad);
            Assert.Equal(0, art.Cajas);

            art.Cajas = 2;
            Assert.Equal(2, art.Cajas);
            Assert.Equal(0, art.Cantidad);
            Assert.Equal(0, art.Cant);
        }

        [Fact]
        public void ZeroOrNegativeClearsEveryQuantity()
        {
            var art = Producto(Articulos.UnidadesCompra.Bolsas);
            art.Cant = 8;
            // A negative quantity does not stay negative: it sets every quantity to 0, as does 0
            // boxes below.
            art.Cant = -1;
            Assert.Equal(0, art.Cant);
            Assert.Equal(0, art.Cantidad);
            Assert.Equal(0, art.Cajas);
            Assert.Equal(0, art.Bolsas);

            art.Cajas = 2;
            art.Cajas = 0;
            Assert.Equal(0, art.Cantidad);
            Assert.Equal(0, art.Cant);
            Assert.Equal(0, art.Bolsas);
        }

        [Fact]
        public void EchoOfTheSectionBeingTypedIsDropped()
        {
            var art = Producto(Articulos.UnidadesCompra.Unidades, conEco: true);
            art.Cant = 30;
            // isSecCant marks the quantity section as the one last typed in.
            Assert.True(art.isSecCant);
            Assert.Equal(30, art.Cantidad);
            Assert.Equal(1.25, art.Cajas);

            // Typing boxes next switches to the box section and recomputes the units.
            art.Cajas = 2;
            Assert.True(art.isSecCajas);
            Assert.False(art.isSecCant);
            Assert.Equal(48, art.Cant);
        }

        [Fact]
        public void QuantityTypedAfterBoxesCountsAndTheBoxesEchoIsDropped()
        {
            var art = Producto(Articulos.UnidadesCompra.Unidades);
            // Without the echo handler, a Cant typed after boxes replaces them: 30 / 24 = 1.25
            // boxes.
            art.Cajas = 2;
            art.Cant = 30;
            Assert.Equal(30, art.Cantidad);
            Assert.Equal(1.25, art.Cajas);

            // The quantity entry writes back the kilos the boxes gave: the boxes stay.
            art = Producto(Articulos.UnidadesCompra.Peso, conEco: true);
            // While boxes are the section in use, this handler writes Cant back whenever it
            // changes.
            art.PropertyChanged += (s, e) => { if (e.PropertyName == "Cant" && art.isSecCajas) art.Cant = art.Cant; };
            art.Cant = 2.5;
            art.Cajas = 2;
            Assert.Equal(2, art.Cajas);
            Assert.Equal(0, art.Cantidad);
            // A new value, different from the one the echo wrote back, counts as typing: the kilos
            // replace the boxes.
            art.Cant = 3;
            Assert.Equal(3, art.Cantidad);
            Assert.Equal(0, art.Cajas);
        }

        [Fact]
        public void OutsideApiModeQuantitiesAreOnlyStored()
        {
            // isAPI is left false here.
            var art = new Articulos { UnidadCompra = Articulos.UnidadesCompra.Unidades, UnidadesCaja = 24 };
            art.Cant = 30;
            Assert.Equal(30, art.Cantidad);
            // Cajas stays null because Cant is only stored.
            Assert.Null(art.Cajas);

            art.Cajas = 2;
            Assert.Equal(30, art.Cant);

            // Even outside API mode, Cantidad does not keep a negative value and reads back as 0.
            art.Cantidad = -4;
            Assert.Equal(0, art.Cantidad);
        }
    }
}
