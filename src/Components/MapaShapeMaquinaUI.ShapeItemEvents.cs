/*
 * Keeps the map component in step with the shape and device collections behind it by reacting to
 * their change notifications. Shape items are wired through factory methods that build a closure
 * capturing the item's position. Each closure is recorded in eventCollectionHandlerDictionary or
 * eventPropertyHandlerDictionary under its handler name plus that position, and those keys are how
 * handlers are later found and detached on Remove, Replace and Reset. Inner-collection and
 * property changes become calls on MapaComponentMaquina for the layer at the captured position.
 * Device-per-application changes are mirrored into eight collections of alarm and telemetry
 * collections.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;
public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// Handles changes to the outer collection of mutable polygon info items. It wires or unwires
    /// each item's handlers, updates or clears the matching map layers, and then refreshes the
    /// snapshot in itensShapePoligonoMutable. The snapshot is refreshed only after the switch
    /// because the Reset branch needs the items as they were before the change to find the handlers
    /// to release.
    /// </summary>
    private void ColecaoInformacaoShapePoligonoMutable_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Keys join the handler name with the item's position: an item added at index 2 is stored
        // under "InformacaoShapePoligonoMutable_CollectionChanged2". When the event carries no new
        // position, NewStartingIndex is -1, and that becomes the key's suffix.
        var key = $"{nameof(InformacaoShapePoligonoMutable_CollectionChanged)}{e.NewStartingIndex}";
        var propertyKey = $"{nameof(InformacaoShapePoligonoMutable_PropertyChanged)}{e.NewStartingIndex}";
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems is not null)
                {
                    foreach (var item in e.NewItems)
                    {
                        if (item is InformacaoShapePoligono informacaoShapePoligonoMutable)
                        {
                            // The factories record the new closures under key and propertyKey and
                            // return them for subscription. The position they capture is the
                            // event's NewStartingIndex, and it stays fixed afterwards.
                            informacaoShapePoligonoMutable.Poligonos.CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged(e.NewStartingIndex, key);
                            informacaoShapePoligonoMutable.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged(e.NewStartingIndex, propertyKey);

                            // The layer call here receives -1, whereas the Replace branch passes
                            // the item's position.
                            CriarOuReemplazarLayerPolygonosMutable(informacaoShapePoligonoMutable, -1);
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:

                // The layer at the removed position is cleared first, before the removed items'
                // handlers are looked up and detached.
                MapaComponentMaquina.ClearSpecificLayerPolygonMutable(e.OldStartingIndex);

                if (e.OldItems is not null)
                {
                    // Keys are built from OldStartingIndex because a Remove reports where the
                    // items were, while its NewStartingIndex is -1.
                    var oldKey = $"{nameof(InformacaoShapePoligonoMutable_CollectionChanged)}{e.OldStartingIndex}";
                    var oldPropertyKey = $"{nameof(InformacaoShapePoligonoMutable_PropertyChanged)}{e.OldStartingIndex}";
                    foreach (var item in e.OldItems)
                    {
                        if (item is InformacaoShapePoligono informacaoShapePoligonoMutable)
                        {
                            // Only TryGetValue is used, so the dictionary entries stay in place
                            // after detaching. ReleaseItemHandlers is the path that also removes
                            // them.
                            if (eventCollectionHandlerDictionary.TryGetValue(oldKey, out NotifyCollectionChangedEventHandler? collectionHandler))
                            {
                                informacaoShapePoligonoMutable.Poligonos.CollectionChanged -= collectionHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(oldPropertyKey, out PropertyChangedEventHandler? propertyHandler))
                            {
                                informacaoShapePoligonoMutable.PropertyChanged -= propertyHandler;
                            }
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                MapaComponentMaquina.ClearAllLayersPolygonoPrimitivesMutable();
                // A Reset carries no OldItems, so the handlers are found through the snapshot
                // taken after the previous change. The selector tells the helper which inner
                // collection of each item to detach from.
                ReleaseItemHandlers(itensShapePoligonoMutable, nameof(InformacaoShapePoligonoMutable_CollectionChanged), nameof(InformacaoShapePoligonoMutable_PropertyChanged), item => item.Poligonos);
                break;
            case NotifyCollectionChangedAction.Replace:

                if (e.NewItems is not null)
                {
                    // Zip pairs each replaced item with its replacement by position. OldItems is
                    // asserted non-null because a Replace reports both lists.
                    foreach (var (informacaoShapePoligonoOld, item) in e.OldItems!.Cast<InformacaoShapePoligono>().Zip(e.NewItems.Cast<InformacaoShapePoligono>()))
                    {
                        if (item is InformacaoShapePoligono informacaoShapePoligonoMutable)
                        {
                            // A Replace keeps the position, so the key built from NewStartingIndex
                            // names the entries the old item's handlers were stored under. They
                            // are detached from the old item before the new closures overwrite
                            // those same dictionary entries.
                            if (eventCollectionHandlerDictionary.TryGetValue(key, out NotifyCollectionChangedEventHandler? collectionHandler))
                            {
                                informacaoShapePoligonoOld.Poligonos.CollectionChanged -= collectionHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(propertyKey, out PropertyChangedEventHandler? propertyHandler))
                            {
                                informacaoShapePoligonoOld.PropertyChanged -= propertyHandler;
                            }
                            informacaoShapePoligonoMutable.Poligonos.CollectionChanged += InformacaoShapePoligonoMutable_CollectionChanged(e.NewStartingIndex, key);
                            informacaoShapePoligonoMutable.PropertyChanged += InformacaoShapePoligonoMutable_PropertyChanged(e.NewStartingIndex, propertyKey);

                            CriarOuReemplazarLayerPolygonosMutable(informacaoShapePoligonoMutable, e.NewStartingIndex);
                        }
                    }
                }
                break;
        }
        // The snapshot is a copy taken after every change, whatever its action, and it becomes an
        // empty array when the collection itself is null.
        itensShapePoligonoMutable = [.. ColecaoDeInformacaoShapePoligonoMutable ?? []];
    }

    // The items of each shape collection, as its handlers last saw them: a Reset does not hand them on.
    InformacaoShapePonto[] itensShapePonto = [], itensShapePontoMutable = [];
    InformacaoShapeLinha[] itensShapeLinha = [], itensShapeLinhaMutable = [];
    InformacaoShapePoligono[] itensShapePoligono = [], itensShapePoligonoMutable = [];

    /// <summary>
    /// Detaches and forgets the handlers for a snapshot of items, assuming the item at array
    /// position i was wired under keys ending in i. For two items it looks for the suffixes 0 and
    /// 1. Dictionary.Remove with an out value deletes the entry and returns the delegate in one
    /// step, and an absent key is skipped, so items that were never wired are left untouched.
    /// </summary>
    private void ReleaseItemHandlers<T>(T[] items, string collectionHandlerName, string propertyHandlerName, Func<T, INotifyCollectionChanged> collection) where T : InformacaoShape
    {
        for (var i = 0; i < items.Length; i++)
        {
            if (eventCollectionHandlerDictionary.Remove($"{collectionHandlerName}{i}", out var collectionHandler))
                collection(items[i]).CollectionChanged -= collectionHandler;
            if (eventPropertyHandlerDictionary.Remove($"{propertyHandlerName}{i}", out var propertyHandler))
                items[i].PropertyChanged -= propertyHandler;
        }
    }

    /// <summary>
    /// Mirrors the device-per-application collection into eight collections of collections, one per
    /// alarm or telemetry kind, each in a full and a summarised form. Each application contributes
    /// one sub-collection to each of the eight. In every branch except Reset, a target that is null
    /// is skipped by the null-conditional calls.
    /// </summary>
    private void DispositivoTrabalhandoPorAplicacao_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // Returning instead of breaking is equivalent here, since nothing runs after the
                // switch.
                if (e.NewItems is null) return;

                foreach (var aplicacao in e.NewItems.Cast<DispositivoTrabalhandoPorAplicacao>())
                {
                    ColecaoDeColecaoApontamentoAlarme?.Add(aplicacao.ColecaoApontamentoAlarme);
                    ColecaoDeColecaoTelemetriaPontual?.Add(aplicacao.ColecaoTelemetriaPontual);
                    ColecaoDeColecaoTelemetriaIntermitente?.Add(aplicacao.ColecaoTelemetriaIntermitente);
                    ColecaoDeColecaoTelemetriaContinua?.Add(aplicacao.ColecaoTelemetriaContinua);
                    ColecaoDeColecaoApontamentoAlarmeResumido?.Add(aplicacao.ColecaoApontamentoAlarmeResumido);
                    ColecaoDeColecaoTelemetriaPontualResumida?.Add(aplicacao.ColecaoTelemetriaPontualResumida);
                    ColecaoDeColecaoTelemetriaIntermitenteResumida?.Add(aplicacao.ColecaoTelemetriaIntermitenteResumida);
                    ColecaoDeColecaoTelemetriaContinuaResumida?.Add(aplicacao.ColecaoTelemetriaContinuaResumida);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems is null) return;

                foreach (var item in e.OldItems.Cast<DispositivoTrabalhandoPorAplicacao>())
                {
                    // IndexOf yields null when the target collection is null and -1 when the
                    // sub-collection is absent. The lifted comparison index >= 0 is false for
                    // null, so both cases skip the removal. Only the first matching occurrence is
                    // removed.
                    var index = ColecaoDeColecaoApontamentoAlarme?.IndexOf(item.ColecaoApontamentoAlarme);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoApontamentoAlarme?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoTelemetriaPontual?.IndexOf(item.ColecaoTelemetriaPontual);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoTelemetriaPontual?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoTelemetriaIntermitente?.IndexOf(item.ColecaoTelemetriaIntermitente);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoTelemetriaIntermitente?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoTelemetriaContinua?.IndexOf(item.ColecaoTelemetriaContinua);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoTelemetriaContinua?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoApontamentoAlarmeResumido?.IndexOf(item.ColecaoApontamentoAlarmeResumido);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoApontamentoAlarmeResumido?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoTelemetriaPontualResumida?.IndexOf(item.ColecaoTelemetriaPontualResumida);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoTelemetriaPontualResumida?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoTelemetriaIntermitenteResumida?.IndexOf(item.ColecaoTelemetriaIntermitenteResumida);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoTelemetriaIntermitenteResumida?.RemoveAt(index.Value);
                    }

                    index = ColecaoDeColecaoTelemetriaContinuaResumida?.IndexOf(item.ColecaoTelemetriaContinuaResumida);
                    if (index >= 0)
                    {
                        ColecaoDeColecaoTelemetriaContinuaResumida?.RemoveAt(index.Value);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                if (e.NewItems is null) return;

                foreach (var (oldItem, item) in e.OldItems!.Cast<DispositivoTrabalhandoPorAplicacao>().Zip(e.NewItems.Cast<DispositivoTrabalhandoPorAplicacao>()))
                {
                    // The replacement goes into the slot the old application's sub-collection
                    // held, so its position is kept. If the old entry is not found, the new
                    // sub-collection is not added at all.
                    var index = ColecaoDeColecaoApontamentoAlarme?.IndexOf(oldItem.ColecaoApontamentoAlarme);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoApontamentoAlarme is not null)
                            ColecaoDeColecaoApontamentoAlarme[index.Value] = item.ColecaoApontamentoAlarme;
                    }

                    index = ColecaoDeColecaoTelemetriaPontual?.IndexOf(oldItem.ColecaoTelemetriaPontual);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoTelemetriaPontual is not null)
                            ColecaoDeColecaoTelemetriaPontual[index.Value] = item.ColecaoTelemetriaPontual;
                    }

                    index = ColecaoDeColecaoTelemetriaIntermitente?.IndexOf(oldItem.ColecaoTelemetriaIntermitente);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoTelemetriaIntermitente is not null)
                            ColecaoDeColecaoTelemetriaIntermitente[index.Value] = item.ColecaoTelemetriaIntermitente;
                    }

                    index = ColecaoDeColecaoTelemetriaContinua?.IndexOf(oldItem.ColecaoTelemetriaContinua);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoTelemetriaContinua is not null)
                            ColecaoDeColecaoTelemetriaContinua[index.Value] = item.ColecaoTelemetriaContinua;
                    }

                    index = ColecaoDeColecaoApontamentoAlarmeResumido?.IndexOf(oldItem.ColecaoApontamentoAlarmeResumido);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoApontamentoAlarmeResumido is not null)
                            ColecaoDeColecaoApontamentoAlarmeResumido[index.Value] = item.ColecaoApontamentoAlarmeResumido;
                    }

                    index = ColecaoDeColecaoTelemetriaPontualResumida?.IndexOf(oldItem.ColecaoTelemetriaPontualResumida);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoTelemetriaPontualResumida is not null)
                            ColecaoDeColecaoTelemetriaPontualResumida[index.Value] = item.ColecaoTelemetriaPontualResumida;
                    }

                    index = ColecaoDeColecaoTelemetriaIntermitenteResumida?.IndexOf(oldItem.ColecaoTelemetriaIntermitenteResumida);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoTelemetriaIntermitenteResumida is not null)
                            ColecaoDeColecaoTelemetriaIntermitenteResumida[index.Value] = item.ColecaoTelemetriaIntermitenteResumida;
                    }

                    index = ColecaoDeColecaoTelemetriaContinuaResumida?.IndexOf(oldItem.ColecaoTelemetriaContinuaResumida);
                    if (index is not null && index >= 0)
                    {
                        if (ColecaoDeColecaoTelemetriaContinuaResumida is not null)
                            ColecaoDeColecaoTelemetriaContinuaResumida[index.Value] = item.ColecaoTelemetriaContinuaResumida;
                    }
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                // Reset assigns new empty collections instead of clearing the existing ones, so
                // after it these properties refer to different instances than before.
                ColecaoDeColecaoApontamentoAlarme = [];
                ColecaoDeColecaoTelemetriaPontual = [];
                ColecaoDeColecaoTelemetriaIntermitente = [];
                ColecaoDeColecaoTelemetriaContinua = [];
                ColecaoDeColecaoApontamentoAlarmeResumido = [];
                ColecaoDeColecaoTelemetriaPontualResumida = [];
                ColecaoDeColecaoTelemetriaIntermitenteResumida = [];
                ColecaoDeColecaoTelemetriaContinuaResumida = [];
                break;
        }
    }

    /// <summary>
    /// Builds the inner-collection handler for point info at position index; the closure forwards
    /// only events that have a sender, together with the captured index. It is stored under key
    /// before being returned. Assigning through the indexer replaces any earlier entry under that
    /// key, after which the earlier delegate can no longer be found there.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePonto_CollectionChanged(int index, string key)
    {
        NotifyCollectionChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapePontoCollectionChanged(sender, args, index); };
        };
        NotifyCollectionChangedEventHandler handler = CriarHandler();
        eventCollectionHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// For point info that is not mutable, the layer only grows: new points go into the kd-tree
    /// layer at index, and every other action is ignored.
    /// </summary>
    private void InformacaoShapePontoCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // NewItems is asserted non-null because an Add lists its items; each ShapePonto
                // contributes its Ponto.
                Position2D[] pts = [.. e.NewItems!.Cast<ShapePonto>().Select(x => x.Ponto)];

                MapaComponentMaquina.AddToLayerKdTreePontos(index, pts);
                break;
        }
    }

    /// <summary>
    /// Follows the same pattern as the point factory, for polylines: the closure captures index and
    /// is kept under key so it can be detached later.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapeLinha_CollectionChanged(int index, string key)
    {

        NotifyCollectionChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapeLinhaCollectionChanged(sender, args, index); };
        };
        NotifyCollectionChangedEventHandler handler = CriarHandler();
        eventCollectionHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Only Add is handled: the lines of the new ShapeLinha items are appended to the polyline
    /// kd-tree layer at index.
    /// </summary>
    private void InformacaoShapeLinhaCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                GeoPolyLine2D[] linhas = [.. e.NewItems!.Cast<ShapeLinha>().Select(x => x.Linha)];

                MapaComponentMaquina.AddToLayerKdTreePolyline(index, linhas);

                break;
        }
    }

    /// <summary>
    /// Follows the same pattern for polygon info. The captured index is fixed when the closure is
    /// created and does not follow the item if it later moves.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePoligono_CollectionChanged(int index, string key)
    {

        NotifyCollectionChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapePoligonoCollectionChanged(sender, args, index); };
        };
        NotifyCollectionChangedEventHandler handler = CriarHandler();
        eventCollectionHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Appends the polygons of new ShapePoligono items to the kd-tree polygon layer at index. Other
    /// actions leave that layer unchanged.
    /// </summary>
    private void InformacaoShapePoligonoCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                GeoPolygon2D[] poligonos = [.. e.NewItems!.Cast<ShapePoligono>().Select(x => x.Poligono)];

                MapaComponentMaquina.AddToLayerKdTreePolygonos(index, poligonos);
                break;
        }
    }

    /// <summary>
    /// Factory for mutable point info, whose handler below also reacts to removal, reset and
    /// replacement.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePontoMutable_CollectionChanged(int index, string key)
    {
        NotifyCollectionChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapePontoMutableCollectionChanged(sender, args, index); };
        };
        NotifyCollectionChangedEventHandler handler = CriarHandler();
        eventCollectionHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Keeps the mutable point layer at index equal to the collection it listens to.
    /// </summary>
    private void InformacaoShapePontoMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Position2D[] pts = [.. e.NewItems!.Cast<ShapePonto>().Select(x => x.Ponto)];

                MapaComponentMaquina.AddToLayerPontosMutable(index, pts);

                break;
            case NotifyCollectionChangedAction.Remove:

                // A removal is handled by clearing the layer and refilling it from the sender.
                // When the event fires, the sender already lacks the removed items, so no mapping
                // from removed positions is needed. The sender is cast to a sequence of
                // ShapePonto, so the listened collection must yield that type.
                MapaComponentMaquina.ClearSpecificLayerPontosMutablePontos(index);
                MapaComponentMaquina.AddToLayerPontosMutable(index, [.. ((IEnumerable<ShapePonto>)sender!).Select(x => x.Ponto)]);

                break;
            case NotifyCollectionChangedAction.Reset:

                // Reset only clears the layer; items added afterwards arrive through Add.
                MapaComponentMaquina.ClearSpecificLayerPontosMutablePontos(index);

                break;
            case NotifyCollectionChangedAction.Replace:
                // Tratar a substituição de items na coleção
                if (e.NewItems is not null)
                {
                    // Each replacement is written at its own position: with NewStartingIndex 4 and
                    // two new items, slots 4 and 5 of the layer are replaced. Items that are not
                    // ShapePonto are skipped.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        if (e.NewItems[i] is ShapePonto shapePonto)
                        {
                            MapaComponentMaquina.ReplacePontoToLayerPontosMutable(index, e.NewStartingIndex + i, shapePonto.Ponto);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Factory for mutable line info, following the same store-and-return pattern as the others.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapeLinhaMutable_CollectionChanged(int index, string key)
    {

        NotifyCollectionChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapeLinhaMutableCollectionChanged(sender, args, index); };
        };
        NotifyCollectionChangedEventHandler handler = CriarHandler();
        eventCollectionHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Same scheme as for mutable points, for polylines: Add appends, Remove rebuilds from the
    /// sender, Reset clears, and Replace overwrites by position.
    /// </summary>
    private void InformacaoShapeLinhaMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                GeoPolyLine2D[] linhas = [.. e.NewItems!.Cast<ShapeLinha>().Select(x => x.Linha)];

                MapaComponentMaquina.AddToLayerPolylineMutable(index, linhas);

                break;
            case NotifyCollectionChangedAction.Remove:

                // Clearing before refilling matters. AddToLayerPolylineMutable is the same call
                // Add uses to append only new lines, so refilling without clearing would add the
                // remaining lines on top of those already there.
                MapaComponentMaquina.ClearSpecificLayerPolylineMutablePolyline(index);
                MapaComponentMaquina.AddToLayerPolylineMutable(index, [.. ((IEnumerable<ShapeLinha>)sender!).Select(x => x.Linha)]);

                break;
            case NotifyCollectionChangedAction.Reset:

                MapaComponentMaquina.ClearSpecificLayerPolylineMutablePolyline(index);

                break;
            case NotifyCollectionChangedAction.Replace:
                // Tratar a substituição de items na coleção
                if (e.NewItems is not null)
                {
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        if (e.NewItems[i] is ShapeLinha shapeLinha)
                        {
                            MapaComponentMaquina.ReplacePolylineToLayerPolylineMutable(index, e.NewStartingIndex + i, shapeLinha.Linha);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Factory used by the outer polygon handler above; the key stored here is the one that handler
    /// later looks up for detaching.
    /// </summary>
    private NotifyCollectionChangedEventHandler InformacaoShapePoligonoMutable_CollectionChanged(int index, string key)
    {
        NotifyCollectionChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapePoligonoMutableCollectionChanged(sender, args, index); };
        };
        NotifyCollectionChangedEventHandler handler = CriarHandler();
        eventCollectionHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Same scheme for mutable polygons, applied to the layer index captured when the handler was
    /// built.
    /// </summary>
    private void InformacaoShapePoligonoMutableCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e, int index)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                GeoPolygon2D[] poligonos = [.. e.NewItems!.Cast<ShapePoligono>().Select(x => x.Poligono)];

                MapaComponentMaquina.AddToLayerPolygonosMutable(index, poligonos);

                break;
            case NotifyCollectionChangedAction.Remove:

                // The layer is rebuilt from the sender, which no longer holds the removed
                // polygons, so positions in the layer again match positions in the collection.
                MapaComponentMaquina.ClearSpecificLayerPolygonMutablePolygon(index);
                MapaComponentMaquina.AddToLayerPolygonosMutable(index, [.. ((IEnumerable<ShapePoligono>)sender!).Select(x => x.Poligono)]);

                break;
            case NotifyCollectionChangedAction.Reset:

                MapaComponentMaquina.ClearSpecificLayerPolygonMutablePolygon(index);

                break;
            case NotifyCollectionChangedAction.Replace:
                // Tratar a substituição de items na coleção
                if (e.NewItems is not null)
                {
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        if (e.NewItems[i] is ShapePoligono shapePoligono)
                        {
                            // A Replace of one polygon with NewStartingIndex 0 overwrites only the
                            // first polygon of the layer.
                            MapaComponentMaquina.ReplacePolygonToLayerPolygonMutable(index, e.NewStartingIndex + i, shapePoligono.Poligono);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Builds the property handler for point info. It is kept in eventPropertyHandlerDictionary
    /// under key, separate from the collection handlers, so each can be detached on its own.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapePonto_PropertyChanged(int index, string key)
    {
        PropertyChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapePontoPropertyChanged(sender, args, index); };
        };
        PropertyChangedEventHandler handler = CriarHandler();
        eventPropertyHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Turns changes to a point info's own properties into updates of the layer at index.
    /// Properties other than these three are ignored.
    /// </summary>
    private void InformacaoShapePontoPropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        // The sender must be the point info itself, because the new values are read from it; the
        // event arguments carry only the property name.
        if (sender is not InformacaoShapePonto informacaoShapePonto) return;

        switch (e.PropertyName)
        {
            case nameof(InformacaoShapePonto.Visivel):
                MapaComponentMaquina.ShowHideSpecificLayerShapePontos(index, informacaoShapePonto.Visivel);
                break;
            case nameof(InformacaoShapePonto.Legenda):
                MapaComponentMaquina.SetNewLegendaInformacaoShapePonto(index, informacaoShapePonto.Legenda);
                break;
            case nameof(InformacaoShapePonto.Coluna):
                // Coluna is cast to int and lowered by one before it reaches the map, so a Coluna
                // of 3 is passed as 2.
                MapaComponentMaquina.SetNewColunaInformacaoShapePonto(index, (int)informacaoShapePonto.Coluna - 1);
                break;
        }
    }

    /// <summary>
    /// Line counterpart of the point property factory, stored under key in
    /// eventPropertyHandlerDictionary.
    /// </summary>
    private PropertyChangedEventHandler InformacaoShapeLinha_PropertyChanged(int index, string key)
    {
        PropertyChangedEventHandler CriarHandler() => (sender, args) =>
        {
            if (sender is not null) { InformacaoShapeLinhaPropertyChanged(sender, args, index); };
        };
        PropertyChangedEventHandler handler = CriarHandler();
        eventPropertyHandlerDictionary[key] = handler;
        return handler;
    }

    /// <summary>
    /// Handles the same three properties as for points, mapped to the line layer at index.
    /// </summary>
    private void InformacaoShapeLinhaPropertyChanged(object? sender, PropertyChangedEventArgs e, int index)
    {
        if (sender is not InformacaoShapeLinha informacaoShapeLinha) return;

        switch (e.PropertyName)
        {
            case nameof(InformacaoShapeLinha.Visivel):
                MapaComponentMaquina.ShowHideSpecificLayerShapeLinha(index, informacaoShapeLinha.Visivel);
                break;
            case nameof(InformacaoShapeLinha.Legenda):
                MapaComponentMaquina.SetNewLegendaInformacaoShapeLinha(index, informacaoShapeLinha.Legenda);
                break;
            case nameof(InformacaoShapeLinha.Coluna):
                // Applies the same lowering as for points, so a Coluna of 1 is passed as 0, but
                // through SetColunaInformacaoShapeLinha.
                MapaComponentMaquina.SetColunaInformacaoShapeLinha(index, (int)informacaoShapeLinha.Coluna - 1);
                break;
        }
    }
}
