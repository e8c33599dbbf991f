// Stand-in for the wholesaler's business server and configuration server (not the real ones):
// the data read from data.json, the in-memory state built on it, and the pricing rules.
using System.Globalization;
using System.Text.Json;

class Inst { public string Id = "", Nombre = "", Grupo = ""; public Dictionary<string, string> Param = new(); }
class Cli { public int Codigo; public string Usr = "", Pwd = "", Nombre = ""; public string? Grupo; public int? Comercial; public double Dto; public List<int> Fav = new(); public JsonElement? Ficha; }
class Rep { public int Codigo; public string Usr = "", Pwd = "", Nombre = ""; }
class GFam { public int Gfamilia; public string Texto = "", TextoWeb = ""; }
class Fam { public int Familia; public string Texto = "", TextoWeb = ""; public int? Gfamilia; }
class Prod
{
    public int Id, Fam, Unidad; // Unidad: 0 Unidades, 1 Peso, 2 Bolsas
    public string Nombre = "", Desc = "", Barra = "";
    public double Precio, Iva, Caja = 1, Bolsa = 1, Multiplo;
    public List<string>? Formatos; public bool Nov, Dest, NoTablet, Baja; public List<int> Vinc = new(); // Baja: discontinued
}
class Oferta { public string Grupo = ""; public int Art; public double Precio; public string Texto = ""; }
// Uds is the line's Cantidad: units (Unidades, Bolsas) or kilos (Peso); Cant is in the purchase unit.
class Linea { public int Art; public double Uds, Cajas, Bolsas, Cant, Precio, Dto; public string? Formato, Oferta; public int? Ref; }
class Ped { public int Num, Cliente, Dias; public DateTime Fecha; public DateTime? Entrega; public string Estado = "Pendiente", Obs = ""; public double Total; public List<Linea> Lineas = new(); }
class Hist { public int Cliente, Art, Dias; public double Uds; }
class Fac { public int Cliente, Dias; public string Pdf = ""; public DateTime Fecha; }

class Store
{
    public Dictionary<string, string> Parametros = new();
    public List<Inst> Instalaciones = new();
    public List<Cli> Clientes = new();
    public List<Rep> Comerciales = new();
    public List<GFam> GranFamilias = new();
    public List<Fam> Familias = new();
    public List<Prod> Articulos = new();
    public List<Oferta> Ofertas = new();
    public List<Ped> Pedidos = new();
    public List<Hist> Historico = new();
    public List<Fac> Facturas = new();
    public List<string> Catalogos = new();
    public string PdfDir = "";

    public static Store Load(string path)
    {
        var o = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        var s = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), o)!;
        s.PdfDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path))!, "pdf");
        foreach (var f in s.Facturas) f.Fecha = DateTime.Today.AddDays(-f.Dias);
        foreach (var p in s.Pedidos)
        {
            var c = s.Cli(p.Cliente);
            p.Fecha = DateTime.Today.AddDays(-p.Dias).AddHours(10);
            p.Lineas = p.Lineas.Select(l => s.Prod(l.Art) is { } a ? s.Linea(a, c, l.Uds, l.Cajas > 0 || a.Unidad == 1 ? l.Cajas : l.Uds / a.Caja, 0, 0, l.Formato, l.Ref)
                                                              : throw new InvalidDataException($"pedido {p.Num}: artículo {l.Art}")).ToList();
            p.Total = R(p.Lineas.Sum(l => l.Precio * l.Uds));
        }
        return s;
    }

    public static double R(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
    public static double D(string? s) => double.TryParse(s?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

    public Inst? Inst(string? id) => Instalaciones.FirstOrDefault(i => i.Id == id?.Trim());
    public Cli? Cli(double id) => Clientes.FirstOrDefault(c => c.Codigo == id);
    public Cli? Cli(string? id) => Cli(D(id));
    public Prod? Prod(double id) => Articulos.FirstOrDefault(p => p.Id == id);
    public Prod? Prod(string? id) => Prod(D(id));

    /// <summary>The customer's offer for the product: its offer group's first, else a generic one.</summary>
    public Oferta? OfertaDe(Prod p, Cli? c) =>
        Ofertas.FirstOrDefault(o => o.Art == p.Id && o.Grupo != "" && o.Grupo == c?.Grupo) ?? Ofertas.FirstOrDefault(o => o.Art == p.Id && o.Grupo == "");

    /// <summary>Unit price for the customer: the offer price if any, else the list price less the customer's discount.</summary>
    public (double Precio, double SinOferta, string? Texto, double Dto) Precio(Prod p, Cli? c)
    {
        double dto = c?.Dto ?? 0, sin = R(p.Precio * (1 - dto / 100));
        return OfertaDe(p, c) is { } o ? (o.Precio, sin, o.Texto, 0) : (sin, sin, null, dto);
    }

    /// <summary>Quantity in the purchase unit (bags for Bolsas) from units or kilos.</summary>
    public static double CantDe(Prod p, double uds) => p.Unidad == 2 ? uds / p.Bolsa : uds;

    public Linea Linea(Prod p, Cli? c, double uds, double cajas, double cant, double bolsas, string? formato, int? refArt)
    {
        var pr = Precio(p, c);
        return new Linea
        {
            Art = p.Id, Uds = uds, Cajas = cajas, Cant = cant > 0 ? cant : CantDe(p, uds), Bolsas = bolsas > 0 ? bolsas : p.Unidad == 2 ? uds / p.Bolsa : 0,
            Precio = pr.Precio, Dto = pr.Dto, Oferta = pr.Texto, Formato = formato, Ref = refArt
        };
    }

    public Ped NuevoPedido(Cli c, List<Linea> lineas, DateTime? entrega, string? obs)
    {
        var n = DateTime.Now;
        var p = new Ped
        {
            Num = Pedidos.Select(x => x.Num).DefaultIfEmpty(5000).Max() + 1, Cliente = c.Codigo, Fecha = new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second),
            Entrega = entrega, Obs = obs ?? "", Lineas = lineas, Total = R(lineas.Sum(l => l.Precio * l.Uds))
        };
        Pedidos.Add(p);
        return p;
    }

    /// <summary>A product in the app's Articulos shape, priced for the customer (null: list price, generic offers).</summary>
    public Dictionary<string, object?> Art(Prod p, Cli? c)
    {
        var pr = Precio(p, c);
        return new()
        {
            ["Articulo"] = p.Id, ["Nombre"] = p.Nombre, ["Desc"] = p.Desc, ["Imagen"] = null, ["Precio"] = pr.Precio, ["PrecioSinOferta"] = pr.SinOferta,
            ["OfertaTxt"] = pr.Texto, ["Familia"] = p.Fam, ["FamiliaTexto"] = Familias.FirstOrDefault(f => f.Familia == p.Fam)?.Texto,
            ["UnidadCompra"] = p.Unidad, ["UnidadesCaja"] = p.Caja, ["UnidadesBolsa"] = p.Bolsa, ["Multiplo"] = p.Multiplo, ["Dto"] = pr.Dto,
            ["DescuentoImporte"] = 0, ["ArticuloReferencia"] = null, ["esFav"] = c != null && c.Fav.Contains(p.Id),
            ["listFormatos"] = p.Formatos?.Select(f => new { Descripcion = f }).ToList()
        };
    }

    /// <summary>
    /// Adds the quantities. Articulos' setters have side effects: Cant also writes Cantidad, so the
    /// order here (Cajas, Bolsas, Cant, Cantidad) is what keeps every value when the app reads it.
    /// </summary>
    public static Dictionary<string, object?> Q(Dictionary<string, object?> d, double cajas, double bolsas, double cant, double cantidad, double total)
    {
        d["Cajas"] = cajas; d["Bolsas"] = bolsas; d["Cant"] = cant; d["Cantidad"] = cantidad; d["PrecioTotal"] = R(total);
        return d;
    }

    /// <summary>An order line in the Articulos shape, with the price it was ordered at.</summary>
    public Dictionary<string, object?> LineaOut(Linea l, Cli? c)
    {
        var d = Art(Prod(l.Art)!, c);
        d["Precio"] = l.Precio; d["Dto"] = l.Dto; d["OfertaTxt"] = l.Oferta; d["ArticuloReferencia"] = l.Ref;
        if (l.Formato != null) d["formato"] = new { Descripcion = l.Formato };
        return Q(d, l.Cajas, l.Bolsas, l.Cant, l.Uds, l.Precio * l.Uds);
    }

    public object PedidoOut(Ped p) => new
    {
        NroPed = p.Num, Fecha = p.Fecha.ToString("s"), p.Total, p.Estado, p.Cliente, NombreCliente = Cli(p.Cliente)?.Nombre,
        FechaEntrega = p.Entrega?.ToString("s"), Observaciones = p.Obs
    };
}
