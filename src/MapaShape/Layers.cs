using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.Mapas.MapaShape;

/// <summary>The values of the five columns of one shape-file record.</summary>
public sealed record Sensors(double[] Valores);

/// <summary>One layer of the map: its primitives, with their sensor values, and how it is shown.</summary>
public class Layer<TPrimitive>(IEnumerable<TPrimitive> primitives)
{
    public List<TPrimitive> Primitives { get; } = [.. primitives];

    public List<Sensors> Sensors { get; init; } = [];

    public bool Visivel { get; set; } = true;

    public string? Legenda { get; set; }

    public int IdentidadeSensor { get; set; }

    public int Coluna { get; set; }
}

/// <summary>The layers of one kind, in the order the map shows them.</summary>
public class Layers<TPrimitive> : List<Layer<TPrimitive>>
{
    /// <summary>Appends the layer when <paramref name="existingIndex"/> is -1, and replaces that layer otherwise.</summary>
    public void CriarOuReemplazar(Layer<TPrimitive> layer, int existingIndex)
    {
        if (existingIndex == -1)
        {
            Add(layer);
            return;
        }
        this[existingIndex] = layer;
    }

    public virtual void ClearSpecific(int index) => RemoveAt(index);

    public void ClearPrimitives() => ForEach(layer => layer.Primitives.Clear());
}

/// <summary>The telemetry or alarm layers of one kind, one for each collection, found by the collection's identity.</summary>
public class TelemetryLayers<TPrimitive> : Layers<TPrimitive>
{
    public Dictionary<IdentidadeDispositivoAplicando, int> Index { get; } = [];

    public void CriarOuReemplazar(ColecaoDispositivoAplicando colecao, IEnumerable<TPrimitive> primitives)
    {
        var layer = new Layer<TPrimitive>(primitives)
        {
            Visivel = colecao.Visivel,
            Legenda = colecao.Legenda,
            IdentidadeSensor = colecao.IdentidadeSensor
        };
        if (Index.TryGetValue(colecao.Identidade, out var index))
        {
            this[index] = layer;
            return;
        }
        Add(layer);
        Index[colecao.Identidade] = Count - 1;
    }

    /// <summary>Appends each item's geometry to the layer of the collection that the item's identity names.</summary>
    public void AddTo<TItem>(IEnumerable<TItem> items, Func<TItem, IdentidadeDispositivoAplicando> identidade, Func<TItem, IEnumerable<TPrimitive>> primitives)
    {
        foreach (var item in items)
        {
            if (Index.TryGetValue(identidade(item), out var index))
            {
                this[index].Primitives.AddRange(primitives(item));
            }
        }
    }

    public override void ClearSpecific(int index)
    {
        base.ClearSpecific(index);
        Index.RemoveIndex(index);
    }

    public void ClearAll()
    {
        Clear();
        Index.Clear();
    }
}

public static class IndexDictionaryExtensions
{
    /// <summary>Takes out the entry of a removed index; the entries after it move down by one.</summary>
    public static void RemoveIndex<TKey>(this Dictionary<TKey, int> indexes, int index) where TKey : notnull
    {
        foreach (var (key, value) in indexes.ToArray())
        {
            if (value == index)
            {
                indexes.Remove(key);
            }
            else if (value > index)
            {
                indexes[key] = value - 1;
            }
        }
    }
}

/// <summary>The telemetry, alarm and shape-file layers of the map.</summary>
public class LayerPrimitiveKdTree
{
    public TelemetryLayers<Position2D> LayerPontosKdTreeApontamentoAlarme { get; } = [];
    public TelemetryLayers<Position2D> LayerPontosKdTreeApontamentoAlarmeResumido { get; } = [];
    public TelemetryLayers<Position2D> LayerPontosKdTreeTelemetriaPontual { get; } = [];
    public TelemetryLayers<Position2D> LayerPontosKdTreeTelemetriaPontualResumida { get; } = [];
    public TelemetryLayers<GeoEdge2D> LayerPolylinesKdTreeTelemetriaIntermitente { get; } = [];
    public TelemetryLayers<GeoEdge2D> LayerPolylinesKdTreeTelemetriaIntermitenteResumida { get; } = [];
    public TelemetryLayers<GeoPolygon2D> LayerPolygonoKdTreeTelemetriaContinua { get; } = [];
    public TelemetryLayers<GeoPolygon2D> LayerPolygonoKdTreeTelemetriaContinuaResumida { get; } = [];
    public Layers<Position2D> LayerPontosKdTreeShapePontos { get; } = [];
    public Layers<GeoPolyLine2D> LayerPolylinesKdTreeShapeLinha { get; } = [];
    public Layers<GeoPolygon2D> LayerPolygonoKdTreeShapePoligono { get; } = [];
}
