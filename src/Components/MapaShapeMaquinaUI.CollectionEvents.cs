/*
 * Keeps the layers held by MapaComponentMaquina in step with a set of observable collections, with
 * one handler per collection. Each handler reads the change kind from
 * NotifyCollectionChangedEventArgs. Added items get child handlers attached and a layer built,
 * removed positions have their layer cleared, a reset clears every layer of that kind, and a
 * replace detaches the old item before treating the new one like an add; Move and other actions
 * change nothing. The telemetry and alarm handlers attach named instance methods, while the shape
 * handlers attach per-position delegates that are later found by name-plus-index keys in two
 * shared dictionaries. Each shape handler ends by copying its collection into an itensShape field,
 * which a later Reset relies on to find the items whose handlers must be released.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.ComponentModel;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components
{
    public partial class MapaShapeMaquinaUI : Apresentacao.Graficos.Maui.MapaShapeUI
    {
        /// <summary>
        /// Maps the collection of intermittent telemetry groups onto polyline layers, one layer per
        /// group. Each group's Telemetrias list and the group's own properties get handlers of
        /// their own, so changes inside a group are handled apart from changes to this outer
        /// collection.
        /// </summary>
        private void ColecaoTelemetriaIntermitente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The emptiness test runs before the action switch. When the outer collection is null
            // or has just become empty, every intermittent layer is cleared whatever the action
            // was. For example, removing the only group arrives as Remove with Count 0 and takes
            // this branch instead of the indexed clear below.
            if (ColecaoDeColecaoTelemetriaIntermitente == null || ColecaoDeColecaoTelemetriaIntermitente.Count == 0)
            {
                MapaComponentMaquina.ClearAllLayerPolylinesKdTreeTelemetriaIntermitente();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            // Each handler is removed before it is added, so a group object that
                            // arrives again after being attached keeps a single subscription per
                            // handler. Removing a delegate that is not attached has no effect in
                            // C#; without that removal a re-added group would fire each handler
                            // twice.
                            foreach (ColecaoTelemetriaIntermitente newItem in e.NewItems)
                            {
                                newItem.Telemetrias.CollectionChanged -= TelemetriasIntermitente_CollectionChanged;
                                newItem.PropertyChanged -= TelemetriaIntermitente_PropertyChanged;
                                newItem.Telemetrias.CollectionChanged += TelemetriasIntermitente_CollectionChanged;
                                newItem.PropertyChanged += TelemetriaIntermitente_PropertyChanged;

                                // Runs after the subscriptions are in place. On the Replace path
                                // this is the only step that puts the incoming group on the map.
                                MapaComponentMaquina.CriarOuReemplazarTelemetriaIntermitente(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Clears only the layer at OldStartingIndex, the position where the
                        // removal started. For a group removed from index 2 of a three-item
                        // collection, the layer at index 2 is cleared.
                        MapaComponentMaquina.ClearSpecificLayerPolylinesKdTreeTelemetriaIntermitente(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Reached only when a reset leaves the collection non-empty, since an
                        // empty one takes the branch above; all intermittent layers are dropped
                        // here as well.
                        MapaComponentMaquina.ClearAllLayerPolylinesKdTreeTelemetriaIntermitente();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            // Detaches both handlers from each outgoing group, so a group that has
                            // left the collection no longer reaches these handlers.
                            foreach (ColecaoTelemetriaIntermitente oldItem in e.OldItems)
                            {
                                oldItem.Telemetrias.CollectionChanged -= TelemetriasIntermitente_CollectionChanged;
                                oldItem.PropertyChanged -= TelemetriaIntermitente_PropertyChanged;
                            }
                        }
                        // C# does not allow one switch section to fall into the next, so goto case
                        // sends the incoming groups in e.NewItems through the Add logic for
                        // subscription and layer creation.
                        goto case NotifyCollectionChangedAction.Add;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Maps continuous telemetry groups to polygon layers. Unlike the intermittent handler, the
        /// handler attached to each group's Telemetrias depends on the group's LegendaSecao flag.
        /// </summary>
        private void ColecaoTelemetriaContinuas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null or empty outer collection clears all continuous polygon layers before any
            // action is examined, so both the last removal and a Clear, which raises Reset at
            // Count 0, end up here.
            if (ColecaoDeColecaoTelemetriaContinua == null || ColecaoDeColecaoTelemetriaContinua.Count == 0)
            {
                MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinua();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (ColecaoTelemetriaContinua newItem in e.NewItems)
                            {
                                // Both Telemetrias handlers are removed, not only the one about to
                                // be added, because the group may have been attached earlier under
                                // the other LegendaSecao value. Removing a handler that is not
                                // attached is harmless.
                                newItem.Telemetrias.CollectionChanged -= TelemetriasContinuasSecao_CollectionChanged;
                                newItem.Telemetrias.CollectionChanged -= TelemetriasContinuas_CollectionChanged;
                                newItem.PropertyChanged -= TelemetriaContinua_PropertyChanged;
                                newItem.PropertyChanged += TelemetriaContinua_PropertyChanged;
                                // Exactly one of the two Telemetrias handlers is attached: groups
                                // with LegendaSecao true get the per-section handler and the rest
                                // get the plain one. The flag is read here, at add time.
                                if (newItem.LegendaSecao)
                                {
                                    newItem.Telemetrias.CollectionChanged += TelemetriasContinuasSecao_CollectionChanged;
                                }
                                else
                                {
                                    newItem.Telemetrias.CollectionChanged += TelemetriasContinuas_CollectionChanged;
                                }

                                // Layer creation follows the subscriptions, in the same order as
                                // the other telemetry handlers.
                                MapaComponentMaquina.CriarOuReemplazarTelemetriaContinua(newItem);

                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Clears the polygon layer at OldStartingIndex, the position the removed
                        // group occupied.
                        MapaComponentMaquina.ClearSpecificLayerPolygonKdTreeTelemetriaContinua(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // Reached when a reset leaves items in the collection; all continuous
                        // polygon layers are cleared.
                        MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinua();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (ColecaoTelemetriaContinua oldItem in e.OldItems)
                            {
                                // All three handlers come off each replaced group, including
                                // whichever Telemetrias handler LegendaSecao did not pick, before
                                // the Add logic handles the incoming groups.
                                oldItem.Telemetrias.CollectionChanged -= TelemetriasContinuasSecao_CollectionChanged;
                                oldItem.Telemetrias.CollectionChanged -= TelemetriasContinuas_CollectionChanged;
                                oldItem.PropertyChanged -= TelemetriaContinua_PropertyChanged;
                            }
                        }
                        // The Add logic re-subscribes each incoming group according to its own
                        // LegendaSecao value, which may differ from the old group's.
                        goto case NotifyCollectionChangedAction.Add;
                    default:
                        break;
                }
            }

        }
        /// <summary>
        /// Maps summarized point telemetry groups to point layers. Each group's Telemetrias
        /// collection and its PropertyChanged event get the summarized point handlers.
        /// </summary>
        private void ColecaoTelemetriaPontualResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The same emptiness rule applies to the summarized point layers: a null or empty
            // collection clears all of them, whatever the action.
            if (ColecaoDeColecaoTelemetriaPontualResumida == null || ColecaoDeColecaoTelemetriaPontualResumida.Count == 0)
            {
                MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontualResumida();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (ColecaoTelemetriaPontualResumida newItem in e.NewItems)
                            {
                                // Detaching before attaching keeps one subscription per handler if
                                // the same group object is added more than once.
                                newItem.Telemetrias.CollectionChanged -= TelemetriaPontualResumida_CollectionChanged;
                                newItem.PropertyChanged -= TelemetriaPontualResumida_PropertyChanged;
                                newItem.Telemetrias.CollectionChanged += TelemetriaPontualResumida_CollectionChanged;
                                newItem.PropertyChanged += TelemetriaPontualResumida_PropertyChanged;

                                // Creates or replaces the point layer for the group once its
                                // handlers are attached.
                                MapaComponentMaquina.CriarOuReemplazarTelemetriaPontualResumida(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Clears the summarized point layer at the removed position only.
                        MapaComponentMaquina.ClearSpecificLayerPontosKdTreeTelemetriaPontualResumida(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A reset that leaves the collection non-empty also clears every
                        // summarized point layer.
                        MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontualResumida();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (ColecaoTelemetriaPontualResumida oldItem in e.OldItems)
                            {
                                // Outgoing groups lose both handlers before the goto below handles
                                // the incoming ones as adds.
                                oldItem.Telemetrias.CollectionChanged -= TelemetriaPontualResumida_CollectionChanged;
                                oldItem.PropertyChanged -= TelemetriaPontualResumida_PropertyChanged;
                            }
                        }
                        goto case NotifyCollectionChangedAction.Add;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Maps summarized intermittent telemetry groups to polyline layers, using the same attach,
        /// clear and replace steps as the full intermittent handler.
        /// </summary>
        private void ColecaoTelemetriaIntermitenteResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null or empty collection clears all summarized intermittent polyline layers before
            // the action is read.
            if (ColecaoDeColecaoTelemetriaIntermitenteResumida == null || ColecaoDeColecaoTelemetriaIntermitenteResumida.Count == 0)
            {
                MapaComponentMaquina.ClearAllLayerPolylineKdTreeTelemetriaIntermitenteResumida();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (ColecaoTelemetriaIntermitenteResumida newItem in e.NewItems)
                            {
                                // Detaching before attaching keeps a single subscription per
                                // handler when a group object is re-added.
                                newItem.Telemetrias.CollectionChanged -= TelemetriaIntermitenteResumida_CollectionChanged;
                                newItem.PropertyChanged -= TelemetriaIntermitenteResumida_PropertyChanged;
                                newItem.Telemetrias.CollectionChanged += TelemetriaIntermitenteResumida_CollectionChanged;
                                newItem.PropertyChanged += TelemetriaIntermitenteResumida_PropertyChanged;

                                MapaComponentMaquina.CriarOuReemplazarTelemetriaIntermitenteResumida(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Clears the summarized polyline layer at OldStartingIndex.
                        MapaComponentMaquina.ClearSpecificLayerPolylineKdTreeTelemetriaIntermitenteResumida(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        MapaComponentMaquina.ClearAllLayerPolylineKdTreeTelemetriaIntermitenteResumida();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (ColecaoTelemetriaIntermitenteResumida oldItem in e.OldItems)
                            {
                                // Outgoing groups lose their Telemetrias and property handlers;
                                // the goto then subscribes and draws the incoming groups.
                                oldItem.Telemetrias.CollectionChanged -= TelemetriaIntermitenteResumida_CollectionChanged;
                                oldItem.PropertyChanged -= TelemetriaIntermitenteResumida_PropertyChanged;
                            }
                        }
                        goto case NotifyCollectionChangedAction.Add;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Maps summarized continuous telemetry groups to polygon layers. Unlike the full
        /// continuous handler, one Telemetrias handler is used whatever LegendaSecao holds.
        /// </summary>
        private void ColecaoTelemetriaContinuaResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null or empty collection clears all summarized continuous polygon layers, whatever
            // the action.
            if (ColecaoDeColecaoTelemetriaContinuaResumida == null || ColecaoDeColecaoTelemetriaContinuaResumida.Count == 0)
            {
                MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinuaResumida();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (ColecaoTelemetriaContinuaResumida newItem in e.NewItems)
                            {
                                // Detaching before attaching keeps one subscription per handler
                                // for a group object added again.
                                newItem.Telemetrias.CollectionChanged -= TelemetriaContinuaResumida_CollectionChanged;
                                newItem.PropertyChanged -= TelemetriaContinuaResumida_PropertyChanged;
                                newItem.Telemetrias.CollectionChanged += TelemetriaContinuaResumida_CollectionChanged;
                                newItem.PropertyChanged += TelemetriaContinuaResumida_PropertyChanged;

                                MapaComponentMaquina.CriarOuReemplazarTelemetriaContinuaResumida(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Clears the summarized polygon layer at the removed position.
                        MapaComponentMaquina.ClearSpecificLayerPolygonKdTreeTelemetriaContinuaResumida(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinuaResumida();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (ColecaoTelemetriaContinuaResumida oldItem in e.OldItems)
                            {
                                // Outgoing groups are detached before the Add logic takes over the
                                // incoming groups.
                                oldItem.Telemetrias.CollectionChanged -= TelemetriaContinuaResumida_CollectionChanged;
                                oldItem.PropertyChanged -= TelemetriaContinuaResumida_PropertyChanged;
                            }
                        }
                        goto case NotifyCollectionChangedAction.Add;
                    default:
                        break;
                }
            }

        }
        /// <summary>
        /// Maps summarized alarm groups to point layers. The collection handler here watches each
        /// group's Alarmes list rather than a Telemetrias list.
        /// </summary>
        private void ColecaoApontamentoAlarmeResumido_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A null or empty alarm collection clears every summarized alarm point layer before
            // the action is read.
            if (ColecaoDeColecaoApontamentoAlarmeResumido == null || ColecaoDeColecaoApontamentoAlarmeResumido.Count == 0)
            {
                MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarmeResumido();
            }
            else
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        if (e.NewItems != null)
                        {
                            foreach (ColecaoApontamentoAlarmeResumido newItem in e.NewItems)
                            {
                                // Detaching before attaching keeps one Alarmes handler and one
                                // property handler per group, even if the same group object is
                                // added twice.
                                newItem.Alarmes.CollectionChanged -= ApontamentoAlarmeResumido_CollectionChanged;
                                newItem.PropertyChanged -= ApontamentoAlarmeResumido_PropertyChanged;
                                newItem.Alarmes.CollectionChanged += ApontamentoAlarmeResumido_CollectionChanged;
                                newItem.PropertyChanged += ApontamentoAlarmeResumido_PropertyChanged;

                                MapaComponentMaquina.CriarOuReemplazarApontamentoAlarmeResumido(newItem);
                            }
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        // Clears the alarm point layer at OldStartingIndex.
                        MapaComponentMaquina.ClearSpecificLayerPontosKdTreeApontamentoAlarmeResumido(e.OldStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarmeResumido();
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (ColecaoApontamentoAlarmeResumido oldItem in e.OldItems)
                            {
                                // Replaced alarm groups lose both handlers; the goto below then
                                // treats the incoming groups as adds.
                                oldItem.Alarmes.CollectionChanged -= ApontamentoAlarmeResumido_CollectionChanged;
                                oldItem.PropertyChanged -= ApontamentoAlarmeResumido_PropertyChanged;
                            }
                        }
                        goto case NotifyCollectionChangedAction.Add;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Maps shape point items to point layers. The handlers attached here are built per
        /// position: InformacaoShapePonto_CollectionChanged(index, key) returns the delegate to
        /// attach, and Remove and Replace look delegates up in eventCollectionHandlerDictionary and
        /// eventPropertyHandlerDictionary by keys of the same form.
        /// </summary>
        private void ColecaoInformacaoShapePonto_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keys join the handler name and NewStartingIndex, so an item added at index 3 gives
            // "InformacaoShapePonto_CollectionChanged3" and
            // "InformacaoShapePonto_PropertyChanged3". For Remove and Reset, ObservableCollection
            // reports NewStartingIndex as -1, so those paths build their own keys.
            string eventHandlerKeyCollection = $"{nameof(InformacaoShapePonto_CollectionChanged)}{e.NewStartingIndex}";
            string eventHandlerKeyProperty = $"{nameof(InformacaoShapePonto_PropertyChanged)}{e.NewStartingIndex}";

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Each added item gets a Pontos handler and a property handler created for
                        // its position and key, so the same handler method can tell items at
                        // different positions apart.
                        foreach (InformacaoShapePonto newItem in e.NewItems)
                        {
                            //Pontos

                            newItem.Pontos.CollectionChanged += InformacaoShapePonto_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapePonto_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);

                            // Builds or replaces the point layer without passing an index, whereas
                            // the Replace path below passes e.NewStartingIndex.
                            CriarOuReemplazarLayerShapePontosKdTree(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The layer at the removed position is cleared before handlers are looked up,
                    // so the map change does not depend on whether a stored delegate is found.
                    MapaComponentMaquina.ClearSpecificLayerPontosKdTreeShapePontos(e.OldStartingIndex);
                    if (e.OldItems != null)
                    {
                        // Removal keys use OldStartingIndex because that is the position being
                        // vacated; an item removed from index 1 is looked up as
                        // "InformacaoShapePonto_CollectionChanged1", the key it was given when
                        // added at index 1.
                        string eventHandlerKeyCollectionOld = $"{nameof(InformacaoShapePonto_CollectionChanged)}{e.OldStartingIndex}";
                        string eventHandlerKeyPropertyOld = $"{nameof(InformacaoShapePonto_PropertyChanged)}{e.OldStartingIndex}";

                        // TryGetValue skips a missing key instead of throwing, so an item with no
                        // stored delegate is simply left as it is.
                        foreach (InformacaoShapePonto oldItem in e.OldItems)
                        {
                            //Pontos
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollectionOld, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Pontos.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyPropertyOld, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset clears every shape point layer first. Then ReleaseItemHandlers walks
                    // itensShapePonto, the copy taken after the previous event, because a reset
                    // does not list the items it removed.
                    MapaComponentMaquina.ClearAllLayerPontosKdTreeShapePontos();
                    // The selector item => item.Pontos names the child collection that holds each
                    // item's collection handler, alongside the two handler names passed as nameof
                    // values.
                    ReleaseItemHandlers(itensShapePonto, nameof(InformacaoShapePonto_CollectionChanged), nameof(InformacaoShapePonto_PropertyChanged), item => item.Pontos);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        // Zip pairs old and new items in order and stops at the shorter list. On a
                        // replace the old item held the same position as the new one, so the keys
                        // built from NewStartingIndex are used to look up its delegates.
                        foreach (var (oldItem, newItem) in e.OldItems!.Cast<InformacaoShapePonto>().Zip(e.NewItems.Cast<InformacaoShapePonto>()))
                        {
                            //Pontos
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollection, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Pontos.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyProperty, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                            newItem.Pontos.CollectionChanged += InformacaoShapePonto_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapePonto_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);

                            // After the delegates are swapped, the layer at e.NewStartingIndex is
                            // created or replaced with the new item.
                            CriarOuReemplazarLayerShapePontosKdTree(newItem, e.NewStartingIndex);
                        }
                    }
                    break;
                default:
                    break;
            }
            // Copies the collection after every event, including actions the switch ignores, so
            // the next Reset releases handlers on what the collection held just before it. A null
            // collection gives an empty copy.
            itensShapePonto = [.. ColecaoDeInformacaoShapePonto ?? []];
        }
        /// <summary>
        /// Maps shape line items to polyline layers, keyed per position in the same way as the
        /// point shapes but using the Linhas child collection.
        /// </summary>
        private void ColecaoInformacaoShapeLinha_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An item added at index 0 gets the keys "InformacaoShapeLinha_CollectionChanged0" and
            // "InformacaoShapeLinha_PropertyChanged0". The handler name in each key keeps line
            // keys apart from point and polygon keys in the shared dictionaries.
            string eventHandlerKeyCollection = $"{nameof(InformacaoShapeLinha_CollectionChanged)}{e.NewStartingIndex}";
            string eventHandlerKeyProperty = $"{nameof(InformacaoShapeLinha_PropertyChanged)}{e.NewStartingIndex}";

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapeLinha newItem in e.NewItems)
                        {
                            // Attaches the position-specific Linhas and property delegates before
                            // the layer is drawn.
                            newItem.Linhas.CollectionChanged += InformacaoShapeLinha_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapeLinha_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);
                            // Builds or replaces the polyline layer for the item without an
                            // explicit index.
                            CriarOuReemplazarLayerShapePolyLineKdTree(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Clears the line layer at OldStartingIndex before the handlers are looked up.
                    MapaComponentMaquina.ClearSpecificLayerLinhasKdTreeShapeLinha(e.OldStartingIndex);
                    if (e.OldItems != null)
                    {
                        // Lookup keys come from OldStartingIndex, the position the removed items
                        // occupied.
                        string eventHandlerKeyCollectionOld = $"{nameof(InformacaoShapeLinha_CollectionChanged)}{e.OldStartingIndex}";
                        string eventHandlerKeyPropertyOld = $"{nameof(InformacaoShapeLinha_PropertyChanged)}{e.OldStartingIndex}";
                        foreach (InformacaoShapeLinha oldItem in e.OldItems)
                        {
                            // Only delegates found under the stored keys are detached; a missing
                            // key leaves the item untouched.
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollectionOld, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Linhas.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyPropertyOld, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    MapaComponentMaquina.ClearAllLayerLinhasKdTreeShapeLinha();
                    // ReleaseItemHandlers works from itensShapeLinha, the snapshot taken after the
                    // previous event, with item => item.Linhas selecting the child collection.
                    ReleaseItemHandlers(itensShapeLinha, nameof(InformacaoShapeLinha_CollectionChanged), nameof(InformacaoShapeLinha_PropertyChanged), item => item.Linhas);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        // Old and new lines are paired by Zip, and the lookup uses the key for
                        // NewStartingIndex, the position both items share in a replace.
                        foreach (var (oldItem, newItem) in e.OldItems!.Cast<InformacaoShapeLinha>().Zip(e.NewItems.Cast<InformacaoShapeLinha>()))
                        {
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollection, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Linhas.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyProperty, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                            newItem.Linhas.CollectionChanged += InformacaoShapeLinha_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapeLinha_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);
                            // The new line's layer is created or replaced at e.NewStartingIndex
                            // once its delegates are attached.
                            CriarOuReemplazarLayerShapePolyLineKdTree(newItem, e.NewStartingIndex);
                        }
                    }
                    break;
                default:
                    break;
            }
            // The snapshot refresh runs after every event so that a later Reset sees the items
            // that were present just before it.
            itensShapeLinha = [.. ColecaoDeInformacaoShapeLinha ?? []];
        }
        /// <summary>
        /// Maps shape polygon items to polygon layers, with the Poligonos child collection watched
        /// through per-position delegates.
        /// </summary>
        private void ColecaoInformacaoShapePoligono_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Polygon keys use the handler name plus NewStartingIndex; an item added at index 5 is
            // keyed "InformacaoShapePoligono_CollectionChanged5".
            string eventHandlerKeyCollection = $"{nameof(InformacaoShapePoligono_CollectionChanged)}{e.NewStartingIndex}";
            string eventHandlerKeyProperty = $"{nameof(InformacaoShapePoligono_PropertyChanged)}{e.NewStartingIndex}";

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapePoligono newItem in e.NewItems)
                        {
                            // Each added polygon item gets delegates created for its position
                            // before its layer is built.
                            newItem.Poligonos.CollectionChanged += InformacaoShapePoligono_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapePoligono_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);

                            CriarOuReemplazarLayerShapePolygonosKdTree(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Clears the polygon layer at the removed position, then detaches handlers
                    // using keys built from OldStartingIndex.
                    MapaComponentMaquina.ClearSpecificLayerPolygonKdTreeShapePolygon(e.OldStartingIndex);
                    if (e.OldItems != null)
                    {
                        string eventHandlerKeyCollectionOld = $"{nameof(InformacaoShapePoligono_CollectionChanged)}{e.OldStartingIndex}";
                        string eventHandlerKeyPropertyOld = $"{nameof(InformacaoShapePoligono_PropertyChanged)}{e.OldStartingIndex}";
                        foreach (InformacaoShapePoligono oldItem in e.OldItems)
                        {
                            // TryGetValue avoids an exception when no delegate was stored under
                            // the old key.
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollectionOld, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Poligonos.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyPropertyOld, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    MapaComponentMaquina.ClearAllLayerPolygonsKdTreeShapePolygon();
                    // Polygon handlers are released from itensShapePoligono because the reset
                    // itself does not list the removed items.
                    ReleaseItemHandlers(itensShapePoligono, nameof(InformacaoShapePoligono_CollectionChanged), nameof(InformacaoShapePoligono_PropertyChanged), item => item.Poligonos);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        foreach (var (oldItem, newItem) in e.OldItems!.Cast<InformacaoShapePoligono>().Zip(e.NewItems.Cast<InformacaoShapePoligono>()))
                        {
                            // The old polygon's delegates are found under the key for the shared
                            // position and removed before the new item is subscribed.
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollection, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Poligonos.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyProperty, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                            newItem.Poligonos.CollectionChanged += InformacaoShapePoligono_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapePoligono_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);
                            // Creates or replaces the polygon layer at e.NewStartingIndex for the
                            // incoming item.
                            CriarOuReemplazarLayerShapePolygonosKdTree(newItem, e.NewStartingIndex);
                        }
                    }
                    break;
                default:
                    break;
            }
            // Refreshes the polygon snapshot used by the next Reset; a null collection leaves it
            // empty.
            itensShapePoligono = [.. ColecaoDeInformacaoShapePoligono ?? []];
        }
        /// <summary>
        /// Maps the editable point items, which are also of type InformacaoShapePonto, to separate
        /// mutable point layers. The Mutable handler names in the keys keep them apart from the
        /// ordinary point keys in the same dictionaries.
        /// </summary>
        private void ColecaoInformacaoShapePontoMutable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keys take the form "InformacaoShapePontoMutable_CollectionChanged" plus the index,
            // so an item at index 2 does not collide with
            // "InformacaoShapePonto_CollectionChanged2" from the non-mutable collection.
            string eventHandlerKeyCollection = $"{nameof(InformacaoShapePontoMutable_CollectionChanged)}{e.NewStartingIndex}";
            string eventHandlerKeyProperty = $"{nameof(InformacaoShapePontoMutable_PropertyChanged)}{e.NewStartingIndex}";

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // Each added mutable point item gets Pontos and property delegates created
                        // for its position.
                        foreach (InformacaoShapePonto newItem in e.NewItems)
                        {
                            //Pontos

                            newItem.Pontos.CollectionChanged += InformacaoShapePontoMutable_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapePontoMutable_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);

                            // Builds or replaces the mutable point layer; unlike the other shape
                            // handlers, this one uses no KdTree layer call.
                            CriarOuReemplazarLayerPontosMutable(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Clears the mutable point layer at OldStartingIndex before the stored
                    // delegates are looked up by their old-position keys.
                    MapaComponentMaquina.ClearSpecificLayerPontosMutable(e.OldStartingIndex);
                    if (e.OldItems != null)
                    {
                        string eventHandlerKeyCollectionOld = $"{nameof(InformacaoShapePontoMutable_CollectionChanged)}{e.OldStartingIndex}";
                        string eventHandlerKeyPropertyOld = $"{nameof(InformacaoShapePontoMutable_PropertyChanged)}{e.OldStartingIndex}";

                        // Missing keys are skipped, so removal proceeds for items without stored
                        // delegates.
                        foreach (InformacaoShapePonto oldItem in e.OldItems)
                        {
                            //Pontos
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollectionOld, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Pontos.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyPropertyOld, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset clears all mutable point primitives and then releases the handlers
                    // of the items held in itensShapePontoMutable.
                    MapaComponentMaquina.ClearAllLayersPontosPrimitivesMutable();
                    ReleaseItemHandlers(itensShapePontoMutable, nameof(InformacaoShapePontoMutable_CollectionChanged), nameof(InformacaoShapePontoMutable_PropertyChanged), item => item.Pontos);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        // The old and new mutable points are paired in order; delegates stored
                        // under the shared position's key come off the old item before the new
                        // item is subscribed.
                        foreach (var (oldItem, newItem) in e.OldItems!.Cast<InformacaoShapePonto>().Zip(e.NewItems.Cast<InformacaoShapePonto>()))
                        {
                            //Pontos
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollection, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Pontos.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyProperty, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                            newItem.Pontos.CollectionChanged += InformacaoShapePontoMutable_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapePontoMutable_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);

                            // The new mutable point layer is created or replaced at
                            // e.NewStartingIndex.
                            CriarOuReemplazarLayerPontosMutable(newItem, e.NewStartingIndex);
                        }
                    }
                    break;
                default:
                    break;
            }
            // Refreshes the mutable point snapshot that the next Reset uses.
            itensShapePontoMutable = [.. ColecaoDeInformacaoShapePontoMutable ?? []];
        }
        /// <summary>
        /// Maps editable line items to mutable polyline layers, following the same key, Remove,
        /// Reset and Replace rules as the other shape handlers but with Mutable handler names.
        /// </summary>
        private void ColecaoInformacaoShapeLinhaMutable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An item added at index 4 gets "InformacaoShapeLinhaMutable_CollectionChanged4" and
            // "InformacaoShapeLinhaMutable_PropertyChanged4", which stay distinct from the plain
            // line keys.
            string eventHandlerKeyCollection = $"{nameof(InformacaoShapeLinhaMutable_CollectionChanged)}{e.NewStartingIndex}";
            string eventHandlerKeyProperty = $"{nameof(InformacaoShapeLinhaMutable_PropertyChanged)}{e.NewStartingIndex}";

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        foreach (InformacaoShapeLinha newItem in e.NewItems)
                        {
                            // Attaches the position-specific delegates to the item's Linhas and
                            // PropertyChanged before drawing.
                            newItem.Linhas.CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);
                            CriarOuReemplazarLayerPolyLineMutable(newItem);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Clears the mutable polyline at the removed position; handler lookup then
                    // uses OldStartingIndex keys.
                    MapaComponentMaquina.ClearSpecificLayerPolylineMutable(e.OldStartingIndex);
                    if (e.OldItems != null)
                    {
                        string eventHandlerKeyCollectionOld = $"{nameof(InformacaoShapeLinhaMutable_CollectionChanged)}{e.OldStartingIndex}";
                        string eventHandlerKeyPropertyOld = $"{nameof(InformacaoShapeLinhaMutable_PropertyChanged)}{e.OldStartingIndex}";
                        foreach (InformacaoShapeLinha oldItem in e.OldItems)
                        {
                            // TryGetValue skips any position with no stored delegate instead of
                            // throwing.
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollectionOld, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Linhas.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyPropertyOld, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset clears every mutable polyline primitive and then releases handlers
                    // from the items in itensShapeLinhaMutable.
                    MapaComponentMaquina.ClearAllLayersPolyLinePrimitivesMutable();
                    ReleaseItemHandlers(itensShapeLinhaMutable, nameof(InformacaoShapeLinhaMutable_CollectionChanged), nameof(InformacaoShapeLinhaMutable_PropertyChanged), item => item.Linhas);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewItems != null)
                    {
                        foreach (var (oldItem, newItem) in e.OldItems!.Cast<InformacaoShapeLinha>().Zip(e.NewItems.Cast<InformacaoShapeLinha>()))
                        {
                            // The old item's delegates are found under the key for the replaced
                            // position and detached before the new item is wired.
                            if (eventCollectionHandlerDictionary.TryGetValue(eventHandlerKeyCollection, out NotifyCollectionChangedEventHandler eventHandler))
                            {
                                oldItem.Linhas.CollectionChanged -= eventHandler;
                            }
                            if (eventPropertyHandlerDictionary.TryGetValue(eventHandlerKeyProperty, out PropertyChangedEventHandler eventPropertyHandler))
                            {
                                oldItem.PropertyChanged -= eventPropertyHandler;
                            }
                            newItem.Linhas.CollectionChanged += InformacaoShapeLinhaMutable_CollectionChanged(e.NewStartingIndex, eventHandlerKeyCollection);
                            newItem.PropertyChanged += InformacaoShapeLinhaMutable_PropertyChanged(e.NewStartingIndex, eventHandlerKeyProperty);
                            // Creates or replaces the mutable polyline at e.NewStartingIndex for
                            // the incoming item.
                            CriarOuReemplazarLayerPolyLineMutable(newItem, e.NewStartingIndex);
                        }
                    }
                    break;
                default:
                    break;
            }
            // Refreshes the mutable line snapshot after every event, so a later Reset releases
            // handlers on the items present just before it.
            itensShapeLinhaMutable = [.. ColecaoDeInformacaoShapeLinhaMutable ?? []];
        }
    }
}
