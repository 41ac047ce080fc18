/*
 * Keeps the map's layers in step with the collections bound to this control. Each shape-collection
 * callback follows the same steps. It moves the collection-level CollectionChanged handler from
 * the old collection to the new one and copies the new items into the component's own list. It
 * then detaches the per-item handlers stored under keys made of a handler name plus the item's
 * position, attaches freshly built keyed handlers, and clears and rebuilds its layer group. The
 * device callback rebuilds eight collections of collections, and the alarm and point-telemetry
 * handlers turn collection changes into creating, replacing or removing telemetry layers.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components
{
    public partial class MapaShapeMaquinaUI : MapaShapeUI
    {
        #region "Métodos Funções"
        /// <summary>
        /// Runs when the line-shape collection property gets a new value. By then the property
        /// already returns newvalue, and the rebuild at the end reads it. Either value may be null
        /// or not an ObservableCollection; the as casts then give null and that side's steps are
        /// skipped.
        /// </summary>
        private static void ColecaoDeInformacaoShapeLinhaPropertyChanged(BindableObject bindable,
            object oldvalue, object newvalue)
        {
            // Only instances of this control are handled; any other bindable leaves the callback
            // at once.
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            ObservableCollection<InformacaoShapeLinha>? newColecao = newvalue as ObservableCollection<InformacaoShapeLinha>;
            ObservableCollection<InformacaoShapeLinha>? oldColecao = oldvalue as ObservableCollection<InformacaoShapeLinha>;

            // Detaching from the old collection first means changes to it, if it is still in use
            // elsewhere, no longer reach this control's line layers.
            if (oldColecao is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= component.ColecaoInformacaoShapeLinha_CollectionChanged;
            }

            if (newColecao is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += component.ColecaoInformacaoShapeLinha_CollectionChanged;
            }

            // Copies the new items into the component's own list at this moment. A null collection
            // gives an empty list, so code reading the list needs no null check.
            component.itensShapeLinha = [.. newColecao ?? []];

            if (oldColecao is not null)
            {
                // Per-item handlers are looked up by key rather than rebuilt, because each one
                // came from a factory call, and only that same delegate instance can be removed.
                // For the item at position 2 the keys are
                // "InformacaoShapeLinha_CollectionChanged2" and
                // "InformacaoShapeLinha_PropertyChanged2", since nameof yields only the member
                // name. A key with no entry means there is nothing to detach for that handler.
                for (int i = 0; i < oldColecao.Count; i++)
                {
                    var item = oldColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapeLinha_CollectionChanged)}{i}";
                    if (component.eventCollectionHandlerDictionary.TryGetValue(collectionKey, out var collectionHandler))
                    {
                        item.Linhas.CollectionChanged -= collectionHandler;
                    }

                    var propKey = $"{nameof(component.InformacaoShapeLinha_PropertyChanged)}{i}";
                    if (component.eventPropertyHandlerDictionary.TryGetValue(propKey, out var propertyHandler))
                    {
                        item.PropertyChanged -= propertyHandler;
                    }
                }
            }

            if (newColecao is not null)
            {
                // Each new item gets handlers built for its position i and handed their key. This
                // lets the returned delegates be found under the same keys when this collection is
                // later swapped out.
                for (int i = 0; i < newColecao.Count; i++)
                {
                    var item = newColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapeLinha_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapeLinha_PropertyChanged)}{i}";

                    item.Linhas.CollectionChanged += component.InformacaoShapeLinha_CollectionChanged(i, collectionKey);
                    item.PropertyChanged += component.InformacaoShapeLinha_PropertyChanged(i, propKey);
                }
            }

            // A null collection only clears the line layers, since there is nothing to rebuild.
            if (component.ColecaoDeInformacaoShapeLinha is null)
            {
                component.MapaComponentMaquina.ClearAllLayerLinhasKdTreeShapeLinha();
                return;
            }

            // Otherwise every line layer is dropped and each item is added again in collection
            // order, with -1 as the existing index, the value the map's layer lists take as
            // append. Starting from empty, layer i therefore comes from item i.
            component.MapaComponentMaquina.ClearAllLayerLinhasKdTreeShapeLinha();
            foreach (var item in component.ColecaoDeInformacaoShapeLinha)
            {
                component.CriarOuReemplazarLayerShapePolyLineKdTree(item, -1);
            }
        }

        /// <summary>
        /// Same steps as the line callback, applied to polygon shapes. The items are copied into
        /// itensShapePoligono, and keyed handlers go on each item's Poligonos and PropertyChanged.
        /// Then the polygon layers are cleared and fully rebuilt.
        /// </summary>
        private static void ColecaoDeInformacaoShapePoligonoPropertyChanged(BindableObject bindable,
            object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            ObservableCollection<InformacaoShapePoligono>? newColecao = newvalue as ObservableCollection<InformacaoShapePoligono>;
            ObservableCollection<InformacaoShapePoligono>? oldColecao = oldvalue as ObservableCollection<InformacaoShapePoligono>;

            if (oldColecao is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= component.ColecaoInformacaoShapePoligono_CollectionChanged;
            }

            if (newColecao is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += component.ColecaoInformacaoShapePoligono_CollectionChanged;
            }

            component.itensShapePoligono = [.. newColecao ?? []];

            if (oldColecao is not null)
            {
                // Keys here use the polygon handler names, so the item at position 0 is found
                // under "InformacaoShapePoligono_CollectionChanged0". Line and polygon entries
                // share the two dictionaries, and their differing name prefixes keep the keys
                // apart.
                for (int i = 0; i < oldColecao.Count; i++)
                {
                    var item = oldColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapePoligono_CollectionChanged)}{i}";
                    if (component.eventCollectionHandlerDictionary.TryGetValue(collectionKey, out var collectionHandler))
                    {
                        item.Poligonos.CollectionChanged -= collectionHandler;
                    }

                    var propKey = $"{nameof(component.InformacaoShapePoligono_PropertyChanged)}{i}";
                    if (component.eventPropertyHandlerDictionary.TryGetValue(propKey, out var propertyHandler))
                    {
                        item.PropertyChanged -= propertyHandler;
                    }
                }
            }

            if (newColecao is not null)
            {
                for (int i = 0; i < newColecao.Count; i++)
                {
                    var item = newColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapePoligono_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapePoligono_PropertyChanged)}{i}";

                    item.Poligonos.CollectionChanged += component.InformacaoShapePoligono_CollectionChanged(i, collectionKey);
                    item.PropertyChanged += component.InformacaoShapePoligono_PropertyChanged(i, propKey);
                }
            }

            // A null collection only clears the polygon layers.
            if (component.ColecaoDeInformacaoShapePoligono is null)
            {
                component.MapaComponentMaquina.ClearAllLayerPolygonsKdTreeShapePolygon();
                return;
            }

            // All polygon layers are dropped and re-appended in collection order, so layer
            // position matches item position.
            component.MapaComponentMaquina.ClearAllLayerPolygonsKdTreeShapePolygon();
            foreach (var item in component.ColecaoDeInformacaoShapePoligono)
            {
                component.CriarOuReemplazarLayerShapePolygonosKdTree(item, -1);
            }
        }

        /// <summary>
        /// Mutable point shapes follow the same pattern. They watch each item's Pontos collection
        /// and rebuild the mutable point layers, which are a separate group from the shape-file
        /// point layers.
        /// </summary>
        private static void ColecaoDeInformacaoShapePontoMutablePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            var newColecao = newvalue as ObservableCollection<InformacaoShapePonto>;
            var oldColecao = oldvalue as ObservableCollection<InformacaoShapePonto>;

            if (oldColecao is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= component.ColecaoInformacaoShapePontoMutable_CollectionChanged;
            }

            if (newColecao is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += component.ColecaoInformacaoShapePontoMutable_CollectionChanged;
            }

            // Copies the mutable point items, or gives an empty list when the new collection is
            // null.
            component.itensShapePontoMutable = [.. newColecao ?? []];

            if (oldColecao is not null)
            {
                // Both keys are built before either lookup, and each handler is detached only if
                // an entry exists for its key.
                for (int i = 0; i < oldColecao.Count; i++)
                {
                    var item = oldColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapePontoMutable_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapePontoMutable_PropertyChanged)}{i}";

                    if (component.eventCollectionHandlerDictionary.TryGetValue(collectionKey, out var collectionHandler))
                    {
                        item.Pontos.CollectionChanged -= collectionHandler;
                    }

                    if (component.eventPropertyHandlerDictionary.TryGetValue(propKey, out var propertyHandler))
                    {
                        item.PropertyChanged -= propertyHandler;
                    }
                }
            }

            if (newColecao is not null)
            {
                for (int i = 0; i < newColecao.Count; i++)
                {
                    var item = newColecao[i];

                    var collectionKey = $"{nameof(component.InformacaoShapePontoMutable_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapePontoMutable_PropertyChanged)}{i}";

                    // Attaches handlers built for this position, so the keys built above will find
                    // them when the collection is replaced.
                    item.Pontos.CollectionChanged += component.InformacaoShapePontoMutable_CollectionChanged(i, collectionKey);
                    item.PropertyChanged += component.InformacaoShapePontoMutable_PropertyChanged(i, propKey);
                }
            }

            // A null collection only drops the mutable point layers.
            if (component.ColecaoDeInformacaoShapePontoMutable is null)
            {
                component.MapaComponentMaquina.ClearAllLayersPontosPrimitivesMutable();
                return;
            }

            // Clearing removes the mutable point layers themselves, not just their points. Each
            // item is then appended again in order with -1.
            component.MapaComponentMaquina.ClearAllLayersPontosPrimitivesMutable();
            foreach (var item in component.ColecaoDeInformacaoShapePontoMutable)
            {
                component.CriarOuReemplazarLayerPontosMutable(item, -1);
            }
        }

        /// <summary>
        /// Mutable lines use the same InformacaoShapeLinha item type as the line shapes but keep
        /// their own handler keys, copied list and layer group. An item can therefore sit in both
        /// line collections with separate handlers.
        /// </summary>
        private static void ColecaoDeInformacaoShapeLinhaMutablePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            var newColecao = newvalue as ObservableCollection<InformacaoShapeLinha>;
            var oldColecao = oldvalue as ObservableCollection<InformacaoShapeLinha>;

            if (oldColecao is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= component.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
            }

            if (newColecao is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += component.ColecaoInformacaoShapeLinhaMutable_CollectionChanged;
            }

            // Copies the mutable line items, or gives an empty list when the new collection is
            // null.
            component.itensShapeLinhaMutable = [.. newColecao ?? []];

            if (oldColecao is not null)
            {
                for (int i = 0; i < oldColecao.Count; i++)
                {
                    var item = oldColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapeLinhaMutable_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapeLinhaMutable_PropertyChanged)}{i}";

                    // The Mutable handler names keep these keys distinct from the plain line keys
                    // of the same position.
                    if (component.eventCollectionHandlerDictionary.TryGetValue(collectionKey, out var collectionHandler))
                    {
                        item.Linhas.CollectionChanged -= collectionHandler;
                    }

                    if (component.eventPropertyHandlerDictionary.TryGetValue(propKey, out var propertyHandler))
                    {
                        item.PropertyChanged -= propertyHandler;
                    }
                }
            }

            if (newColecao is not null)
            {
                for (int i = 0; i < newColecao.Count; i++)
                {
                    var item = newColecao[i];

                    var collectionKey = $"{nameof(component.InformacaoShapeLinhaMutable_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapeLinhaMutable_PropertyChanged)}{i}";

                    // Watches the item's Linhas for added or removed lines and the item itself for
                    // property changes, each through a handler tied to position i.
                    item.Linhas.CollectionChanged += component.InformacaoShapeLinhaMutable_CollectionChanged(i, collectionKey);
                    item.PropertyChanged += component.InformacaoShapeLinhaMutable_PropertyChanged(i, propKey);
                }
            }

            // A null collection only drops the mutable polyline layers.
            if (component.ColecaoDeInformacaoShapeLinhaMutable is null)
            {
                component.MapaComponentMaquina.ClearAllLayersPolyLinePrimitivesMutable();
                return;
            }

            // All mutable polyline layers are dropped and re-appended in collection order.
            component.MapaComponentMaquina.ClearAllLayersPolyLinePrimitivesMutable();
            foreach (var item in component.ColecaoDeInformacaoShapeLinhaMutable)
            {
                component.CriarOuReemplazarLayerPolyLineMutable(item, -1);
            }
        }

        /// <summary>
        /// Mutable polygons repeat the mutable line steps on each item's Poligonos, with their own
        /// keys, copied list and layer group.
        /// </summary>
        private static void ColecaoDeInformacaoShapePoligonoMutablePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            var newColecao = newvalue as ObservableCollection<InformacaoShapePoligono>;
            var oldColecao = oldvalue as ObservableCollection<InformacaoShapePoligono>;

            if (oldColecao is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= component.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
            }

            if (newColecao is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += component.ColecaoInformacaoShapePoligonoMutable_CollectionChanged;
            }

            // Copies the mutable polygon items, or gives an empty list when the new collection is
            // null.
            component.itensShapePoligonoMutable = [.. newColecao ?? []];

            if (oldColecao is not null)
            {
                for (int i = 0; i < oldColecao.Count; i++)
                {
                    var item = oldColecao[i];
                    var collectionKey = $"{nameof(component.InformacaoShapePoligonoMutable_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapePoligonoMutable_PropertyChanged)}{i}";

                    if (component.eventCollectionHandlerDictionary.TryGetValue(collectionKey, out var collectionHandler))
                    {
                        item.Poligonos.CollectionChanged -= collectionHandler;
                    }

                    if (component.eventPropertyHandlerDictionary.TryGetValue(propKey, out var propertyHandler))
                    {
                        item.PropertyChanged -= propertyHandler;
                    }
                }
            }

            if (newColecao is not null)
            {
                for (int i = 0; i < newColecao.Count; i++)
                {
                    var item = newColecao[i];

                    var collectionKey = $"{nameof(component.InformacaoShapePoligonoMutable_CollectionChanged)}{i}";
                    var propKey = $"{nameof(component.InformacaoShapePoligonoMutable_PropertyChanged)}{i}";

                    // Handlers for the mutable polygon item at position i, stored under keys with
                    // the Mutable polygon prefix.
                    item.Poligonos.CollectionChanged += component.InformacaoShapePoligonoMutable_CollectionChanged(i, collectionKey);
                    item.PropertyChanged += component.InformacaoShapePoligonoMutable_PropertyChanged(i, propKey);
                }
            }

            // A null collection only drops the mutable polygon layers.
            if (component.ColecaoDeInformacaoShapePoligonoMutable is null)
            {
                component.MapaComponentMaquina.ClearAllLayersPolygonoPrimitivesMutable();
                return;
            }

            // All mutable polygon layers are dropped and re-appended in collection order.
            component.MapaComponentMaquina.ClearAllLayersPolygonoPrimitivesMutable();
            foreach (var item in component.ColecaoDeInformacaoShapePoligonoMutable)
            {
                component.CriarOuReemplazarLayerPolygonosMutable(item, -1);
            }
        }

        /// <summary>
        /// Forwards a new maneuver's size, paint, position, angle and side flag to the map. A null
        /// or differently typed value makes no call.
        /// </summary>
        private static void ManobraInfoPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            if (component != null && newvalue is ManobraInfo manobra)
            {
                component.MapaComponent.SetManobra(manobra.Size, manobra.Paint, manobra.Position, manobra.Angle, manobra.Direita);
            }
        }

        /// <summary>
        /// Rebuilds the per-kind collections of device collections from the devices bound to the
        /// control. This lets each kind of alarm and telemetry be watched as one collection of
        /// collections.
        /// </summary>
        private static void DispositivosTrabalhandoPorAplicacaoPropertyChanged(BindableObject bindable,
            object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI component)
                return;

            var newColecao = newvalue as ObservableCollection<DispositivoTrabalhandoPorAplicacao>;
            var oldColecao = oldvalue as ObservableCollection<DispositivoTrabalhandoPorAplicacao>;

            // Moves the device collection handler from the old collection to the new one, as the
            // shape callbacks do.
            if (oldColecao is INotifyCollectionChanged oldObservable)
            {
                oldObservable.CollectionChanged -= component.DispositivoTrabalhandoPorAplicacao_CollectionChanged;
            }

            if (newColecao is INotifyCollectionChanged newObservable)
            {
                newObservable.CollectionChanged += component.DispositivoTrabalhandoPorAplicacao_CollectionChanged;
            }

            // Without devices, all eight collections of collections become null. The alarm and
            // point-telemetry handlers treat null like an empty list and respond by clearing their
            // layers.
            if (component.DispositivosTrabalhandoPorAplicacao is null)
            {
                component.ColecaoDeColecaoApontamentoAlarme = null;
                component.ColecaoDeColecaoTelemetriaPontual = null;
                component.ColecaoDeColecaoTelemetriaIntermitente = null;
                component.ColecaoDeColecaoTelemetriaContinua = null;
                component.ColecaoDeColecaoApontamentoAlarmeResumido = null;
                component.ColecaoDeColecaoTelemetriaPontualResumida = null;
                component.ColecaoDeColecaoTelemetriaIntermitenteResumida = null;
                component.ColecaoDeColecaoTelemetriaContinuaResumida = null;
                return;
            }

            // Fresh empty collections are assigned before filling, so no entry from an earlier
            // device list carries over.
            component.ColecaoDeColecaoApontamentoAlarme = [];
            component.ColecaoDeColecaoTelemetriaPontual = [];
            component.ColecaoDeColecaoTelemetriaIntermitente = [];
            component.ColecaoDeColecaoTelemetriaContinua = [];
            component.ColecaoDeColecaoApontamentoAlarmeResumido = [];
            component.ColecaoDeColecaoTelemetriaPontualResumida = [];
            component.ColecaoDeColecaoTelemetriaIntermitenteResumida = [];
            component.ColecaoDeColecaoTelemetriaContinuaResumida = [];

            // One entry per device goes into each of the eight collections in device order, so
            // position k in each refers to device k. With three devices, every collection ends
            // with three entries.
            foreach (var item in component.DispositivosTrabalhandoPorAplicacao)
            {
                component.ColecaoDeColecaoApontamentoAlarme?.Add(item.ColecaoApontamentoAlarme);
                component.ColecaoDeColecaoTelemetriaPontual?.Add(item.ColecaoTelemetriaPontual);
                component.ColecaoDeColecaoTelemetriaIntermitente?.Add(item.ColecaoTelemetriaIntermitente);
                component.ColecaoDeColecaoTelemetriaContinua?.Add(item.ColecaoTelemetriaContinua);
                component.ColecaoDeColecaoApontamentoAlarmeResumido?.Add(item.ColecaoApontamentoAlarmeResumido);
                component.ColecaoDeColecaoTelemetriaPontualResumida?.Add(item.ColecaoTelemetriaPontualResumida);
                component.ColecaoDeColecaoTelemetriaIntermitenteResumida?.Add(item.ColecaoTelemetriaIntermitenteResumida);
                component.ColecaoDeColecaoTelemetriaContinuaResumida?.Add(item.ColecaoTelemetriaContinuaResumida);
            }
        }

        /// <summary>
        /// Empties the map's implements and their index lookup. It then sets the current implement
        /// index to -1, so the index refers to no entry of the now empty list.
        /// </summary>
        private void ClearAllImplements()
        {
            MapaComponentMaquina.ClearAllImplements();
            MapaComponentMaquina.ImplementIndexDictionary.Clear();
            CurrentImplementIndex = -1;
        }

        /// <summary>
        /// Turns changes to the collection of alarm collections into changes to the map's alarm
        /// layers. A layer is found by the collection's identity when it is created, and by
        /// position when it is removed.
        /// </summary>
        private void ColecaoApontamentoAlarme_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // This check runs before the action is read. When the collection is null or has just
            // become empty, every alarm layer is cleared whatever the action, which also covers
            // removing the last item.
            if (ColecaoDeColecaoApontamentoAlarme is null || ColecaoDeColecaoApontamentoAlarme.Count is 0)
            {
                MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarme();
                return;
            }

            // Move has no case here, so a moved item leaves the layers as they are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems is null)
                            return;

                        // Items that are not alarm collections are ignored.
                        foreach (var item in e.NewItems)
                        {
                            if (item is ColecaoApontamentoAlarme apontamento)
                            {
                                // Remove e recoloca os handlers
                                apontamento.Alarmes.CollectionChanged -= ApontamentoAlarme_CollectionChanged;
                                apontamento.PropertyChanged -= ApontamentoAlarme_PropertyChanged;

                                // Removing a delegate that is not attached does nothing. Detaching
                                // first therefore leaves exactly one subscription of each handler,
                                // even for an item that was already wired.
                                apontamento.Alarmes.CollectionChanged += ApontamentoAlarme_CollectionChanged;
                                apontamento.PropertyChanged += ApontamentoAlarme_PropertyChanged;

                                // Creates the collection's layer, or replaces it in place when a
                                // layer already exists for its identity. Visibility, legend and
                                // sensor are taken from the collection.
                                MapaComponentMaquina.CriarOuReemplazarApontamentoAlarme(apontamento);
                            }
                        }

                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        // The removed position is used as the layer position. The layer group
                        // removes that layer and moves every later identity's index down by one;
                        // for example, removing position 1 of three layers leaves the former layer
                        // 2 at position 1.
                        int removedIndex = e.OldStartingIndex;
                        MapaComponentMaquina.ClearSpecificLayerPontosKdTreeApontamentoAlarme(removedIndex);
                        break;
                    }

                case NotifyCollectionChangedAction.Reset:
                    {
                        // Reset drops all alarm layers and their identity entries.
                        MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarme();
                        break;
                    }

                case NotifyCollectionChangedAction.Replace:
                    {
                        // Replace events carry the old items, so the null-forgiving access holds.
                        // The old items' handlers are detached before the new items are wired.
                        foreach (var item in e.OldItems!)
                        {
                            if (item is ColecaoApontamentoAlarme apontamentoOld)
                            {
                                apontamentoOld.Alarmes.CollectionChanged -= ApontamentoAlarme_CollectionChanged;
                                apontamentoOld.PropertyChanged -= ApontamentoAlarme_PropertyChanged;
                            }
                        }

                        if (e.NewItems is null)
                            return;

                        // Each replacement item is wired and its layer is created or replaced by
                        // identity.
                        foreach (var item in e.NewItems)
                        {
                            if (item is ColecaoApontamentoAlarme apontamento)
                            {
                                apontamento.Alarmes.CollectionChanged += ApontamentoAlarme_CollectionChanged;
                                apontamento.PropertyChanged += ApontamentoAlarme_PropertyChanged;

                                MapaComponentMaquina.CriarOuReemplazarApontamentoAlarme(apontamento);
                            }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Same handling as the alarm collections, applied to point-telemetry collections, their
        /// Telemetrias lists and the point-telemetry layers.
        /// </summary>
        private void ColecaoTelemetriaPontual_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A null or just-emptied collection clears every point-telemetry layer, whatever the
            // action.
            if (ColecaoDeColecaoTelemetriaPontual is null || ColecaoDeColecaoTelemetriaPontual.Count is 0)
            {
                MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontual();
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewItems is null)
                            return;

                        foreach (var item in e.NewItems)
                        {
                            if (item is ColecaoTelemetriaPontual telemetriaPontual)
                            {
                                // Remove e recoloca os handlers
                                telemetriaPontual.Telemetrias.CollectionChanged -= TelemetriasPontual_CollectionChanged;
                                telemetriaPontual.PropertyChanged -= ColecaoTelemetriaPontual_PropertyChanged;

                                // Detaching first means each handler ends up attached once, even
                                // for an item that was already wired.
                                telemetriaPontual.Telemetrias.CollectionChanged += TelemetriasPontual_CollectionChanged;
                                telemetriaPontual.PropertyChanged += ColecaoTelemetriaPontual_PropertyChanged;

                                // Creates the point-telemetry layer or replaces it in place when
                                // its identity already has one.
                                MapaComponentMaquina.CriarOuReemplazarTelemetriaPontual(telemetriaPontual);
                            }
                        }

                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        // Removes the layer at the removed position and shifts later identities
                        // down by one.
                        int removedIndex = e.OldStartingIndex;
                        MapaComponentMaquina.ClearSpecificLayerPontosKdTreeTelemetriaPontual(removedIndex);
                        break;
                    }

                case NotifyCollectionChangedAction.Reset:
                    {
                        MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontual();
                        break;
                    }

                case NotifyCollectionChangedAction.Replace:
                    {
                        // Replace events carry the old items; their handlers are detached before
                        // the new ones are attached.
                        foreach (var item in e.OldItems!)
                        {
                            if (item is ColecaoTelemetriaPontual telemetriaPontualOld)
                            {
                                telemetriaPontualOld.Telemetrias.CollectionChanged -= TelemetriasPontual_CollectionChanged;
                                telemetriaPontualOld.PropertyChanged -= ColecaoTelemetriaPontual_PropertyChanged;
                            }
                        }

                        if (e.NewItems is null)
                            return;

                        foreach (var item in e.NewItems)
                        {
                            if (item is ColecaoTelemetriaPontual telemetriaPontual)
                            {
                                // Replacement items get both handlers and a layer created or
                                // replaced by identity.
                                telemetriaPontual.Telemetrias.CollectionChanged += TelemetriasPontual_CollectionChanged;
                                telemetriaPontual.PropertyChanged += ColecaoTelemetriaPontual_PropertyChanged;

                                MapaComponentMaquina.CriarOuReemplazarTelemetriaPontual(telemetriaPontual);
                            }
                        }
                        break;
                    }
            }
        }
        #endregion "Métodos Funções"
    }
}
