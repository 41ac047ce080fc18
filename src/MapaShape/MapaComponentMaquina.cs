/*
 * Adapts the machine's vehicles, implements, alarm and telemetry collections and shape-file data
 * to the base map component's vehicles, images and layer lists. Alarm and telemetry layers live in
 * TelemetryLayers groups, which find a collection's layer by its identity through an index
 * dictionary. Shape-file and mutable layers are addressed only by position, with -1 meaning
 * append. Removing by position shifts later index entries down through RemoveIndex, so callers
 * must pass positions that match the current lists. Clear methods either drop layers or keep them
 * and empty only their primitives.
 */
using Solribex.Apresentacao.Graficos.MapaShape;
using Solribex.Drawing.Engine.SkiaSharp;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Geographic;
using ApontamentoAlarmeDados = Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados.ApontamentoAlarme;
using ApontamentoAlarmeResumidoDados = Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados.ApontamentoAlarmeResumido;
using TelemetriaContinuaGeometriaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados.TelemetriaContinuaGeometria;
using TelemetriaContinuaResumidaGeometriaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados.TelemetriaContinuaResumidaGeometria;
using TelemetriaIntermitenteDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados.TelemetriaIntermitente;
using TelemetriaIntermitenteResumidaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados.TelemetriaIntermitenteResumida;
using TelemetriaPontualDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados.TelemetriaPontual;
using TelemetriaPontualResumidaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados.TelemetriaPontualResumida;

namespace Solribex.Maquina.Cadastro.Mapas.MapaShape;

/// <summary>An implement on the map, with the status of each of its sections.</summary>
public class Implemento(IdentidadeDispositivoControlando identidade, float escala, IEnumerable<bool> statusSecoes)
{
    /// <summary>
    /// Identity of the implement's controller, taken from the controller in CreateVehicleImplement.
    /// </summary>
    public IdentidadeDispositivoControlando Identidade { get; } = identidade;

    /// <summary>
    /// Scale passed in by the caller of CreateVehicleImplement and only stored here.
    /// </summary>
    public float Escala { get; } = escala;

    /// <summary>
    /// Copied into a new list, so SetStatusFromSectionFromSelectedVehicle can change a section's
    /// status by position without touching the controller's sections.
    /// </summary>
    public List<bool> StatusSecoes { get; } = [.. statusSecoes];
}

/// <summary>
/// The map of the machine system: turns the product's vehicles, implements, telemetries, alarms and shape files
/// into the map's vehicles, images and layers.
/// </summary>
public class MapaComponentMaquina(SkiaSinglePrecisionScreenFactory screenFactory, SkiaImageFactory imageFactory)
    : MapaComponent(screenFactory, imageFactory)
{
    /// <summary>
    /// Maps a vehicle's identity to its position in the base Vehicles list. AddVehicle adds no
    /// entry, so whoever adds vehicles must fill this lookup for RemoveSpecificVehicle to find
    /// them.
    /// </summary>
    public Dictionary<IdentidadeDispositivo, int> VehiclesIndexDictionary { get; } = [];
    /// <summary>
    /// Identity-to-position lookup for implements. CreateVehicleImplement does not fill it, and
    /// ClearAllImplements empties it together with the list.
    /// </summary>
    public Dictionary<IdentidadeDispositivoControlando, int> ImplementIndexDictionary { get; } = [];
    /// <summary>
    /// Implements in creation order; a position in this list is the implementIndex used by
    /// SetStatusFromSectionFromSelectedVehicle.
    /// </summary>
    public List<Implemento> Implementos { get; } = [];
    /// <summary>
    /// Only stored here, and set through SetUpdateSelectedVehicleFloorLines.
    /// </summary>
    public bool UpdateSelectedVehicleFloorLines { get; private set; }
    /// <summary>
    /// Holds the eight alarm and telemetry layer groups and the three shape-file layer groups.
    /// </summary>
    public LayerPrimitiveKdTree LayerPrimitiveKdTree { get; } = new();
    /// <summary>
    /// Layers that can be edited one primitive at a time. They are kept apart from the shape-file
    /// layers and addressed by position.
    /// </summary>
    public Layers<Position2D> LayersPontosMutable { get; } = [];
    public Layers<GeoPolyLine2D> LayersPolylineMutable { get; } = [];
    public Layers<GeoPolygon2D> LayersPolygonoMutable { get; } = [];

    /// <summary>The images by name (the flag image is named "Bandeira") and their index.</summary>
    public Dictionary<string, int> ImageIndexDictionary => Images.Select((image, index) => (image.Name, index)).ToDictionary();

    /// <summary>
    /// Each of these returns its layer group's own Index dictionary, not a copy. Changing an entry
    /// through it changes where that group finds a collection's layer.
    /// </summary>
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexApontamentoAlarmeDictionary => LayerPrimitiveKdTree.LayerPontosKdTreeApontamentoAlarme.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexApontamentoAlarmeResumidoDictionary => LayerPrimitiveKdTree.LayerPontosKdTreeApontamentoAlarmeResumido.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexTelemetriaPontualDictionary => LayerPrimitiveKdTree.LayerPontosKdTreeTelemetriaPontual.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexTelemetriaPontualResumidoDictionary => LayerPrimitiveKdTree.LayerPontosKdTreeTelemetriaPontualResumida.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexTelemetriaIntermitenteDictionary => LayerPrimitiveKdTree.LayerPolylinesKdTreeTelemetriaIntermitente.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexTelemetriaIntermitenteResumidoDictionary => LayerPrimitiveKdTree.LayerPolylinesKdTreeTelemetriaIntermitenteResumida.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexTelemetriaContinuaDictionary => LayerPrimitiveKdTree.LayerPolygonoKdTreeTelemetriaContinua.Index;
    public Dictionary<IdentidadeDispositivoAplicando, int> IndexTelemetriaContinuaResumidoDictionary => LayerPrimitiveKdTree.LayerPolygonoKdTreeTelemetriaContinuaResumida.Index;

    /// <summary>
    /// Short private names for the layer groups, used by the one-line methods below.
    /// </summary>
    private TelemetryLayers<Position2D> ApontamentoAlarme => LayerPrimitiveKdTree.LayerPontosKdTreeApontamentoAlarme;
    private TelemetryLayers<Position2D> ApontamentoAlarmeResumido => LayerPrimitiveKdTree.LayerPontosKdTreeApontamentoAlarmeResumido;
    private TelemetryLayers<Position2D> TelemetriaPontual => LayerPrimitiveKdTree.LayerPontosKdTreeTelemetriaPontual;
    private TelemetryLayers<Position2D> TelemetriaPontualResumida => LayerPrimitiveKdTree.LayerPontosKdTreeTelemetriaPontualResumida;
    private TelemetryLayers<GeoEdge2D> TelemetriaIntermitente => LayerPrimitiveKdTree.LayerPolylinesKdTreeTelemetriaIntermitente;
    private TelemetryLayers<GeoEdge2D> TelemetriaIntermitenteResumida => LayerPrimitiveKdTree.LayerPolylinesKdTreeTelemetriaIntermitenteResumida;
    private TelemetryLayers<GeoPolygon2D> TelemetriaContinua => LayerPrimitiveKdTree.LayerPolygonoKdTreeTelemetriaContinua;
    private TelemetryLayers<GeoPolygon2D> TelemetriaContinuaResumida => LayerPrimitiveKdTree.LayerPolygonoKdTreeTelemetriaContinuaResumida;
    private Layers<Position2D> ShapePontos => LayerPrimitiveKdTree.LayerPontosKdTreeShapePontos;
    private Layers<GeoPolyLine2D> ShapeLinha => LayerPrimitiveKdTree.LayerPolylinesKdTreeShapeLinha;
    private Layers<GeoPolygon2D> ShapePoligono => LayerPrimitiveKdTree.LayerPolygonoKdTreeShapePoligono;

    #region VEHICLES, IMPLEMENTS AND IMAGES

    /// <summary>
    /// Appends a map vehicle at the position and heading from the vehicle's position-sensor status.
    /// The vehicle's position is the end of the base list.
    /// </summary>
    public void AddVehicle(DispositivoTrabalhando vehicle) =>
        Vehicles.Add(new MapaVehicle(vehicle.Status.StatusSensorPosicao.Posicao, vehicle.Status.StatusSensorPosicao.Heading));

    /// <summary>
    /// Does nothing for an unknown identity. After removal, later entries move down; for example,
    /// {A:0, B:1, C:2} with B removed becomes {A:0, C:1}, matching the shortened list.
    /// </summary>
    public void RemoveSpecificVehicle(IdentidadeDispositivo identidade)
    {
        if (VehiclesIndexDictionary.TryGetValue(identidade, out var index))
        {
            RemoveVehicle(index);
            VehiclesIndexDictionary.RemoveIndex(index);
        }
    }

    /// <summary>
    /// Clears the base list and the lookup together, so no identity points at a removed vehicle.
    /// </summary>
    public void ClearAllVehicles()
    {
        ClearVehicles();
        VehiclesIndexDictionary.Clear();
    }

    public void SetUpdateSelectedVehicleFloorLines(bool update) => UpdateSelectedVehicleFloorLines = update;

    /// <summary>
    /// Appends an implement whose section statuses are read from the controller's sections, in
    /// their order. The lookup dictionary is not updated here.
    /// </summary>
    public void CreateVehicleImplement(Controlador controlador, float escala) =>
        Implementos.Add(new Implemento(controlador.Identidade, escala, controlador.Secoes.Select(s => s.Status)));

    /// <summary>
    /// Both positions are used as given; a position outside the implement list or its sections
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public void SetStatusFromSectionFromSelectedVehicle(int implementIndex, int sectionIndex, bool status) =>
        Implementos[implementIndex].StatusSecoes[sectionIndex] = status;

    /// <summary>
    /// Empties the implements and their lookup together.
    /// </summary>
    public void ClearAllImplements()
    {
        Implementos.Clear();
        ImplementIndexDictionary.Clear();
    }

    /// <summary>
    /// Shows or hides one image by its position in Images; ImageIndexDictionary gives the position
    /// for a name.
    /// </summary>
    public void HideShowSpecificImage(bool show, int index) => Images[index].Visible = show;

    public void HideShowAllImages(bool show) => Images.ForEach(image => image.Visible = show);

    /// <summary>
    /// Removes all images, so ImageIndexDictionary is empty on its next read.
    /// </summary>
    public void ClearIcons() => Images.Clear();

    #endregion

    #region TELEMETRY AND ALARM LAYERS

    /// <summary>
    /// Builds a layer from each alarm's geometry and files it under the collection's identity. A
    /// known identity replaces its layer in place; an unknown one appends a layer and records its
    /// position. Visibility, legend and sensor come from the collection.
    /// </summary>
    public void CriarOuReemplazarApontamentoAlarme(ColecaoApontamentoAlarme colecao) => ApontamentoAlarme.CriarOuReemplazar(colecao, colecao.Alarmes.Select(x => x.Geometria));
    /// <summary>
    /// Appends each alarm's single geometry to the layer of the collection its identity names.
    /// Alarms whose collection has no layer yet are dropped.
    /// </summary>
    public void AddToApontamentoAlarme(ApontamentoAlarmeDados[] items) => ApontamentoAlarme.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => [x.Geometria]);
    /// <summary>
    /// Removes by position and moves every later identity's index down by one; identities at 0, 1
    /// and 2 with 1 removed end up at 0 and 1.
    /// </summary>
    public void ClearSpecificLayerPontosKdTreeApontamentoAlarme(int index) => ApontamentoAlarme.ClearSpecific(index);
    /// <summary>
    /// Drops every layer and every identity entry, unlike ClearAllPrimitives, which keeps both.
    /// </summary>
    public void ClearAllLayerPontosKdTreeApontamentoAlarme() => ApontamentoAlarme.ClearAll();
    /// <summary>
    /// These setters change a layer found by position and throw if the position is out of range.
    /// The new sensor comes from the given collection.
    /// </summary>
    public void ShowHideSpecificLayerApontamentoAlarme(int index, bool visivel) => ApontamentoAlarme[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaApontamentoAlarme(string? legenda, int index) => ApontamentoAlarme[index].Legenda = legenda;
    public void SetNewSensorIndexApontamentoAlarme(ColecaoApontamentoAlarme colecao, int index) => ApontamentoAlarme[index].IdentidadeSensor = colecao.IdentidadeSensor;

    /// <summary>
    /// The summarized alarm group works the same way as the alarm group above.
    /// </summary>
    public void CriarOuReemplazarApontamentoAlarmeResumido(ColecaoApontamentoAlarmeResumido colecao) => ApontamentoAlarmeResumido.CriarOuReemplazar(colecao, colecao.Alarmes.Select(x => x.Geometria));
    public void AddToApontamentoAlarmeResumido(ApontamentoAlarmeResumidoDados[] items) => ApontamentoAlarmeResumido.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => [x.Geometria]);
    public void ClearSpecificLayerPontosKdTreeApontamentoAlarmeResumido(int index) => ApontamentoAlarmeResumido.ClearSpecific(index);
    public void ClearAllLayerPontosKdTreeApontamentoAlarmeResumido() => ApontamentoAlarmeResumido.ClearAll();
    public void ShowHideSpecificLayerApontamentoAlarmeResumido(int index, bool visivel) => ApontamentoAlarmeResumido[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaApontamentoAlarmeResumido(string? legenda, int index) => ApontamentoAlarmeResumido[index].Legenda = legenda;
    public void SetNewSensorIndexApontamentoAlarmeResumido(ColecaoApontamentoAlarmeResumido colecao, int index) => ApontamentoAlarmeResumido[index].IdentidadeSensor = colecao.IdentidadeSensor;

    public void CriarOuReemplazarTelemetriaPontual(ColecaoTelemetriaPontual colecao) => TelemetriaPontual.CriarOuReemplazar(colecao, colecao.Telemetrias.Select(x => x.Geometria));
    public void AddToTelemetriaPontual(TelemetriaPontualDados[] items) => TelemetriaPontual.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => [x.Geometria]);
    public void ClearSpecificLayerPontosKdTreeTelemetriaPontual(int index) => TelemetriaPontual.ClearSpecific(index);
    public void ClearAllLayerPontosKdTreeTelemetriaPontual() => TelemetriaPontual.ClearAll();
    public void ShowHideSpecificLayerTelemetriaPontual(int index, bool visivel) => TelemetriaPontual[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaPontual(string? legenda, int index) => TelemetriaPontual[index].Legenda = legenda;
    public void SetNewSensorIndexTelemetriaPontual(ColecaoTelemetriaPontual colecao, int index) => TelemetriaPontual[index].IdentidadeSensor = colecao.IdentidadeSensor;

    /// <summary>
    /// Each summarized point telemetry carries several positions, which are flattened into one
    /// layer; telemetries with 3 and 2 positions give a layer of 5 points.
    /// </summary>
    public void CriarOuReemplazarTelemetriaPontualResumida(ColecaoTelemetriaPontualResumida colecao) => TelemetriaPontualResumida.CriarOuReemplazar(colecao, colecao.Telemetrias.SelectMany(x => x.Geometria));
    /// <summary>
    /// Here the geometry is already a sequence, so it is appended as is instead of being wrapped in
    /// a one-item array.
    /// </summary>
    public void AddToTelemetriaPontualResumida(TelemetriaPontualResumidaDados[] items) => TelemetriaPontualResumida.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => x.Geometria);
    public void ClearSpecificLayerPontosKdTreeTelemetriaPontualResumida(int index) => TelemetriaPontualResumida.ClearSpecific(index);
    public void ClearAllLayerPontosKdTreeTelemetriaPontualResumida() => TelemetriaPontualResumida.ClearAll();
    public void ShowHideSpecificLayerTelemetriaPontualResumida(int index, bool visivel) => TelemetriaPontualResumida[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaPontualResumido(string? legenda, int index) => TelemetriaPontualResumida[index].Legenda = legenda;
    public void SetNewSensorIndexTelemetriaPontualResumida(ColecaoTelemetriaPontualResumida colecao, int index) => TelemetriaPontualResumida[index].IdentidadeSensor = colecao.IdentidadeSensor;

    /// <summary>
    /// Intermittent telemetries are drawn as edges, one edge per telemetry.
    /// </summary>
    public void CriarOuReemplazarTelemetriaIntermitente(ColecaoTelemetriaIntermitente colecao) => TelemetriaIntermitente.CriarOuReemplazar(colecao, colecao.Telemetrias.Select(x => x.Geometria));
    public void AddToTelemetriaIntermitente(TelemetriaIntermitenteDados[] items) => TelemetriaIntermitente.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => [x.Geometria]);
    public void ClearSpecificLayerPolylinesKdTreeTelemetriaIntermitente(int index) => TelemetriaIntermitente.ClearSpecific(index);
    public void ClearAllLayerPolylinesKdTreeTelemetriaIntermitente() => TelemetriaIntermitente.ClearAll();
    public void ShowHideSpecificLayerTelemetriaIntermitente(int index, bool visivel) => TelemetriaIntermitente[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaIntermitente(string? legenda, int index) => TelemetriaIntermitente[index].Legenda = legenda;
    public void SetNewSensorIndexTelemetriaIntermitente(ColecaoTelemetriaIntermitente colecao, int index) => TelemetriaIntermitente[index].IdentidadeSensor = colecao.IdentidadeSensor;

    /// <summary>
    /// Summarized intermittent telemetries each give several edges, all flattened into one layer.
    /// </summary>
    public void CriarOuReemplazarTelemetriaIntermitenteResumida(ColecaoTelemetriaIntermitenteResumida colecao) => TelemetriaIntermitenteResumida.CriarOuReemplazar(colecao, colecao.Telemetrias.SelectMany(x => x.Geometria));
    public void AddTelemetriaIntermitenteResumida(TelemetriaIntermitenteResumidaDados[] items) => TelemetriaIntermitenteResumida.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => x.Geometria);
    public void ClearSpecificLayerPolylineKdTreeTelemetriaIntermitenteResumida(int index) => TelemetriaIntermitenteResumida.ClearSpecific(index);
    public void ClearAllLayerPolylineKdTreeTelemetriaIntermitenteResumida() => TelemetriaIntermitenteResumida.ClearAll();
    public void ShowHideSpecificLayerTelemetriaIntermitenteResumida(int index, bool visivel) => TelemetriaIntermitenteResumida[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaIntermitenteResumida(string? legenda, int index) => TelemetriaIntermitenteResumida[index].Legenda = legenda;
    public void SetNewSensorIndexTelemetriaIntermitenteResumida(ColecaoTelemetriaIntermitenteResumida colecao, int index) => TelemetriaIntermitenteResumida[index].IdentidadeSensor = colecao.IdentidadeSensor;

    public void CriarOuReemplazarTelemetriaContinua(ColecaoTelemetriaContinua colecao) => TelemetriaContinua.CriarOuReemplazar(colecao, colecao.Telemetrias.Select(x => x.Geometria));
    /// <summary>
    /// Builds the continuous layer only from the polygons of active sections, instead of one
    /// polygon per telemetry.
    /// </summary>
    public void CriarOuReemplazarTelemetriaContinuaPorSecao(ColecaoTelemetriaContinua colecao) => TelemetriaContinua.CriarOuReemplazar(colecao, colecao.Telemetrias.SelectMany(SecoesAtivas));
    public void AddToTelemetriaContinua(TelemetriaContinuaGeometriaDados[] items) => TelemetriaContinua.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => [x.Geometria]);
    /// <summary>
    /// Applies the same section filter to items appended later, matching layers built by
    /// CriarOuReemplazarTelemetriaContinuaPorSecao.
    /// </summary>
    public void AddToTelemetriaContinuaPorSecao(TelemetriaContinuaGeometriaDados[] items) => TelemetriaContinua.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, SecoesAtivas);
    public void ClearSpecificLayerPolygonKdTreeTelemetriaContinua(int index) => TelemetriaContinua.ClearSpecific(index);
    public void ClearAllLayerPolygonKdTreeTelemetriaContinua() => TelemetriaContinua.ClearAll();
    public void ShowHideSpecificLayerTelemetriaContinua(int index, bool visivel) => TelemetriaContinua[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaContinua(string? legenda, int index) => TelemetriaContinua[index].Legenda = legenda;
    public void SetNewSensorIndexTelemetriaContinua(ColecaoTelemetriaContinua colecao, int index) => TelemetriaContinua[index].IdentidadeSensor = colecao.IdentidadeSensor;

    public void CriarOuReemplazarTelemetriaContinuaResumida(ColecaoTelemetriaContinuaResumida colecao) => TelemetriaContinuaResumida.CriarOuReemplazar(colecao, colecao.Telemetrias.Select(x => x.Geometria));
    public void AddTelemetriaContinuaResumida(TelemetriaContinuaResumidaGeometriaDados[] items) => TelemetriaContinuaResumida.AddTo(items, x => x.Identidade.IdentidadeDispositivoAplicando, x => [x.Geometria]);
    public void ClearSpecificLayerPolygonKdTreeTelemetriaContinuaResumida(int index) => TelemetriaContinuaResumida.ClearSpecific(index);
    public void ClearAllLayerPolygonKdTreeTelemetriaContinuaResumida() => TelemetriaContinuaResumida.ClearAll();
    public void ShowHideSpecificLayerTelemetriaContinuaResumida(int index, bool visivel) => TelemetriaContinuaResumida[index].Visivel = visivel;
    public void SetNewLegendaTelemetriaContinuaResumida(string? legenda, int index) => TelemetriaContinuaResumida[index].Legenda = legenda;
    public void SetNewSensorIndexTelemetriaContinuaResumida(ColecaoTelemetriaContinuaResumida colecao, int index) => TelemetriaContinuaResumida[index].IdentidadeSensor = colecao.IdentidadeSensor;

    /// <summary>
    /// Keeps, in section order, the geometry of sections whose Status is true. Sections [on, off,
    /// on] give two polygons, and a telemetry with no active section adds none.
    /// </summary>
    private static IEnumerable<GeoPolygon2D> SecoesAtivas(TelemetriaContinuaGeometriaDados telemetria) =>
        telemetria.Secoes.Where(secao => secao.Status).Select(secao => secao.Geometria);

    #endregion

    #region SHAPE-FILE LAYERS

    /// <summary>
    /// Shared layer factory for shape-file and mutable layers. The layer copies the primitives and
    /// the sensors array into its own lists.
    /// </summary>
    private static Layer<T> NewLayer<T>(T[] primitives, Sensors[] sensors, string? legenda, int coluna, bool visivel) =>
        new(primitives) { Sensors = [.. sensors], Legenda = legenda, Coluna = coluna, Visivel = visivel };

    /// <summary>
    /// An existingIndex of -1 appends the layer. Any other value replaces the layer at that
    /// position and throws if the position is out of range.
    /// </summary>
    public void CriarOuReemplazarLayerShapePontosKdTree(Position2D[] primitives, Sensors[] sensors, string? legenda, int coluna, int existingIndex, bool visivel) =>
        ShapePontos.CriarOuReemplazar(NewLayer(primitives, sensors, legenda, coluna, visivel), existingIndex);
    /// <summary>
    /// Appends primitives to an existing layer by position, keeping its sensors, legend and column.
    /// </summary>
    public void AddToLayerKdTreePontos(int index, Position2D[] primitives) => ShapePontos[index].Primitives.AddRange(primitives);
    /// <summary>
    /// Shape-file groups keep no identity lookup, so removal only shifts later layers down by one
    /// position.
    /// </summary>
    public void ClearSpecificLayerPontosKdTreeShapePontos(int index) => ShapePontos.ClearSpecific(index);
    /// <summary>
    /// Removes the layers themselves; ClearAllPrimitives instead keeps them and empties their
    /// primitives.
    /// </summary>
    public void ClearAllLayerPontosKdTreeShapePontos() => ShapePontos.Clear();
    public void ShowHideSpecificLayerShapePontos(int index, bool visivel) => ShapePontos[index].Visivel = visivel;
    public void SetNewLegendaInformacaoShapePonto(int index, string? legenda) => ShapePontos[index].Legenda = legenda;
    public void SetNewColunaInformacaoShapePonto(int index, int coluna) => ShapePontos[index].Coluna = coluna;

    /// <summary>
    /// Line and polygon shape-file layers follow the same rules as the point layers above.
    /// </summary>
    public void CriarOuReemplazarLayerShapePolyLineKdTree(GeoPolyLine2D[] primitives, Sensors[] sensors, string? legenda, int coluna, int existingIndex, bool visivel) =>
        ShapeLinha.CriarOuReemplazar(NewLayer(primitives, sensors, legenda, coluna, visivel), existingIndex);
    public void AddToLayerKdTreePolyline(int index, GeoPolyLine2D[] primitives) => ShapeLinha[index].Primitives.AddRange(primitives);
    public void ClearSpecificLayerLinhasKdTreeShapeLinha(int index) => ShapeLinha.ClearSpecific(index);
    public void ClearAllLayerLinhasKdTreeShapeLinha() => ShapeLinha.Clear();
    public void ShowHideSpecificLayerShapeLinha(int index, bool visivel) => ShapeLinha[index].Visivel = visivel;
    public void SetNewLegendaInformacaoShapeLinha(int index, string? legenda) => ShapeLinha[index].Legenda = legenda;
    public void SetColunaInformacaoShapeLinha(int index, int coluna) => ShapeLinha[index].Coluna = coluna;

    public void CriarOuReemplazarLayerShapePolygonosKdTree(GeoPolygon2D[] primitives, Sensors[] sensors, string? legenda, int coluna, int existingIndex, bool visivel) =>
        ShapePoligono.CriarOuReemplazar(NewLayer(primitives, sensors, legenda, coluna, visivel), existingIndex);
    public void AddToLayerKdTreePolygonos(int index, GeoPolygon2D[] primitives) => ShapePoligono[index].Primitives.AddRange(primitives);
    public void ClearSpecificLayerPolygonKdTreeShapePolygon(int index) => ShapePoligono.ClearSpecific(index);
    public void ClearAllLayerPolygonsKdTreeShapePolygon() => ShapePoligono.Clear();
    public void ShowHideSpecificLayerShapePolygon(int index, bool visivel) => ShapePoligono[index].Visivel = visivel;
    public void SetNewLegendaInformacaoShapePolygono(int index, string? legenda) => ShapePoligono[index].Legenda = legenda;
    public void SetColunaInformacaoShapePolygono(int index, int coluna) => ShapePoligono[index].Coluna = coluna;

    #endregion

    #region MUTABLE LAYERS

    /// <summary>
    /// Mutable layers use the same rule as the shape-file layers: -1 appends, any other position
    /// replaces.
    /// </summary>
    public void CriarOuReemplazarLayerPontosMutable(Position2D[] primitives, Sensors[] sensors, string? legenda, int coluna, int existingIndex, bool visivel) =>
        LayersPontosMutable.CriarOuReemplazar(NewLayer(primitives, sensors, legenda, coluna, visivel), existingIndex);
    public void AddToLayerPontosMutable(int index, Position2D[] primitives) => LayersPontosMutable[index].Primitives.AddRange(primitives);
    /// <summary>
    /// Overwrites one primitive in place by its position inside the layer; both positions must
    /// exist.
    /// </summary>
    public void ReplacePontoToLayerPontosMutable(int index, int primitiveIndex, Position2D primitive) => LayersPontosMutable[index].Primitives[primitiveIndex] = primitive;
    public void ClearSpecificLayerPontosMutable(int index) => LayersPontosMutable.ClearSpecific(index);
    /// <summary>
    /// Keeps the layer and its settings but empties its primitives, unlike
    /// ClearSpecificLayerPontosMutable, which removes the layer and shifts later ones.
    /// </summary>
    public void ClearSpecificLayerPontosMutablePontos(int index) => LayersPontosMutable[index].Primitives.Clear();
    /// <summary>
    /// Drops every mutable point layer; the UI rebuild calls this before re-appending layers from
    /// the collection.
    /// </summary>
    public void ClearAllLayersPontosPrimitivesMutable() => LayersPontosMutable.Clear();
    public void ShowHideSpecificLayerPontualMutable(int index, bool visivel) => LayersPontosMutable[index].Visivel = visivel;
    public void SetNewLegendaInformacaoShapePontoMutable(int index, string? legenda) => LayersPontosMutable[index].Legenda = legenda;
    public void SetColunaInformacaoShapePontoMutable(int index, int coluna) => LayersPontosMutable[index].Coluna = coluna;

    public void CriarOuReemplazarLayerPolyLineMutable(GeoPolyLine2D[] primitives, Sensors[] sensors, string? legenda, int coluna, int existingIndex, bool visivel) =>
        LayersPolylineMutable.CriarOuReemplazar(NewLayer(primitives, sensors, legenda, coluna, visivel), existingIndex);
    public void AddToLayerPolylineMutable(int index, GeoPolyLine2D[] primitives) => LayersPolylineMutable[index].Primitives.AddRange(primitives);
    /// <summary>
    /// Replaces one polyline inside a layer, with both positions checked by the lists.
    /// </summary>
    public void ReplacePolylineToLayerPolylineMutable(int index, int primitiveIndex, GeoPolyLine2D primitive) => LayersPolylineMutable[index].Primitives[primitiveIndex] = primitive;
    public void ClearSpecificLayerPolylineMutable(int index) => LayersPolylineMutable.ClearSpecific(index);
    public void ClearSpecificLayerPolylineMutablePolyline(int index) => LayersPolylineMutable[index].Primitives.Clear();
    public void ClearAllLayersPolyLinePrimitivesMutable() => LayersPolylineMutable.Clear();
    public void ShowHideSpecificLayerPolylineMutable(int index, bool visivel) => LayersPolylineMutable[index].Visivel = visivel;
    public void SetNewLegendaInformacaoShapeLinhaMutable(int index, string? legenda) => LayersPolylineMutable[index].Legenda = legenda;
    public void SetColunaInformacaoShapeLinhaMutable(int index, int coluna) => LayersPolylineMutable[index].Coluna = coluna;

    /// <summary>
    /// Mutable polygon layers follow the same rules as the mutable point and polyline layers.
    /// </summary>
    public void CriarOuReemplazarLayerPolygonosMutable(GeoPolygon2D[] primitives, Sensors[] sensors, string? legenda, int coluna, int existingIndex, bool visivel) =>
        LayersPolygonoMutable.CriarOuReemplazar(NewLayer(primitives, sensors, legenda, coluna, visivel), existingIndex);
    public void AddToLayerPolygonosMutable(int index, GeoPolygon2D[] primitives) => LayersPolygonoMutable[index].Primitives.AddRange(primitives);
    public void ReplacePolygonToLayerPolygonMutable(int index, int primitiveIndex, GeoPolygon2D primitive) => LayersPolygonoMutable[index].Primitives[primitiveIndex] = primitive;
    public void ClearSpecificLayerPolygonMutable(int index) => LayersPolygonoMutable.ClearSpecific(index);
    public void ClearSpecificLayerPolygonMutablePolygon(int index) => LayersPolygonoMutable[index].Primitives.Clear();
    public void ClearAllLayersPolygonoPrimitivesMutable() => LayersPolygonoMutable.Clear();
    public void ShowHideSpecificLayerPolygonoMutable(int index, bool visivel) => LayersPolygonoMutable[index].Visivel = visivel;
    public void SetNewLegendaInformacaoShapePolygonoMutable(int index, string? legenda) => LayersPolygonoMutable[index].Legenda = legenda;
    public void SetColunaInformacaoShapePolygonoMutable(int index, int coluna) => LayersPolygonoMutable[index].Coluna = coluna;

    #endregion

    #region CLEAR

    /// <summary>
    /// Keeps every mutable point layer, with its sensors, legend, column and visibility, and
    /// empties only its primitives.
    /// </summary>
    public void ClearAllLayerPontosKdTreeShapePontosArray() => LayersPontosMutable.ClearPrimitives();

    public void ClearAllLayerPolylineKdTreeShapePolylineArray() => LayersPolylineMutable.ClearPrimitives();

    public void ClearAllPolygonArrayPrimitives() => LayersPolygonoMutable.ClearPrimitives();

    /// <summary>Empties every layer of the map.</summary>
    public void ClearAllPrimitives()
    {
        // Empties the primitives of all fourteen layer groups but keeps every layer, its sensors
        // and each identity index. Later AddTo calls therefore still find the layers of known
        // collections.
        var kdTree = LayerPrimitiveKdTree;
        kdTree.LayerPontosKdTreeApontamentoAlarme.ClearPrimitives();
        kdTree.LayerPontosKdTreeApontamentoAlarmeResumido.ClearPrimitives();
        kdTree.LayerPontosKdTreeTelemetriaPontual.ClearPrimitives();
        kdTree.LayerPontosKdTreeTelemetriaPontualResumida.ClearPrimitives();
        kdTree.LayerPolylinesKdTreeTelemetriaIntermitente.ClearPrimitives();
        kdTree.LayerPolylinesKdTreeTelemetriaIntermitenteResumida.ClearPrimitives();
        kdTree.LayerPolygonoKdTreeTelemetriaContinua.ClearPrimitives();
        kdTree.LayerPolygonoKdTreeTelemetriaContinuaResumida.ClearPrimitives();
        kdTree.LayerPontosKdTreeShapePontos.ClearPrimitives();
        kdTree.LayerPolylinesKdTreeShapeLinha.ClearPrimitives();
        kdTree.LayerPolygonoKdTreeShapePoligono.ClearPrimitives();
        LayersPontosMutable.ClearPrimitives();
        LayersPolylineMutable.ClearPrimitives();
        LayersPolygonoMutable.ClearPrimitives();
    }

    #endregion
}
