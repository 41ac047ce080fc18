/*
 * Exercises MapaShapeMaquinaUI the way a page binds it: each test assigns or changes the control's
 * observable collections and domain objects, then reads the state mirrored into its
 * MapaComponentMaquina. The cases cover vehicles and their index dictionary, the selected vehicle
 * following its status, implements and their section states, and one KD-tree layer per
 * device-at-application collection. They also cover flag alarms shown as one image, fixed and
 * mutable shape-file layers, the manoeuvre and the full clear. A recurring rule: an item that is
 * removed, replaced, cleared or bound away must stop driving the map. The tests check this by
 * changing such an item afterwards and asserting that nothing moved.
 */
using System.Collections.ObjectModel;
using Solribex.Apresentacao.Graficos.MapaShape;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Telemetrias.Dados;
using Solribex.Maquina.Cadastro.Mapas.MapaShape;
using Solribex.Maquina.Cadastro.Mapas.Maui.Components;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Tests;

public class MapaShapeMaquinaUITests
{
    /// <summary>
    /// xUnit creates a new instance of the test class for each test, so each test starts with its
    /// own control and map.
    /// </summary>
    private readonly MapaShapeMaquinaUI _ui = new();

    /// <summary>
    /// The map is read through the control each time. Tests that keep mapa or kd in a local expect
    /// those same objects to carry later changes.
    /// </summary>
    private MapaComponentMaquina Mapa => _ui.MapaComponentMaquina;

    /// <summary>
    /// P1 matches Dados.Veiculo's default coordinates and the first corner of Poligono. P2 and P3
    /// each step 0.1 degree further south and west.
    /// </summary>
    private static readonly Position2D P1 = new(-23.5, -47.5), P2 = new(-23.6, -47.6), P3 = new(-23.7, -47.7);
    /// <summary>
    /// This is the edge that each intermittent telemetry in Preencher carries.
    /// </summary>
    private static readonly GeoEdge2D Aresta = new(P1, P2);
    private static readonly GeoPolygon2D Poligono = Dados.Quadrado(-23.5, -47.5);

    [Fact]
    public void Veiculos_are_added_removed_and_reset_on_the_map()
    {
        var (a, b) = (Dados.Veiculo(-23.5, -47.5), Dados.Veiculo(-23.6, -47.6));
        ObservableCollection<DispositivoTrabalhando> veiculos = [a];
        // Veiculos is bound with a alone and b is added afterwards, so the asserted order [P1, P2]
        // covers both the initial copy and a later add.
        _ui.Veiculos = veiculos;
        veiculos.Add(b);
        Assert.Equal([P1, P2], Mapa.Vehicles.Select(v => v.Position));

        // Removing a shifts b down, so the index dictionary, keyed by device identity, must now
        // give 0 for b.
        veiculos.Remove(a);
        Assert.Equal([P2], Mapa.Vehicles.Select(v => v.Position));
        Assert.Equal(0, Mapa.VehiclesIndexDictionary[b.Identidade]);
        // A re-added device goes to the end, index 1, not back to its old slot.
        veiculos.Add(a);
        Assert.Equal(1, Mapa.VehiclesIndexDictionary[a.Identidade]);
        // Adding an identity that is already on the map is expected to throw. Assert.Throws
        // demands exactly Exception, not a derived type.
        Assert.Throws<Exception>(() => veiculos.Add(a));

        // Clear raises a reset, and both the vehicle list and the identity index must end empty.
        veiculos.Clear();
        Assert.Empty(Mapa.Vehicles);
        Assert.Empty(Mapa.VehiclesIndexDictionary);
    }

    [Fact]
    public void Veiculos_and_Bandeiras_bound_again_show_only_the_new_collection()
    {
        var (a, b) = (Dados.Veiculo(-23.5, -47.5), Dados.Veiculo(-23.6, -47.6));
        _ui.Veiculos = [a];
        // The second binding still contains a. The map must hold [P1, P2] with no duplicate of a,
        // so the old collection's vehicles are dropped before the new ones are added.
        _ui.Veiculos = [a, b];
        Assert.Equal([P1, P2], Mapa.Vehicles.Select(v => v.Position));

        // Builds a collection holding a single flag alarm at the given position, under an identity
        // built from a.
        ColecaoApontamentoAlarmeResumido Bandeira(Position2D posicao)
        {
            var colecao = new ColecaoApontamentoAlarmeResumido(new IdentidadeDispositivoAplicando(a.Identidade));
            colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarme(colecao.Identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), posicao));
            return colecao;
        }
        _ui.Bandeiras = [Bandeira(P1)];
        // Rebinding drops the first collection's flag, so one image remains, holding only P2.
        _ui.Bandeiras = [Bandeira(P2)];
        Assert.Equal([P2], Assert.Single(Mapa.Images).Positions);
    }

    [Fact]
    public void SelectedVehicle_is_selected_and_follows_its_status()
    {
        var (a, b) = (Dados.Veiculo(-23.5, -47.5), Dados.Veiculo(-23.6, -47.6));
        _ui.Veiculos = [a, b];
        // b is second in Veiculos, so its map index is 1.
        _ui.SelectedVehicle = b;
        Assert.Equal(1, Mapa.SelectedVehicleIndex);

        // A status at 10 km/h moves the vehicle to P3, turns it to 90 degrees and sets the
        // floor-line update flag.
        b.Status = Dados.Status(-23.7, -47.7, velocidade: 10, heading: 90);
        Assert.Equal((P3, new ArcDegree(90)), (Mapa.Vehicles[1].Position, Mapa.Vehicles[1].Heading));
        Assert.True(Mapa.UpdateSelectedVehicleFloorLines);

        // A status at 0.5 km/h still changes the position, to P1. The heading of 180 is not taken
        // (it stays 90), and the floor-line flag turns false.
        b.Status = Dados.Status(-23.5, -47.5, velocidade: 0.5, heading: 180);
        Assert.Equal((P1, new ArcDegree(90)), (Mapa.Vehicles[1].Position, Mapa.Vehicles[1].Heading));
        Assert.False(Mapa.UpdateSelectedVehicleFloorLines);

        // Null clears the selection, leaving -1.
        _ui.SelectedVehicle = null!;
        Assert.Equal(-1, Mapa.SelectedVehicleIndex);
        // A device from Dados.Veiculo() has a new Guid and is not in Veiculos, so selecting it is
        // expected to throw.
        Assert.Throws<Exception>(() => _ui.SelectedVehicle = Dados.Veiculo());
    }

    [Fact]
    public void Implements_carry_their_sections_status()
    {
        // A controller for a random device with two sections, on then off. No vehicle with that
        // identity is bound.
        var controlador = Dados.Controlador(new IdentidadeDispositivo(Guid.NewGuid()), true, false);
        _ui.Implements = [controlador];
        var implemento = Assert.Single(Mapa.Implementos);
        Assert.Equal([true, false], implemento.StatusSecoes);

        // Replacing a section on the controller after binding must reach the implement that is
        // already on the map.
        controlador.Secoes[1] = new ControladorSecao(true, 2, new Metre(2));
        Assert.Equal([true, true], implemento.StatusSecoes);

        // Clears the collection bound above, reached through the getter. The implement list and
        // the index dictionary must both end empty.
        _ui.Implements.Clear();
        Assert.Empty(Mapa.Implementos);
        Assert.Empty(Mapa.ImplementIndexDictionary);

        // An implement cleared, removed or bound away no longer drives the one that takes its place.
        var identidade = controlador.Identidade.IdentidadeDispositivo;
        // All three share the cleared controller's device identity, so any subscription left
        // behind would land on the same map implement. removido is added and then removed,
        // desligado is added and then its collection is bound away, and only substituto stays
        // bound.
        var (removido, desligado, substituto) = (Dados.Controlador(identidade, false), Dados.Controlador(identidade, false), Dados.Controlador(identidade, false));
        _ui.Implements.Add(removido);
        _ui.Implements.Remove(removido);
        _ui.Implements.Add(desligado);
        _ui.Implements = [substituto];
        // Turning section 0 on in every detached controller must leave the bound controller's
        // [false] intact.
        foreach (var antigo in new[] { controlador, removido, desligado })
        {
            antigo.Secoes[0] = new ControladorSecao(true, 0, new Metre(2));
        }
        Assert.Equal([false], Assert.Single(Mapa.Implementos).StatusSecoes);
    }

    [Fact]
    public void DispositivosTrabalhandoPorAplicacao_give_one_layer_per_collection()
    {
        var (primeiro, segundo) = (Aplicacao(), Aplicacao());
        // Each kind of collection gets one layer per device entry, so every layer list has two
        // layers. The point-summary item holds two positions, hence [2, 2].
        _ui.DispositivosTrabalhandoPorAplicacao = [primeiro, segundo];
        var kd = Mapa.LayerPrimitiveKdTree;
        Assert.Equal([1, 1], kd.LayerPontosKdTreeApontamentoAlarme.Select(l => l.Primitives.Count));
        Assert.Equal([2, 2], kd.LayerPontosKdTreeTelemetriaPontualResumida.Select(l => l.Primitives.Count));

        // Filling segundo after binding adds one more of each item to its layers, at index 1.
        Preencher(segundo);
        int[] contagens =
        [
            kd.LayerPontosKdTreeApontamentoAlarme[1].Primitives.Count, kd.LayerPontosKdTreeApontamentoAlarmeResumido[1].Primitives.Count,
            kd.LayerPontosKdTreeTelemetriaPontual[1].Primitives.Count, kd.LayerPontosKdTreeTelemetriaPontualResumida[1].Primitives.Count,
            kd.LayerPolylinesKdTreeTelemetriaIntermitente[1].Primitives.Count, kd.LayerPolylinesKdTreeTelemetriaIntermitenteResumida[1].Primitives.Count,
            kd.LayerPolygonoKdTreeTelemetriaContinua[1].Primitives.Count, kd.LayerPolygonoKdTreeTelemetriaContinuaResumida[1].Primitives.Count
        ];
        // Summary items bring two primitives each (two points or two edges), so those layers reach
        // 4 while the others reach 2.
        Assert.Equal([2, 2, 2, 4, 2, 4, 2, 2], contagens);

        // Removing primeiro reindexes the layers, so segundo's layer moves to 0 in the identity
        // index.
        _ui.DispositivosTrabalhandoPorAplicacao.Remove(primeiro);
        Assert.Single(kd.LayerPolylinesKdTreeTelemetriaIntermitente);
        Assert.Equal(0, kd.LayerPolylinesKdTreeTelemetriaIntermitente.Index[segundo.Identidade]);
        // Visibility, legend and sensor set on the collection after binding are copied to its
        // layer.
        segundo.ColecaoTelemetriaIntermitente.Visivel = false;
        segundo.ColecaoTelemetriaIntermitente.Legenda = "Pressão";
        segundo.ColecaoTelemetriaIntermitente.IdentidadeSensor = 3;
        var camada = kd.LayerPolylinesKdTreeTelemetriaIntermitente[0];
        Assert.Equal((false, "Pressão", 3), (camada.Visivel, camada.Legenda, camada.IdentidadeSensor));

        // Removing the last entry leaves every layer list empty.
        _ui.DispositivosTrabalhandoPorAplicacao.Remove(segundo);
        Assert.Empty(kd.LayerPontosKdTreeApontamentoAlarme);
        Assert.Empty(kd.LayerPolygonoKdTreeTelemetriaContinuaResumida);

        // Re-adding segundo rebuilds its layers from the two polygons it already holds, then
        // follows the new telemetry, giving 3.
        _ui.DispositivosTrabalhandoPorAplicacao.Add(segundo);
        segundo.ColecaoTelemetriaContinua.Telemetrias.Add(new TelemetriaContinuaGeometria(new IdentidadeTelemetria(segundo.Identidade), Poligono, []));
        Assert.Equal(3, Assert.Single(kd.LayerPolygonoKdTreeTelemetriaContinua).Primitives.Count);
    }

    [Fact]
    public void A_replaced_or_cleared_device_entry_takes_its_layers_along()
    {
        var primeiro = Aplicacao();
        _ui.DispositivosTrabalhandoPorAplicacao = [primeiro];
        // substituto has the same identity as primeiro and is filled three times before it is put
        // in, so its layers start with three of each item.
        var substituto = new DispositivoTrabalhandoPorAplicacao(primeiro.Identidade);
        Preencher(substituto);
        Preencher(substituto);
        Preencher(substituto);
        // Replacing the entry must swap primeiro's layers for substituto's.
        _ui.DispositivosTrabalhandoPorAplicacao[0] = substituto;
        // Filling primeiro after it was replaced must reach no layer, or the counts below would
        // exceed 3.
        Preencher(primeiro);
        var kd = Mapa.LayerPrimitiveKdTree;
        Layer<Position2D>[] pontos = [.. kd.LayerPontosKdTreeApontamentoAlarme, .. kd.LayerPontosKdTreeApontamentoAlarmeResumido, .. kd.LayerPontosKdTreeTelemetriaPontual, .. kd.LayerPontosKdTreeTelemetriaPontualResumida];
        Layer<GeoEdge2D>[] arestas = [.. kd.LayerPolylinesKdTreeTelemetriaIntermitente, .. kd.LayerPolylinesKdTreeTelemetriaIntermitenteResumida];
        Layer<GeoPolygon2D>[] poligonos = [.. kd.LayerPolygonoKdTreeTelemetriaContinua, .. kd.LayerPolygonoKdTreeTelemetriaContinuaResumida];
        // The spread order matches the expected list: four point kinds, then two edge kinds, then
        // two polygon kinds. The two summary kinds reach 6.
        Assert.Equal([3, 3, 3, 6, 3, 6, 3, 3], [.. pontos.Select(l => l.Primitives.Count), .. arestas.Select(l => l.Primitives.Count), .. poligonos.Select(l => l.Primitives.Count)]);

        // A new binding drops substituto's layers, leaving one layer per kind. The edge summary
        // holds the two edges of a single fill.
        _ui.DispositivosTrabalhandoPorAplicacao = [Aplicacao()];
        Assert.Single(kd.LayerPontosKdTreeApontamentoAlarme);
        Assert.Equal(2, Assert.Single(kd.LayerPolylinesKdTreeTelemetriaIntermitenteResumida).Primitives.Count);
        // Clear on the newly bound collection removes the remaining layers.
        _ui.DispositivosTrabalhandoPorAplicacao.Clear();
        Assert.Empty(kd.LayerPontosKdTreeTelemetriaPontual);
        Assert.Empty(kd.LayerPolygonoKdTreeTelemetriaContinua);
    }

    [Fact]
    public void Bandeiras_show_flag_alarms_as_one_image()
    {
        var identidade = new IdentidadeDispositivoAplicando(new IdentidadeDispositivo(Guid.NewGuid()));
        // Bandeiras is bound empty first, so the flag collection arrives by Add and must be
        // followed from then on.
        _ui.Bandeiras = [];
        var colecao = new ColecaoApontamentoAlarmeResumido(identidade);
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarme(identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), P1));
        // A speed alarm at P2 is not a flag and must not appear in the image.
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarme(identidade, new IdentidadeAlarme("Velocidade")), P2));
        _ui.Bandeiras.Add(colecao);
        // This flag is added after the collection went in, and the image must pick it up.
        colecao.Alarmes.Add(new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarme(identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), P3));

        var imagem = Assert.Single(Mapa.Images);
        Assert.Equal("Bandeira", imagem.Name);
        // The image holds the flags from P1 and P3 only, in the order added, under the one image
        // named Bandeira.
        Assert.Equal([P1, P3], imagem.Positions);
        // Hiding flags and showing all images both act on that same image.
        _ui.HideShowBandera(false);
        Assert.False(imagem.Visible);
        _ui.HideShowAllImages(true);
        Assert.True(imagem.Visible);
    }

    [Fact]
    public void Shape_file_collections_give_one_layer_per_item()
    {
        // The column selections asserted below come out as numbers: Coluna3 as 2 here, and Coluna5
        // as 4 and Coluna2 as 1 in later tests.
        var ponto = new InformacaoShapePonto { Legenda = "Solo", Coluna = ColunaSelecionada.Coluna3 };
        ponto.Pontos.Add(new ShapePonto(P1, 1, 2, 3, 4, 5));
        var linha = new InformacaoShapeLinha();
        linha.Linhas.Add(new ShapeLinha(new GeoPolyLine2D([P1, P2]), 1, 2, 3, 4, 5));
        // A polygon info that starts hidden gives a hidden layer.
        var poligono = new InformacaoShapePoligono { Visivel = false };
        poligono.Poligonos.Add(new ShapePoligono(Poligono, 1, 2, 3, 4, 5));
        _ui.ColecaoDeInformacaoShapePonto = [ponto];
        _ui.ColecaoDeInformacaoShapeLinha = [linha];
        // The polygon collection is bound empty and filled by Add, which covers the second route
        // into the layers.
        _ui.ColecaoDeInformacaoShapePoligono = [];
        _ui.ColecaoDeInformacaoShapePoligono.Add(poligono);
        var kd = Mapa.LayerPrimitiveKdTree;

        var camada = Assert.Single(kd.LayerPontosKdTreeShapePontos);
        Assert.Equal([P1], camada.Primitives);
        // The five numbers of a shape point end up as the Valores of the one sensor entry.
        Assert.Equal([1, 2, 3, 4, 5], Assert.Single(camada.Sensors).Valores);
        Assert.Equal(("Solo", 2, true), (camada.Legenda, camada.Coluna, camada.Visivel));
        Assert.False(Assert.Single(kd.LayerPolygonoKdTreeShapePoligono).Visivel);

        // Items added to each info object after binding reach their layers, giving two primitives
        // each.
        ponto.Pontos.Add(new ShapePonto(P2, 0, 0, 0, 0, 0));
        linha.Linhas.Add(new ShapeLinha(new GeoPolyLine2D([P2, P3]), 0, 0, 0, 0, 0));
        poligono.Poligonos.Add(new ShapePoligono(Poligono, 0, 0, 0, 0, 0));
        Assert.Equal([2, 2, 2], new[] { camada.Primitives.Count, kd.LayerPolylinesKdTreeShapeLinha[0].Primitives.Count, kd.LayerPolygonoKdTreeShapePoligono[0].Primitives.Count });

        // Property changes on a bound info object are copied to its layer.
        linha.Visivel = false;
        linha.Legenda = "Estradas";
        linha.Coluna = ColunaSelecionada.Coluna5;
        var camadaLinha = kd.LayerPolylinesKdTreeShapeLinha[0];
        Assert.Equal((false, "Estradas", 4), (camadaLinha.Visivel, camadaLinha.Legenda, camadaLinha.Coluna));

        // Removing the info object removes its layer.
        _ui.ColecaoDeInformacaoShapePoligono.Remove(poligono);
        Assert.Empty(kd.LayerPolygonoKdTreeShapePoligono);
    }

    [Fact]
    public void Mutable_layers_follow_added_replaced_and_reset_primitives()
    {
        var ponto = new InformacaoShapePonto();
        ponto.Pontos.Add(new ShapePonto(P1, 1, 2, 3, 4, 5));
        var linha = new InformacaoShapeLinha();
        var poligono = new InformacaoShapePoligono();
        // The Mutable collections feed the map's own layer lists, not the KD-tree container.
        _ui.ColecaoDeInformacaoShapePontoMutable = [ponto];
        _ui.ColecaoDeInformacaoShapeLinhaMutable = [linha];
        _ui.ColecaoDeInformacaoShapePoligonoMutable = [];
        _ui.ColecaoDeInformacaoShapePoligonoMutable.Add(poligono);
        var mapa = Mapa;

        ponto.Pontos.Add(new ShapePonto(P2, 0, 0, 0, 0, 0));
        // Replacing item 0 must replace it in place, giving [P3, P2], not [P1, P2, P3] or [P2,
        // P3].
        ponto.Pontos[0] = new ShapePonto(P3, 0, 0, 0, 0, 0);
        linha.Linhas.Add(new ShapeLinha(new GeoPolyLine2D([P1, P2]), 0, 0, 0, 0, 0));
        poligono.Poligonos.Add(new ShapePoligono(Poligono, 0, 0, 0, 0, 0));
        Assert.Equal([P3, P2], mapa.LayersPontosMutable[0].Primitives);
        Assert.Single(mapa.LayersPolylineMutable[0].Primitives);
        Assert.Single(mapa.LayersPolygonoMutable[0].Primitives);

        poligono.Visivel = false;
        poligono.Legenda = "Talhões";
        poligono.Coluna = ColunaSelecionada.Coluna2;
        var camada = mapa.LayersPolygonoMutable[0];
        Assert.Equal((false, "Talhões", 1), (camada.Visivel, camada.Legenda, camada.Coluna));

        // Clearing the lines empties the layer's primitives but keeps the layer itself at index 0.
        linha.Linhas.Clear();
        Assert.Empty(mapa.LayersPolylineMutable[0].Primitives);
        // Removing the info object from the bound collection drops its layer.
        _ui.ColecaoDeInformacaoShapePoligonoMutable.Remove(poligono);
        Assert.Empty(mapa.LayersPolygonoMutable);
    }

    [Fact]
    public void A_mutable_entry_loses_only_a_removed_primitive_and_a_replaced_one_stops_driving_its_layer()
    {
        var (velho, novo) = (new InformacaoShapePoligono(), new InformacaoShapePoligono());
        _ui.ColecaoDeInformacaoShapePoligonoMutable = [];
        _ui.ColecaoDeInformacaoShapePoligonoMutable.Add(velho);
        _ui.ColecaoDeInformacaoShapePoligonoMutable.Add(new InformacaoShapePoligono());
        // velho is replaced at index 0 by novo. After that, velho's visibility and polygons must
        // not reach layer 0.
        _ui.ColecaoDeInformacaoShapePoligonoMutable[0] = novo;
        velho.Visivel = false;
        velho.Poligonos.Add(new ShapePoligono(Poligono, 0, 0, 0, 0, 0));
        Assert.True(Mapa.LayersPolygonoMutable[0].Visivel);
        Assert.Empty(Mapa.LayersPolygonoMutable[0].Primitives);

        var outro = Dados.Quadrado(-23.6, -47.6);
        novo.Poligonos.Add(new ShapePoligono(Poligono, 0, 0, 0, 0, 0));
        novo.Poligonos.Add(new ShapePoligono(outro, 0, 0, 0, 0, 0));
        // Removing item 0 must remove only Poligono, leaving [outro]. The second, unnamed entry
        // keeps its own layer, hence 2 layers.
        novo.Poligonos.RemoveAt(0);
        Assert.Equal([outro], Mapa.LayersPolygonoMutable[0].Primitives);
        Assert.Equal(2, Mapa.LayersPolygonoMutable.Count);

        var ponto = new InformacaoShapePonto();
        var linha = new InformacaoShapeLinha();
        _ui.ColecaoDeInformacaoShapePontoMutable = [ponto];
        _ui.ColecaoDeInformacaoShapeLinhaMutable = [linha];
        ponto.Pontos.Add(new ShapePonto(P1, 0, 0, 0, 0, 0));
        ponto.Pontos.Add(new ShapePonto(P2, 0, 0, 0, 0, 0));
        // Removing a point at index 0 leaves [P2], and removing a line at index 1 leaves only the
        // first line.
        ponto.Pontos.RemoveAt(0);
        linha.Linhas.Add(new ShapeLinha(new GeoPolyLine2D([P1, P2]), 0, 0, 0, 0, 0));
        linha.Linhas.Add(new ShapeLinha(new GeoPolyLine2D([P2, P3]), 0, 0, 0, 0, 0));
        linha.Linhas.RemoveAt(1);
        Assert.Equal([P2], Mapa.LayersPontosMutable[0].Primitives);
        Assert.Single(Mapa.LayersPolylineMutable[0].Primitives);
    }

    [Fact]
    public void Replaced_shape_collections_leave_their_old_items_without_effect()
    {
        var (pontoVelho, linhaVelha, poligonoVelho) = (new InformacaoShapePonto(), new InformacaoShapeLinha(), new InformacaoShapePoligono());
        // pontoVelho goes out when the whole collection is rebound.
        _ui.ColecaoDeInformacaoShapePonto = [pontoVelho];
        _ui.ColecaoDeInformacaoShapePonto = [new InformacaoShapePonto()];
        // Takes the entry of the second binding, which is then replaced in place.
        var pontoSubstituido = _ui.ColecaoDeInformacaoShapePonto[0];
        _ui.ColecaoDeInformacaoShapePonto[0] = new InformacaoShapePonto();
        _ui.ColecaoDeInformacaoShapeLinha = [linhaVelha];
        _ui.ColecaoDeInformacaoShapeLinha = [new InformacaoShapeLinha()];
        _ui.ColecaoDeInformacaoShapePoligono = [poligonoVelho];
        _ui.ColecaoDeInformacaoShapePoligono = [new InformacaoShapePoligono()];
        var linhaRemovida = new InformacaoShapeLinha();
        // linhaRemovida is added and removed again, so it is detached too.
        _ui.ColecaoDeInformacaoShapeLinha.Add(linhaRemovida);
        _ui.ColecaoDeInformacaoShapeLinha.Remove(linhaRemovida);

        // Every detached item is hidden. Each kind must still show exactly one visible layer, from
        // the entry that is still bound.
        foreach (var velho in new InformacaoShape[] { pontoVelho, pontoSubstituido, linhaVelha, poligonoVelho, linhaRemovida })
        {
            velho.Visivel = false;
        }
        var kd = Mapa.LayerPrimitiveKdTree;
        Assert.Equal([1, 1, 1], new[] { kd.LayerPontosKdTreeShapePontos.Count, kd.LayerPolylinesKdTreeShapeLinha.Count, kd.LayerPolygonoKdTreeShapePoligono.Count });
        Assert.All(kd.LayerPontosKdTreeShapePontos, l => Assert.True(l.Visivel));
        Assert.All(kd.LayerPolylinesKdTreeShapeLinha, l => Assert.True(l.Visivel));
        Assert.All(kd.LayerPolygonoKdTreeShapePoligono, l => Assert.True(l.Visivel));
    }

    [Fact]
    public void Cleared_shape_collections_and_replaced_entries_leave_their_old_items_without_effect()
    {
        // Leaves one fresh bound entry and returns two detached ones: the entry bound at the start
        // and the one added between the two clears.
        static InformacaoShape[] Limpar<T>(ObservableCollection<T> colecao) where T : InformacaoShape, new()
        {
            var (ligado, adicionado) = (colecao[0], new T());
            colecao.Clear();
            colecao.Add(adicionado);
            colecao.Clear();
            colecao.Add(new T());
            return [ligado, adicionado];
        }
        // Replaces entry 0 and returns the old one, now detached.
        static InformacaoShape Substituir<T>(ObservableCollection<T> colecao) where T : InformacaoShape, new()
        {
            var velho = colecao[0];
            colecao[0] = new T();
            return velho;
        }
        // The assignment expressions yield the bound collections, so Limpar and Substituir change
        // what the control is following.
        var (pontos, linhas, poligonos) = (_ui.ColecaoDeInformacaoShapePonto = [new()], _ui.ColecaoDeInformacaoShapeLinha = [new()], _ui.ColecaoDeInformacaoShapePoligono = [new()]);
        var (pontosMutable, linhasMutable, poligonosMutable) = (_ui.ColecaoDeInformacaoShapePontoMutable = [new()], _ui.ColecaoDeInformacaoShapeLinhaMutable = [new()], _ui.ColecaoDeInformacaoShapePoligonoMutable = [new()]);
        // Twelve items come from the clears and four from the replacements, all detached by now.
        InformacaoShape[] velhos =
        [
            .. Limpar(pontos), .. Limpar(linhas), .. Limpar(poligonos), .. Limpar(pontosMutable), .. Limpar(linhasMutable), .. Limpar(poligonosMutable),
            Substituir(linhas), Substituir(poligonos), Substituir(pontosMutable), Substituir(linhasMutable)
        ];

        foreach (var velho in velhos)
        {
            velho.Visivel = false;
        }
        var kd = Mapa.LayerPrimitiveKdTree;
        bool[] visiveis =
        [
            .. kd.LayerPontosKdTreeShapePontos.Select(l => l.Visivel), .. kd.LayerPolylinesKdTreeShapeLinha.Select(l => l.Visivel), .. kd.LayerPolygonoKdTreeShapePoligono.Select(l => l.Visivel),
            .. Mapa.LayersPontosMutable.Select(l => l.Visivel), .. Mapa.LayersPolylineMutable.Select(l => l.Visivel), .. Mapa.LayersPolygonoMutable.Select(l => l.Visivel)
        ];
        // There is one layer per collection, six in all, and each is still visible after every
        // detached item was hidden.
        Assert.Equal([true, true, true, true, true, true], visiveis);
    }

    [Fact]
    public void ManobraInfo_reaches_the_map()
    {
        // Paint is left unset, so the expected Manobra carries the default Color. Size, position,
        // angle and Direita pass through as given.
        _ui.ManobraInfo = new ManobraInfo { Size = 2, Position = P1, Angle = 30, Direita = true };
        Assert.Equal(new Manobra(2, default, P1, 30, true), Mapa.Manobra);
    }

    [Fact]
    public void ClearAllPrimitivesAndVehicles_leaves_an_empty_map()
    {
        var veiculo = Dados.Veiculo();
        _ui.Veiculos = [veiculo];
        _ui.Implements = [Dados.Controlador(veiculo.Identidade, true)];
        _ui.DispositivosTrabalhandoPorAplicacao = [Aplicacao()];
        var ponto = new InformacaoShapePonto();
        ponto.Pontos.Add(new ShapePonto(P1, 0, 0, 0, 0, 0));
        _ui.ColecaoDeInformacaoShapePonto = [ponto];
        // The same info object is bound to both the fixed and the mutable point collections.
        _ui.ColecaoDeInformacaoShapePontoMutable = [ponto];
        _ui.Bandeiras = [];
        var bandeiras = new ColecaoApontamentoAlarmeResumido(new IdentidadeDispositivoAplicando(veiculo.Identidade));
        bandeiras.Alarmes.Add(new ApontamentoAlarmeResumido(new IdentidadeApontamentoAlarme(bandeiras.Identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), P1));
        _ui.Bandeiras.Add(bandeiras);

        // One call clears everything bound above: vehicles, implements, device layers, shape
        // layers and the flag image.
        _ui.ClearAllPrimitivesAndVehicles();

        var mapa = Mapa;
        Assert.Empty(mapa.Vehicles);
        Assert.Empty(mapa.Implementos);
        Assert.Empty(mapa.Images);
        Assert.Empty(mapa.LayerPrimitiveKdTree.LayerPontosKdTreeApontamentoAlarme);
        Assert.Empty(mapa.LayerPrimitiveKdTree.LayerPolygonoKdTreeTelemetriaContinua);
        Assert.Empty(mapa.LayerPrimitiveKdTree.LayerPontosKdTreeShapePontos);
        // The mutable point layer still exists after the clear but holds no primitives, unlike the
        // KD-tree layer lists, which are emptied.
        Assert.Empty(mapa.LayersPontosMutable[0].Primitives);
    }

    /// <summary>A device at an application with one item in each of its eight collections.</summary>
    private static DispositivoTrabalhandoPorAplicacao Aplicacao()
    {
        // Each call draws a new Guid, so two results do not share an identity, as the two-entry
        // layer tests need.
        var aplicacao = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(new IdentidadeDispositivo(Guid.NewGuid())));
        Preencher(aplicacao);
        return aplicacao;
    }

    private static void Preencher(DispositivoTrabalhandoPorAplicacao aplicacao)
    {
        // Every call reuses one alarm identity and one telemetry identity. The counts in the layer
        // tests expect each call to add primitives regardless.
        var alarme = new IdentidadeApontamentoAlarme(aplicacao.Identidade, new IdentidadeAlarme("Velocidade"));
        var telemetria = new IdentidadeTelemetria(aplicacao.Identidade);
        aplicacao.ColecaoApontamentoAlarme.Alarmes.Add(new ApontamentoAlarme(alarme, P1));
        aplicacao.ColecaoApontamentoAlarmeResumido.Alarmes.Add(new ApontamentoAlarmeResumido(alarme, P1));
        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Add(new TelemetriaPontual(telemetria, P1));
        // The point summary holds two positions and the edge summary two edges, so these two
        // layers grow by two per call.
        aplicacao.ColecaoTelemetriaPontualResumida.Telemetrias.Add(new TelemetriaPontualResumida(telemetria, [P1, P2]));
        aplicacao.ColecaoTelemetriaIntermitente.Telemetrias.Add(new TelemetriaIntermitente(telemetria, Aresta));
        aplicacao.ColecaoTelemetriaIntermitenteResumida.Telemetrias.Add(new TelemetriaIntermitenteResumida(telemetria, [Aresta, Aresta]));
        aplicacao.ColecaoTelemetriaContinua.Telemetrias.Add(new TelemetriaContinuaGeometria(telemetria, Poligono, []));
        aplicacao.ColecaoTelemetriaContinuaResumida.Telemetrias.Add(new TelemetriaContinuaResumidaGeometria(telemetria, Poligono));
    }
}
