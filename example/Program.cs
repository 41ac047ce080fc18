// Uses the library's eight controls the way a MAUI page does: binds a view-model's data to them, changes it,
// and prints what each control handed on to its drawing component.
using System.Collections.ObjectModel;
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Telemetrias.Dados;
using Solribex.Maquina.Cadastro.Mapas.MapaShape;
using Solribex.Maquina.Cadastro.Mapas.Maui;
using Solribex.Maquina.Cadastro.Mapas.Maui.Components;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Velocity;
using Solribex.Mathematics.Model.Geographic;
using Color = Solribex.Mathematics.Model.Drawing.Color;
using Element = System.Tuple<string, float, Solribex.Mathematics.Model.Drawing.Color>;

// 1-3. Charts: bind an empty collection, then add, replace and remove elements.
var bar = new BarChartUI { ElementsCollection = [], FontSize = 16f };
// The pie binds its own empty collection, separate from the bar's.
var pie = new PieChartUI { ElementsCollection = [], FontSize = 10f };
var stacked = new StackedChartUI { ElementsCollection = [] };
// The same edits run on each chart's collection. After the three adds it holds Soja 40, Milho 35
// and Trigo 25. Index 1 then becomes Milho 30, Trigo is removed and Algodao 15 is appended, which
// leaves Soja 40, Milho 30, Algodao 15.
foreach (var data in new[] { bar.ElementsCollection, pie.ElementsCollection, stacked.ElementsCollection })
{
    data.Add(new("Soja", 40f, new Color(0, 160, 0)));
    data.Add(new("Milho", 35f, new Color(230, 200, 0)));
    data.Add(new("Trigo", 25f, new Color(200, 120, 40)));
    data[1] = new("Milho", 30f, new Color(230, 200, 0));
    // data[2] is read before Remove, so the removal is by value; Element is a System.Tuple, which
    // compares its three items structurally.
    data.Remove(data[2]);
    data.Add(new("Algodao", 15f, new Color(240, 240, 240)));
}
// Reads the component's values, not the control's, to show what the binding passed on.
Console.WriteLine($"BarChartUI      font={bar.BarChartComponent.FontSize} {Elements(bar.BarChartComponent.Elements)}");
Console.WriteLine($"PieChartUI      font={pie.PieChartComponent.FontSize} {Elements(pie.PieChartComponent.Elements)}");
Console.WriteLine($"StackedChartUI  {Elements(stacked.StackedChartComponent.Elements)}");

// 4. Compass: the control hands its values on; the component's own turns come back to the control.
var compassComponent = new CompassComponent(new SkiaSinglePrecisionScreenFactory());
// The object initializer sets these four properties after the constructor has already received the
// component.
var compass = new CompassUI(compassComponent, false) { UseEnglish = true, AllDirections = false, Angle = 45f, CompassAngle = 90f };
Console.WriteLine($"CompassUI       UseEnglish={compassComponent.UseEnglish} AllDirections={compassComponent.AllDirections} Angle={compassComponent.Angle} CompassAngle={compassComponent.CompassAngle}");
// Set on the component directly, not through the control, so the next line shows whether the
// control's Angle followed it.
compassComponent.Angle = 135f;
Console.WriteLine($"                component turned to {compassComponent.Angle} -> control Angle={compass.Angle}");

// 5. Lightbar.
var lightbar = new LightbarUI { Position = 3, Distance = 1.25f, ArrowSpacing = 20, UseMeter = true };
var lc = lightbar.LightbarComponent;
Console.WriteLine($"LightbarUI      ArrowsIndex={lc.ArrowsIndex} DistanceValue={lc.DistanceValue} ArrowSpacing={lc.ArrowSpacing} UseMeter={lc.UseMeter}");

// 6. Light bar of the line to follow: a vehicle and a line of three points, then the vehicle moves.
var tractor = Vehicle(1, -23.5, -47.5);
// The tractor starts at (-23.5, -47.5), which is 0.0002 degrees north and 0.0005 degrees east of
// the line's first point (-23.5002, -47.5005).
var barra = new BarraDeLuzUI
{
    SelectedVehicle = tractor,
    LineToFollow = new GeoPolyLine2DNavegable([new(-23.5002, -47.5005), new(-23.5002, -47.4995), new(-23.4990, -47.4995)]),
};
// If Distance is null, the interpolation prints nothing before "m"; a null edge prints "none"
// through Edge.
Console.WriteLine($"BarraDeLuzUI    bound: edge={Edge(barra.CurrentEdgeToFollow)} distance={barra.BarraDeLuz.Distance?.Value:0.00} m");
// The move replaces the whole Status, so Definir raises PropertyChanged for Status. The new point
// lies between the latitudes -23.5002 and -23.4990 of the last two points, 0.0002 degrees east of
// their shared longitude -47.4995.
tractor.Status = Status(-23.4996, -47.4993, 8, 0);
Console.WriteLine($"                moved: edge={Edge(barra.CurrentEdgeToFollow)} distance={barra.BarraDeLuz.Distance?.Value:0.00} m");

// 7. Map of the machine system.
var v1 = Vehicle(2, -23.50, -47.50);
var v2 = Vehicle(3, -23.51, -47.51);
// v2 is index 1 in Veiculos.
var map = new MapaShapeMaquinaUI { Veiculos = [v1, v2], SelectedVehicle = v2 };
// v2 moves after binding, at 6.5 km/h on heading 270.
v2.Status = Status(-23.5105, -47.5102, 6.5, 270);
// The sections are on at offset 0, off at 2 and on at 4, each 2 m wide, with a session offset of
// 1.5.
var implement = Controller(v2.Identidade, true, false, true);
map.Implements = [implement];
// Replacing index 1 turns the middle section on, giving on, on, on. The configuration's own list
// still holds the old section.
implement.Secoes[1] = new ControladorSecao(true, 2.0, new Metre(2));
var application = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(v2.Identidade));
// The telemetries are added before this application is bound; the sprayer's application further
// down is bound first and filled afterwards.
AddTelemetries(application, -23.51, -47.51);
map.DispositivosTrabalhandoPorAplicacao = [application];
// Added after binding, this joins the two pontual telemetries from AddTelemetries, making three.
application.ColecaoTelemetriaPontual.Telemetrias.Add(new(new IdentidadeTelemetria(application.Identidade), new(-23.5104, -47.5104)));
var samples = new InformacaoShapePonto { Legenda = "Amostras de solo" };
samples.Pontos.Add(new ShapePonto(new(-23.505, -47.505), 6.1, 12, 0.8, 3, 45));
samples.Pontos.Add(new ShapePonto(new(-23.506, -47.506), 5.8, 10, 0.6, 2, 40));
map.ColecaoDeInformacaoShapePonto = [samples];
// Hidden after binding; Definir raises PropertyChanged for Visivel.
samples.Visivel = false;
var flags = new ObservableCollection<ColecaoApontamentoAlarmeResumido>();
map.Bandeiras = flags;
// This collection has the same identity as application's own ColecaoApontamentoAlarmeResumido; in
// a TelemetryLayers, equal identities share one Index entry.
var flag = new ColecaoApontamentoAlarmeResumido(application.Identidade);
// The flag alarm goes in before the collection joins flags, so the collection already holds one
// alarm when it is added.
flag.Alarmes.Add(new(new IdentidadeApontamentoAlarme(application.Identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), new(-23.5106, -47.5106)));
flags.Add(flag);
map.ManobraInfo = new ManobraInfo { Size = 12f, Paint = new Color(255, 140, 0), Position = new(-23.511, -47.511), Angle = 90f, Direita = true };

var mc = map.MapaComponentMaquina;
var kd = mc.LayerPrimitiveKdTree;
Console.WriteLine($"MapaShapeMaquinaUI vehicles: {string.Join(" ", mc.Vehicles.Select((v, i) => $"[{i}] {P(v.Position)} hdg={v.Heading.Value}"))} selected={mc.SelectedVehicleIndex} floorLines={mc.UpdateSelectedVehicleFloorLines}");
Console.WriteLine($"  implements: {string.Join(" ", mc.Implementos.Select(i => string.Join(",", i.StatusSecoes.Select(s => s ? "on" : "off"))))}");
// Layers prints each layer's primitive count and marks a layer "hidden" when its Visivel is false.
Console.WriteLine($"  telemetry layers: {Layers("alarm", kd.LayerPontosKdTreeApontamentoAlarme)} {Layers("alarmSum", kd.LayerPontosKdTreeApontamentoAlarmeResumido)} {Layers("pontual", kd.LayerPontosKdTreeTelemetriaPontual)} {Layers("pontualSum", kd.LayerPontosKdTreeTelemetriaPontualResumida)}");
Console.WriteLine($"                    {Layers("intermit", kd.LayerPolylinesKdTreeTelemetriaIntermitente)} {Layers("intermitSum", kd.LayerPolylinesKdTreeTelemetriaIntermitenteResumida)} {Layers("continua", kd.LayerPolygonoKdTreeTelemetriaContinua)} {Layers("continuaSum", kd.LayerPolygonoKdTreeTelemetriaContinuaResumida)}");
Console.WriteLine($"  shape layers: {Layers("points", kd.LayerPontosKdTreeShapePontos)} {Layers("lines", kd.LayerPolylinesKdTreeShapeLinha)} {Layers("polygons", kd.LayerPolygonoKdTreeShapePoligono)}");
Console.WriteLine($"  images: {string.Join(" ", mc.Images.Select(i => $"{i.Name} x{i.Positions.Count} visible={i.Visible}"))}");
// The pattern { } m matches any non-null Manobra.
Console.WriteLine($"  manoeuvre: {(mc.Manobra is { } m ? $"size={m.Size} color={Hex(m.Paint)} at {P(m.Position)} angle={m.Angle} right={m.Direita}" : "none")}");

// 8. Work management: bind each collection empty, then add in the order the control expects.
var sprayer = Vehicle(4, -23.52, -47.52);
var worker = new WorkerManagementMaquinaUI { DispositivosTrabalhando = [] };
worker.DispositivosTrabalhando.Add(sprayer);
// The selection is set only once the sprayer is in DispositivosTrabalhando.
worker.DispositivoTrabalhandoSelecionado = sprayer;
worker.Controladores = [];
// The sections are on at 0, on at 2 and off at 4, each 2 m wide.
worker.Controladores.Add(Controller(sprayer.Identidade, true, true, false));
worker.DispositivosTrabalhandoPorAplicacao = [];
var sprayerApplication = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(sprayer.Identidade));
// The application joins while its collections are still empty; AddTelemetries then fills them one
// Add at a time.
worker.DispositivosTrabalhandoPorAplicacao.Add(sprayerApplication);
AddTelemetries(sprayerApplication, -23.52, -47.52);
var w = worker.WorkManagement.Worker;
// Shapes[0] is read without a check, so this line needs at least one shape.
Console.WriteLine($"WorkerManagementMaquinaUI shapes={w.Shapes.Count} centroid=({-w.Shapes[0].Centroid.Y:0.#####},{w.Shapes[0].Centroid.X:0.#####})");
foreach (var c in w.Controllers)
{
    Console.WriteLine($"  controller {Short(c.Id)} offset={c.Offset} sections: {string.Join(" ", c.Sections.Select(s => $"{s.Offset}m/{s.Width}m {s.Status}"))}");
    // The sprayer's application holds one summarised alarm, two pontual telemetries, one
    // summarised pontual record of three points, one edge, one summarised pair of edges, one
    // continuous polygon and one summarised polygon.
    Console.WriteLine($"    geometries: alarms={c.AlarmsSummarized.Geometries.Count} pontual={c.TelemetryPontuals.Geometries.Count} pontualSum={c.TelemetryPontualsSummarized.Geometries.Count} intermit={c.TelemetryIntermittents.Geometries.Count} intermitSum={c.TelemetryIntermittentsSummarized.Geometries.Count} continua={c.TelemetryContinuos.Geometries.Count} continuaSum={c.TelemetryContinuosSummarized.Geometries.Count}");
}
PrintDeviceWorkings("bound");
// The sprayer now moves at 7 km/h on heading 45, and the second print shows DeviceWorkings after
// the change.
sprayer.Status = Status(-23.5195, -47.5198, 7, 45);
PrintDeviceWorkings("moved");

// Top-level code may call a local function declared after the call. It reads w from the enclosing
// code, so both calls see the same Worker.
void PrintDeviceWorkings(string when)
{
    foreach (var d in w.DeviceWorkings)
    {
        Console.WriteLine($"  device working {Short(d.Id)} {when}: lat={d.Latitude:0.#####} lon={d.Longitude:0.#####} heading={d.Heading} selected={d.IsSelected}");
    }
}

// Sample messages, made the way a view-model would (as in tests/Dados.cs).
static GeoPolygon2D Square(double latitude, double longitude, double side = 0.001) =>
    new([new(latitude, longitude), new(latitude + side, longitude), new(latitude + side, longitude + side), new(latitude, longitude + side)]);

// Speed is in km/h and heading in arc degrees; both default to 0.
static StatusDispositivoTrabalhando Status(double latitude, double longitude, double speed = 0, double heading = 0) =>
    new(new StatusSensorPosicao(new Position2D(latitude, longitude), new KilometrePerHour(speed), new ArcDegree(heading)));

// number fills the Guid's last group, padded to 12 digits: 4 gives
// 00000000-0000-0000-0000-000000000004. The work outline is a 0.001-degree square whose first
// corner is the start position.
static DispositivoTrabalhando Vehicle(int number, double latitude, double longitude) =>
    new(new IdentidadeDispositivo(Guid.Parse($"00000000-0000-0000-0000-{number:D12}")), new Trabalho(Square(latitude, longitude)), Status(latitude, longitude));

// Section i sits at offset i*2.0 and is 2 m wide, so the sections touch end to end; with no bools,
// the controller has no sections.
static Controlador Controller(IdentidadeDispositivo device, params bool[] sections) =>
    new(new IdentidadeDispositivoControlando(device),
        new ConfiguracaoControlador(new SessaoDeTrabalho(1.5, [.. sections.Select((on, i) => new ControladorSecao(on, i * 2.0, new Metre(2)))])));

// One or two items of each kind of alarm and telemetry, near the given position.
static void AddTelemetries(DispositivoTrabalhandoPorAplicacao a, double lat, double lon)
{
    // Every telemetry below shares this one identity, which equals any IdentidadeTelemetria built
    // from the same application.
    var t = new IdentidadeTelemetria(a.Identidade);
    Position2D At(double dLat, double dLon) => new(lat + dLat, lon + dLon);
    // One alarm 0.0001 degrees north of the given position, and one summarised alarm at 0.0002
    // degrees north.
    a.ColecaoApontamentoAlarme.Alarmes.Add(new(new(a.Identidade, new IdentidadeAlarme("Entupimento")), At(0.0001, 0)));
    a.ColecaoApontamentoAlarmeResumido.Alarmes.Add(new(new(a.Identidade, new IdentidadeAlarme("Pressao")), At(0.0002, 0)));
    a.ColecaoTelemetriaPontual.Telemetrias.Add(new(t, At(0, 0.0001)));
    a.ColecaoTelemetriaPontual.Telemetrias.Add(new(t, At(0, 0.0002)));
    // A single summarised record whose three points carry the eastward row on, at 0.0003 to 0.0005
    // degrees.
    a.ColecaoTelemetriaPontualResumida.Telemetrias.Add(new(t, [At(0, 0.0003), At(0, 0.0004), At(0, 0.0005)]));
    // One edge running 0.0003 degrees north from the given position.
    a.ColecaoTelemetriaIntermitente.Telemetrias.Add(new(t, new(At(0, 0), At(0.0003, 0))));
    // Two joined edges: 0.0003 degrees east, then 0.0003 degrees north.
    a.ColecaoTelemetriaIntermitenteResumida.Telemetrias.Add(new(t, [new(At(0, 0), At(0, 0.0003)), new(At(0, 0.0003), At(0.0003, 0.0003))]));
    // A 0.0002-degree square with two 0.0001-degree section squares inside it: an active one at
    // the corner and an inactive one just north of it.
    a.ColecaoTelemetriaContinua.Telemetrias.Add(new(t, Square(lat, lon, 0.0002), [new(true, Square(lat, lon, 0.0001)), new(false, Square(lat + 0.0001, lon, 0.0001))]));
    // The summarised polygon is a 0.0004-degree square at the same corner.
    a.ColecaoTelemetriaContinuaResumida.Telemetrias.Add(new(t, Square(lat, lon, 0.0004)));
}

// Printing.
static string P(Position2D p) => $"({p.Latitude.ArcDegree.Value:0.#####},{p.Longitude.ArcDegree.Value:0.#####})";
// A null edge prints "none"; otherwise the edge prints as start->end.
static string Edge(GeoEdge2D? e) => e is null ? "none" : $"{P(e.Start)}->{P(e.End)}";
// Each channel prints as two uppercase hex digits after a "#".
static string Hex(Color c) => $"#{c.R:X2}{c.G:X2}{c.B:X2}";
// Each element prints as name=value followed by its colour, separated by spaces.
static string Elements(IEnumerable<Element> elements) => string.Join(" ", elements.Select(e => $"{e.Item1}={e.Item2}{Hex(e.Item3)}"));
// A visible layer adds only its count; a hidden one adds " hidden" after it.
static string Layers<T>(string name, IEnumerable<Layer<T>> layers) =>
    $"{name}[{string.Join(",", layers.Select(l => l.Primitives.Count + (l.Visivel ? "" : " hidden")))}]";
// Ids longer than 8 characters print as "..." plus their last four characters, so a Guid string
// ending in 0004 prints as "...0004".
static string Short(string id) => id.Length > 8 ? "..." + id[^4..] : id;
