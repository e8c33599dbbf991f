// Stand-in for the wholesaler's configuration server (/IPApi) and business server (/{NombreAPI}/api),
// not the real ones. Serves the app's HTTP API from data.json (path: --data <file> or STUB_DATA) and
// keeps orders, favourites, new customers and order states in memory while it runs.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using static Store;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:1234");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null; // the app's property names, as spelt
    o.SerializerOptions.IncludeFields = true;
    o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping; // the login shows the raw error text
});
var dataPath = builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("STUB_DATA")
    ?? new[] { AppContext.BaseDirectory, builder.Environment.ContentRootPath }.Select(d => Path.Combine(d, "data.json")).FirstOrDefault(File.Exists) ?? "data.json";
var db = Store.Load(dataPath);
Console.WriteLine($"Datos: {Path.GetFullPath(dataPath)}; instalaciones: {string.Join(", ", db.Instalaciones.Select(i => i.Id))}");
var app = builder.Build();

// ---- configuration server ----
app.MapGet("/IPApi/api/IP", (HttpContext ctx, string? idInstalacion) =>
{
    if (db.Inst(idInstalacion) is not { } i) return Err(404, "Instalación desconocida");
    var r = new Dictionary<string, string> { ["IP"] = ctx.Request.Host.Host, ["Puerto"] = (ctx.Request.Host.Port ?? ctx.Connection.LocalPort).ToString() };
    foreach (var (k, v) in db.Parametros) r[k] = i.Param.GetValueOrDefault(k, v);
    return Results.Json(r);
});
app.MapGet("/IPApi/api/Cliente", (string? idInstalacion) =>
    db.Inst(idInstalacion) is { } i ? Results.Json(new { GrupoOferta = i.Grupo }) : Err(404, "Instalación desconocida"));

// ---- business server, one request at a time (state is shared) ----
var gate = new SemaphoreSlim(1);
// each API answers the version of its installations' "VersionApi" (2 unless the data says otherwise)
foreach (var api in db.Instalaciones.GroupBy(i => i.Param.GetValueOrDefault("NombreAPI", db.Parametros["NombreAPI"])))
    Api(api.First().Param.GetValueOrDefault("VersionApi", "2"), app.MapGroup("/" + api.Key + "/api").AddEndpointFilter(async (c, next) =>
    {
        await gate.WaitAsync();
        try { if (await next(c) is IResult r) await r.ExecuteAsync(c.HttpContext); return Results.Empty; }
        finally { gate.Release(); }
    }));
app.Run();

void Api(string version, RouteGroupBuilder g)
{
    g.MapGet("/Version", () => Results.Json(double.Parse(version, CultureInfo.InvariantCulture)));
    g.MapGet("/Parametro", () => Results.Json(new { }));

    // Customers and sales reps
    g.MapPost("/Clientes", (JsonElement b) =>
        db.Clientes.FirstOrDefault(c => Same(c.Usr, S(b, "UsrWeb"))) is not { } c ? Err(400, "El usuario no existe")
        : c.Pwd != S(b, "PwdWeb") ? Err(400, "Contraseña incorrecta") : Results.Json(c.Codigo));
    g.MapGet("/Clientes/{id}", (string id) => db.Cli(id) is { } c
        ? Results.Json(new { c.Codigo, GrupoOferta = c.Grupo, c.Nombre, PwdWeb = (string?)null, UsrWeb = c.Usr }) // DataContract order
        : Err(404, "Cliente desconocido"));
    g.MapPost("/Clientes/Comercial", (JsonElement b) =>
        db.Comerciales.FirstOrDefault(r => Same(r.Usr, S(b, "UsrWeb")) && r.Pwd == S(b, "PwdWeb")) is { } r
            ? Results.Json(r.Codigo) : Err(401, "Usuario o contraseña incorrectos"));
    g.MapPost("/Clientes/Crear", (JsonElement b) =>
    {
        var n = P(b, "cliente");
        string? user = S(n, "User")?.Trim(), pwd = S(n, "Password"), nombre = S(n, "Nombre")?.Trim();
        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pwd) || string.IsNullOrEmpty(nombre)) return Err(400, "Faltan el usuario, la contraseña o el nombre");
        if (pwd.Length < 6) return Err(400, "La contraseña debe tener al menos 6 caracteres");
        if (db.Clientes.Any(c => Same(c.Usr, user))) return Err(400, $"El usuario {user} ya existe");
        var c = new Cli
        {
            Codigo = db.Clientes.Max(x => x.Codigo) + 1, Usr = user, Pwd = pwd, Nombre = $"{nombre} {S(n, "Nombre2")}".Trim(),
            Grupo = S(P(b, "clienteParam"), "GrupoOferta"), Ficha = n.Clone()
        };
        db.Clientes.Add(c);
        return Results.Json(c.Codigo);
    });

    // Catalogue
    g.MapGet("/GranFamilia", () => Results.Json(db.GranFamilias));
    g.MapGet("/Familia", () => Results.Json(db.Familias.Select(FamOut).ToList()));
    g.MapGet("/Familia/GranFamilia", (string? gfamilia) => Results.Json(db.Familias.Where(f => f.Gfamilia == D(gfamilia)).Select(FamOut).ToList()));
    g.MapGet("/Articulos/getSearchableArticulos", (string? limitTablet) =>
        Results.Json(db.Articulos.Where(p => !p.Baja && (limitTablet != "S" || !p.NoTablet)).Select(p => db.Art(p, null)).ToList()));
    g.MapGet("/ArtFam", (string? id, string? idFam) => Prods(id, (p, c) => p.Fam == D(idFam)));
    g.MapGet("/ArticulosOferta", (string? id) => Prods(id, (p, c) => db.Ofertas.Any(o => o.Art == p.Id && o.Grupo != "" && o.Grupo == c?.Grupo)));
    g.MapGet("/ArticulosOferta/Genericas", (string? id) => Prods(id, (p, c) => db.Ofertas.Any(o => o.Art == p.Id && o.Grupo == "")));
    g.MapGet("/ArticulosNovedades", (string? id) => Prods(id, (p, c) => p.Nov));
    g.MapGet("/ArticulosDestacados", (string? id) => Prods(id, (p, c) => p.Dest));
    g.MapGet("/Articulo", (string? idArticulo, string? codClient) =>
        db.Prod(idArticulo) is { } p ? Results.Json(db.Art(p, db.Cli(codClient))) : Err(404, "Artículo no encontrado"));
    g.MapGet("/Articulos/QR", (string? barra, string? codCliente) => // not found: a "null" body, which the app reports
        db.Articulos.FirstOrDefault(p => p.Barra != "" && p.Barra == barra?.Trim()) is { } p ? Results.Json(db.Art(p, db.Cli(codCliente))) : Results.Content("null", "application/json"));
    g.MapGet("/ArtiOferta", (string? idArticulo, string? codCliente, string? cantUnidades, string? cantCajas) =>
    {
        if (db.Prod(idArticulo) is not { } p) return Err(404, "Artículo no encontrado");
        var c = db.Cli(codCliente);
        double uds = D(cantUnidades), cajas = D(cantCajas);
        var vinc = p.Vinc.Select(a => db.Prod(a)).OfType<Prod>().ToList();
        if (db.OfertaDe(p, c) == null && vinc.Count == 0) return Results.Json(Array.Empty<object>()); // the app then asks /api/Articulo
        var lineas = new List<object> { Q(db.Art(p, c), cajas, p.Unidad == 2 ? uds / p.Bolsa : 0, CantDe(p, uds), uds, db.Precio(p, c).Precio * uds) };
        foreach (var v in vinc)
        {
            var d = db.Art(v, c);
            d["ArticuloReferencia"] = p.Id;
            lineas.Add(Q(d, cajas, 0, uds, uds, db.Precio(v, c).Precio * uds));
        }
        return Results.Json(lineas);
    });

    // Favourites, kept in the customer's order
    g.MapGet("/Favoritos", (string? CodCliente) => db.Cli(CodCliente) is { } c
        ? Results.Json(c.Fav.Select(a => db.Prod(a)).OfType<Prod>().Select(p => db.Art(p, c)).ToList()) : Err(404, "Cliente desconocido"));
    g.MapGet("/Favoritos/add", (string? CodCliente, string? Articulo) => Fav(CodCliente, Articulo, (f, a) => { if (!f.Contains(a)) f.Add(a); return true; }));
    g.MapGet("/Favoritos/del", (string? CodCliente, string? Articulo) => Fav(CodCliente, Articulo, (f, a) => f.Remove(a)));
    g.MapGet("/Favoritos/Orden", (string? CodCliente, string? Articulo, string? inicial, string? final) => Fav(CodCliente, Articulo, (f, a) =>
    {
        if (!f.Remove(a)) return false; // positions are 1-based: the item moves to position final
        f.Insert(Math.Clamp((int)D(final) - 1, 0, f.Count), a);
        return true;
    }));

    // Orders
    g.MapPost("/Pedido/CalculoIva", (string? codCli, JsonElement body) =>
    {
        var c = db.Cli(codCli);
        double t = 0;
        foreach (var l in Arr(body))
            if (db.Prod(N(l, "Articulo")) is { } p) t += db.Precio(p, c).Precio * N(l, "Cantidad") * (1 + p.Iva / 100);
        return Results.Json(R(t));
    });
    g.MapPost("/Pedido", (string? codCliente, string? fechaPedido, string? obser, JsonElement body) =>
    {
        if (db.Cli(codCliente) is not { } c) return Err(400, "Cliente desconocido");
        DateTime? entrega = null;
        if (!string.IsNullOrWhiteSpace(fechaPedido))
        {
            if (!DateTime.TryParseExact(fechaPedido.Trim(), new[] { "dd-MM-yyyy", "d-M-yyyy", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var f) || f < DateTime.Today)
                return Err(400, "Fecha de entrega no válida");
            entrega = f;
        }
        var lineas = new List<Linea>();
        foreach (var l in Arr(body))
        {
            double uds = N(l, "Cantidad"), cajas = N(l, "Cajas"), refArt = N(l, "ArticuloReferencia");
            if (uds <= 0 && cajas <= 0) continue;
            if (db.Prod(N(l, "Articulo")) is not { } p) return Err(400, $"Artículo desconocido: {N(l, "Articulo")}");
            if (p.Baja) return Err(400, $"Artículo descatalogado: {p.Nombre}");
            lineas.Add(db.Linea(p, c, uds, cajas, N(l, "Cant"), N(l, "Bolsas"), S(P(l, "formato"), "Descripcion"), refArt > 0 && refArt != p.Id ? (int)refArt : null));
        }
        if (lineas.Count == 0) return Err(400, "El pedido está vacío");
        return Results.Json(db.NuevoPedido(c, lineas, entrega, obser).Num);
    });
    g.MapGet("/Pedido", (string? Cliente, string? meses) => db.Cli(Cliente) is { } c
        ? Results.Json(db.Pedidos.Where(p => p.Cliente == c.Codigo && Within(p.Fecha, meses)).OrderByDescending(p => p.Fecha).Select(db.PedidoOut).ToList())
        : Err(404, "Cliente desconocido"));
    g.MapGet("/Pedido/Lineas", (string? NumPed) => db.Pedidos.FirstOrDefault(p => p.Num == D(NumPed)) is { } p
        ? Results.Json(p.Lineas.Select(l => db.LineaOut(l, db.Cli(p.Cliente))).ToList()) : Err(404, "Pedido no encontrado"));
    g.MapGet("/Comercial", (string? id) =>
    {
        if (db.Comerciales.FirstOrDefault(r => r.Codigo == D(id)) is not { } r) return Err(404, "Comercial desconocido");
        var suyos = db.Clientes.Where(c => c.Comercial == r.Codigo).Select(c => c.Codigo).ToHashSet();
        return Results.Json(db.Pedidos.Where(p => suyos.Contains(p.Cliente)).OrderByDescending(p => p.Fecha).Select(db.PedidoOut).ToList());
    });
    g.MapPost("/Clientes/Comercial/Estado", (JsonElement body) =>
    {
        if (db.Pedidos.FirstOrDefault(p => p.Num == N(body, "NroPed")) is not { } p) return Err(404, "Pedido no encontrado");
        if (p.Estado != "Pendiente") return Err(400, "El pedido ya está gestionado");
        p.Estado = "Gestionado";
        return Results.Json(db.PedidoOut(p));
    });
    g.MapGet("/Historico", (string? id) =>
    {
        if (db.Cli(id) is not { } c) return Err(404, "Cliente desconocido");
        var compras = db.Pedidos.Where(p => p.Cliente == c.Codigo).SelectMany(p => p.Lineas.Where(l => l.Ref == null).Select(l => (l.Art, p.Fecha)))
            .Concat(db.Historico.Where(h => h.Cliente == c.Codigo).Select(h => (h.Art, Fecha: DateTime.Today.AddDays(-h.Dias))));
        return Results.Json(compras.GroupBy(x => x.Art).Select(x => (p: db.Prod(x.Key), f: x.Max(y => y.Fecha))).Where(x => x.p != null).OrderByDescending(x => x.f)
            .Select(x => { var d = db.Art(x.p!, c); d["UltimaCompra"] = x.f.ToString("s"); return d; }).ToList());
    });

    // PDF: catalogues and invoices (raw bytes; 400 when the file is missing)
    g.MapGet("/Catalogo", () => Results.Json(db.Catalogos.Select(n => new { Nombre = n }).ToList()));
    g.MapGet("/Catalogo/pdf", (string? nombre) =>
        db.Catalogos.Contains(Path.GetFileNameWithoutExtension(nombre ?? "")) ? Pdf("catalogos", Path.GetFileNameWithoutExtension(nombre!) + ".pdf") : Err(400, "El catálogo no existe"));
    g.MapGet("/Facturas", (string? cliente, string? meses) => db.Cli(cliente) is { } c
        ? Results.Json(db.Facturas.Where(f => f.Cliente == c.Codigo && Within(f.Fecha, meses)).OrderByDescending(f => f.Fecha).Select(f => new { Fecha = f.Fecha.ToString("s"), PDF = f.Pdf }).ToList())
        : Err(404, "Cliente desconocido"));
    g.MapGet("/Facturas/pdf", (string? id, string? annoMes) =>
        db.Facturas.FirstOrDefault(f => f.Pdf == id && f.Fecha.ToString("yyyyMM") == annoMes) is { } f ? Pdf("facturas", f.Pdf) : Err(400, "La factura no existe"));
}

IResult Prods(string? cli, Func<Prod, Cli?, bool> keep)
{
    var c = db.Cli(cli);
    return Results.Json(db.Articulos.Where(p => !p.Baja && keep(p, c)).Select(p => db.Art(p, c)).ToList());
}
IResult Fav(string? cli, string? art, Func<List<int>, int, bool> change) =>
    db.Cli(cli) is not { } c ? Err(404, "Cliente desconocido") : db.Prod(art) is not { } p ? Err(404, "Artículo no encontrado")
    : change(c.Fav, p.Id) ? Results.Json(c.Fav.ToList()) : Err(404, "El artículo no está en favoritos");
IResult Pdf(string dir, string file)
{
    var path = Path.Combine(db.PdfDir, dir, Path.GetFileName(file));
    return File.Exists(path) ? Results.Bytes(File.ReadAllBytes(path), "application/pdf") : Err(400, "El PDF no existe");
}
static IResult Err(int status, string msg) => Results.Json(new { Message = msg }, statusCode: status);
static object FamOut(Fam f) => new { f.Familia, f.Texto, f.TextoWeb };
static bool Same(string a, string? b) => string.Equals(a, b?.Trim(), StringComparison.OrdinalIgnoreCase);
static bool Within(DateTime d, string? meses) => D(meses) <= 0 || d >= DateTime.Now.AddMonths(-(int)D(meses));
static JsonElement P(JsonElement e, string n) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(n, out var v) ? v : default;
static string? S(JsonElement e, string n) => P(e, n) is { ValueKind: JsonValueKind.String } v ? v.GetString() : null;
static double N(JsonElement e, string n) => P(e, n) switch // Newtonsoft writes NaN/Infinity as strings
{
    { ValueKind: JsonValueKind.Number } v => v.GetDouble(),
    { ValueKind: JsonValueKind.String } v => double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && double.IsFinite(x) ? x : 0,
    _ => 0
};
static IEnumerable<JsonElement> Arr(JsonElement e) => e.ValueKind == JsonValueKind.Array ? e.EnumerateArray() : Enumerable.Empty<JsonElement>();
