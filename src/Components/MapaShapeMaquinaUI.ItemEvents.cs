/*
 * Forwards change notifications from observable collections of alarm records, telemetry readings,
 * alarm flags, vehicles and implements to MapaComponentMaquina or to this class's drawing helpers.
 * Collection handlers mostly act on Add and pass the new items as one array to the matching
 * MapaComponentMaquina method. Property handlers turn the sender's Identidade into a layer index
 * through one of MapaComponentMaquina's index dictionaries, then switch visibility, legend or
 * sensor for that layer. Flag groups and implements also own nested collections: each flag group's
 * Alarmes is subscribed when the group is added, and each Controlador gets one cached Secoes
 * handler kept in secoesHandlers so it can later be detached.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Solribex.Apresentacao.Graficos.Maui;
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
using Solribex.Maquina.Cadastro.Mapas.MapaShape;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using ApontamentoAlarmeDados = Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados.ApontamentoAlarme;
using ApontamentoAlarmeResumidoDados = Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados.ApontamentoAlarmeResumido;
using TelemetriaContinuaGeometriaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados.TelemetriaContinuaGeometria;
using TelemetriaContinuaResumidaGeometriaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados.TelemetriaContinuaResumidaGeometria;
using TelemetriaIntermitenteDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados.TelemetriaIntermitente;
using TelemetriaIntermitenteResumidaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados.TelemetriaIntermitenteResumida;
using TelemetriaPontualDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados.TelemetriaPontual;
using TelemetriaPontualResumidaDados = Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados.TelemetriaPontualResumida;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;

public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// One Secoes handler per Controlador, keyed by object reference rather than Equals. A lambda
    /// built from a new closure is a different delegate, so -= only detaches a handler if it
    /// receives this stored instance. Entries are removed when their implement is removed and all
    /// are dropped on Reset.
    /// </summary>
    readonly Dictionary<Controlador, NotifyCollectionChangedEventHandler> secoesHandlers = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// On Add, each new flag group gets its Alarmes collection and its own property changes hooked,
    /// then the group's current alarms are drawn. Remove takes no action here, and Reset clears all
    /// flag images.
    /// </summary>
    void Bandeiras_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (ColecaoApontamentoAlarmeResumido item in e.NewItems)
                    {
                        // Unsubscribing first leaves exactly one subscription per handler even if
                        // the same group object is added twice; removing a handler that was never
                        // attached does nothing.
                        item.Alarmes.CollectionChanged -= BandeirasAlarmes_CollectionChanged;
                        item.PropertyChanged -= Bandeiras_PropertyChanged;
                        item.Alarmes.CollectionChanged += BandeirasAlarmes_CollectionChanged;
                        item.PropertyChanged += Bandeiras_PropertyChanged;
                        // Alarms already in the group raise no Add event of their own, so they are
                        // drawn here; alarms added later arrive through
                        // BandeirasAlarmes_CollectionChanged.
                        foreach (ApontamentoAlarmeResumidoDados alarme in item.Alarmes)
                        {
                            AddBandeira(alarme);
                        }
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // not supported yet
                break;
            case NotifyCollectionChangedAction.Reset:
                ClearAllImages();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A null outer collection clears every alarm point from the map instead of handling the event.
    /// Only Add is acted on; other actions leave the map unchanged.
    /// </summary>
    void ApontamentoAlarme_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (ColecaoDeColecaoApontamentoAlarme == null)
        {
            MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarme();
            return;
        }
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                {
                    // NewItems?.Count > 0 is false both for an empty list and for null NewItems,
                    // because a lifted comparison with null yields false.
                    if (e.NewItems?.Count > 0)
                    {
                        // The test compares exact runtime types, so a subclass of
                        // ApontamentoAlarmeDados, or a null first item, makes the whole batch
                        // skip. Only item 0 is checked, so every item in the batch must be
                        // convertible for Cast to succeed.
                        if (e.NewItems[0]?.GetType() == typeof(ApontamentoAlarmeDados))
                            MapaComponentMaquina.AddToApontamentoAlarme(e.NewItems.Cast<ApontamentoAlarmeDados>().ToArray());
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Example: an Add of three items whose first is TelemetriaPontualDados sends a three-element
    /// array to AddToTelemetriaPontual in a single call. Removes, moves and resets do not reach the
    /// map.
    /// </summary>
    void TelemetriasPontual_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaPontualDados))
                        MapaComponentMaquina.AddToTelemetriaPontual(e.NewItems.Cast<TelemetriaPontualDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same pattern as the point telemetry handler: an Add batch passes the exact-type check on its
    /// first item and goes to the intermittent telemetry layer as one array.
    /// </summary>
    void TelemetriasIntermitente_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaIntermitenteDados))
                        MapaComponentMaquina.AddToTelemetriaIntermitente(e.NewItems.Cast<TelemetriaIntermitenteDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Takes the same item type as TelemetriasContinuas_CollectionChanged but sends it to the
    /// per-section method, AddToTelemetriaContinuaPorSecao. Which of the two a collection reaches
    /// depends on which handler it was subscribed to.
    /// </summary>
    void TelemetriasContinuasSecao_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaContinuaGeometriaDados))
                        MapaComponentMaquina.AddToTelemetriaContinuaPorSecao(e.NewItems.Cast<TelemetriaContinuaGeometriaDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Items go to AddToTelemetriaContinua, the whole-collection counterpart of the per-section
    /// handler above.
    /// </summary>
    void TelemetriasContinuas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaContinuaGeometriaDados))
                        MapaComponentMaquina.AddToTelemetriaContinua(e.NewItems.Cast<TelemetriaContinuaGeometriaDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Summarised alarm records are forwarded under the same first-item type check as the other
    /// handlers. The spread collection expression builds the argument from the casted sequence.
    /// </summary>
    void ApontamentoAlarmeResumido_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(ApontamentoAlarmeResumidoDados))
                        MapaComponentMaquina.AddToApontamentoAlarmeResumido([.. e.NewItems.Cast<ApontamentoAlarmeResumidoDados>()]);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Draws flags as alarms are added to one group's Alarmes collection. If Bandeiras has become
    /// null, every image is cleared and the event is ignored.
    /// </summary>
    void BandeirasAlarmes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (Bandeiras == null)
        {
            ClearAllImages();
            return;
        }
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                {
                    if (e.NewItems != null)
                    {
                        // The typed foreach variable casts each item, so any element that is not
                        // ApontamentoAlarmeResumidoDados throws InvalidCastException.
                        foreach (ApontamentoAlarmeResumidoDados item in e.NewItems)
                        {
                            AddBandeira(item);
                        }
                    }
                    break;
                }
            // Remove, Replace and Move leave the images already drawn in place.
            case NotifyCollectionChangedAction.Remove:
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Move:
                // not supported yet
                break;
            // ClearAllImages takes no group argument, so resetting one group's Alarmes calls the
            // same clear used for the whole Bandeiras collection.
            case NotifyCollectionChangedAction.Reset:
                ClearAllImages();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Summarised point telemetry is forwarded in one array after the first-item exact-type check.
    /// </summary>
    void TelemetriaPontualResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaPontualResumidaDados))
                        MapaComponentMaquina.AddToTelemetriaPontualResumida(e.NewItems.Cast<TelemetriaPontualResumidaDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Summarised intermittent telemetry is forwarded to AddTelemetriaIntermitenteResumida after
    /// the same check.
    /// </summary>
    void TelemetriaIntermitenteResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaIntermitenteResumidaDados))
                        MapaComponentMaquina.AddTelemetriaIntermitenteResumida(e.NewItems.Cast<TelemetriaIntermitenteResumidaDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Unlike the other Add handlers, this one has an extra gate on the layer's state.
    /// </summary>
    void TelemetriaContinuaResumida_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems?.Count > 0)
                {
                    if (e.NewItems[0]?.GetType() == typeof(TelemetriaContinuaResumidaGeometriaDados))
                        if (MapaComponentMaquina.LayerPrimitiveKdTree.LayerPolygonoKdTreeTelemetriaContinuaResumida.Count > 0)
                            MapaComponentMaquina.AddTelemetriaContinuaResumida(e.NewItems.Cast<TelemetriaContinuaResumidaGeometriaDados>().ToArray());
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// The early return fires only when the outer collection exists and is empty; if it is null,
    /// null == 0 is false and handling continues.
    /// </summary>
    void ApontamentoAlarme_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoApontamentoAlarme?.Count == 0) return;
        // The sender must be a ColecaoApontamentoAlarme, or the cast throws.
        var colecaoApontamentoAlarme = (ColecaoApontamentoAlarme)sender;
        // The indexer throws KeyNotFoundException when this Identidade was never registered, so a
        // collection must be indexed by MapaComponentMaquina before its properties change.
        int colecaoApontamentoAlarmeIndex = MapaComponentMaquina.IndexApontamentoAlarmeDictionary[colecaoApontamentoAlarme.Identidade];

        // Property names are matched as literal strings, so renaming Visivel, Legenda or
        // IdentidadeSensor on the collection class stops these updates without a compile error.
        // Other names do nothing.
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerApontamentoAlarme(colecaoApontamentoAlarmeIndex, colecaoApontamentoAlarme.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaApontamentoAlarme(colecaoApontamentoAlarme.Legenda, colecaoApontamentoAlarmeIndex);
                break;
            case "IdentidadeSensor":
                // The whole collection is passed, not only its sensor, together with the layer
                // index already found.
                MapaComponentMaquina.SetNewSensorIndexApontamentoAlarme(colecaoApontamentoAlarme, colecaoApontamentoAlarmeIndex);
                break;
        }
    }

    /// <summary>
    /// Maps a point telemetry collection's property change onto its layer. The sender's Identidade
    /// selects the index from IndexTelemetriaPontualDictionary, and the same string switch as the
    /// alarm handler applies.
    /// </summary>
    void ColecaoTelemetriaPontual_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaPontual?.Count == 0) return;
        var telemetriaPontual = (ColecaoTelemetriaPontual)sender;
        int telemetriaPontualIndex = MapaComponentMaquina.IndexTelemetriaPontualDictionary[telemetriaPontual.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerTelemetriaPontual(telemetriaPontualIndex, telemetriaPontual.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaPontual(telemetriaPontual.Legenda, telemetriaPontualIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexTelemetriaPontual(telemetriaPontual, telemetriaPontualIndex);
                break;
        }
    }

    /// <summary>
    /// Same flow for intermittent telemetry. Its index comes from
    /// IndexTelemetriaIntermitenteDictionary, which must already contain the sender's Identidade.
    /// </summary>
    void TelemetriaIntermitente_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaIntermitente?.Count == 0) return;
        var telemetriaIntermitente = (ColecaoTelemetriaIntermitente)sender;
        int telemetriaIntermitenteIndex = MapaComponentMaquina.IndexTelemetriaIntermitenteDictionary[telemetriaIntermitente.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerTelemetriaIntermitente(telemetriaIntermitenteIndex, telemetriaIntermitente.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaIntermitente(telemetriaIntermitente.Legenda, telemetriaIntermitenteIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexTelemetriaIntermitente(telemetriaIntermitente, telemetriaIntermitenteIndex);
                break;
        }
    }

    /// <summary>
    /// Continuous telemetry follows the same flow and also matches a fourth property name.
    /// </summary>
    void TelemetriaContinua_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaContinua?.Count == 0) return;
        var telemetriaContinua = (ColecaoTelemetriaContinua)sender;
        int telemetriaContinuaIndex = MapaComponentMaquina.IndexTelemetriaContinuaDictionary[telemetriaContinua.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerTelemetriaContinua(telemetriaContinuaIndex, telemetriaContinua.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaContinua(telemetriaContinua.Legenda, telemetriaContinuaIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexTelemetriaContinua(telemetriaContinua, telemetriaContinuaIndex);
                break;
            // LegendaSecao is matched but changes nothing on the map.
            case "LegendaSecao":
                break;
        }
    }

    /// <summary>
    /// Summarised alarm collections use their own index dictionary and layer methods, with the same
    /// null-versus-empty guard as the others.
    /// </summary>
    void ApontamentoAlarmeResumido_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoApontamentoAlarmeResumido?.Count == 0) return;
        var colecaoApontamentoAlarmeResumido = (ColecaoApontamentoAlarmeResumido)sender;
        int colecaoApontamentoAlarmeResumidoIndex = MapaComponentMaquina.IndexApontamentoAlarmeResumidoDictionary[colecaoApontamentoAlarmeResumido.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerApontamentoAlarmeResumido(colecaoApontamentoAlarmeResumidoIndex, colecaoApontamentoAlarmeResumido.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaApontamentoAlarmeResumido(colecaoApontamentoAlarmeResumido.Legenda, colecaoApontamentoAlarmeResumidoIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexApontamentoAlarmeResumido(colecaoApontamentoAlarmeResumido, colecaoApontamentoAlarmeResumidoIndex);
                break;
        }
    }

    /// <summary>
    /// The guard checks the summarised alarm collection, not Bandeiras, so flag visibility events
    /// are ignored whenever that collection is empty.
    /// </summary>
    void Bandeiras_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoApontamentoAlarmeResumido?.Count == 0) return;
        var visibilidadeBandeira = (ColecaoApontamentoAlarmeResumido)sender;
        switch (e.PropertyName)
        {
            case "Visivel":
                // One group's Visivel value is passed to HideShowAllImages, which receives no
                // group argument.
                HideShowAllImages(visibilidadeBandeira.Visivel);
                break;
            // A legend change on a flag group has no effect yet.
            case "Legenda":
                // not supported yet
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Summarised point telemetry takes its index from IndexTelemetriaPontualResumidoDictionary; a
    /// missing Identidade throws.
    /// </summary>
    void TelemetriaPontualResumida_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaPontualResumida?.Count == 0) return;
        var telemetriaPontualResumida = (ColecaoTelemetriaPontualResumida)sender;
        int telemetriaPontualResumidoIndex = MapaComponentMaquina.IndexTelemetriaPontualResumidoDictionary[telemetriaPontualResumida.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerTelemetriaPontualResumida(telemetriaPontualResumidoIndex, telemetriaPontualResumida.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaPontualResumido(telemetriaPontualResumida.Legenda, telemetriaPontualResumidoIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexTelemetriaPontualResumida(telemetriaPontualResumida, telemetriaPontualResumidoIndex);
                break;
        }
    }

    /// <summary>
    /// Summarised intermittent telemetry uses the same lookup-then-switch flow as its full
    /// counterpart.
    /// </summary>
    void TelemetriaIntermitenteResumida_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaIntermitenteResumida?.Count == 0) return;
        var telemetriaIntermitenteResumida = (ColecaoTelemetriaIntermitenteResumida)sender;
        int telemetriaIntermitenteResumidoIndex = MapaComponentMaquina.IndexTelemetriaIntermitenteResumidoDictionary[telemetriaIntermitenteResumida.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerTelemetriaIntermitenteResumida(telemetriaIntermitenteResumidoIndex, telemetriaIntermitenteResumida.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaIntermitenteResumida(telemetriaIntermitenteResumida.Legenda, telemetriaIntermitenteResumidoIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexTelemetriaIntermitenteResumida(telemetriaIntermitenteResumida, telemetriaIntermitenteResumidoIndex);
                break;
        }
    }

    /// <summary>
    /// Summarised continuous telemetry has no LegendaSecao case, so that name falls through and
    /// does nothing.
    /// </summary>
    void TelemetriaContinuaResumida_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ColecaoDeColecaoTelemetriaContinuaResumida?.Count == 0) return;
        var telemetriaContinuaResumida = (ColecaoTelemetriaContinuaResumida)sender;
        int telemetriaContinuaResumidoIndex = MapaComponentMaquina.IndexTelemetriaContinuaResumidoDictionary[telemetriaContinuaResumida.Identidade];
        switch (e.PropertyName)
        {
            case "Visivel":
                MapaComponentMaquina.ShowHideSpecificLayerTelemetriaContinuaResumida(telemetriaContinuaResumidoIndex, telemetriaContinuaResumida.Visivel);
                break;
            case "Legenda":
                MapaComponentMaquina.SetNewLegendaTelemetriaContinuaResumida(telemetriaContinuaResumida.Legenda, telemetriaContinuaResumidoIndex);
                break;
            case "IdentidadeSensor":
                MapaComponentMaquina.SetNewSensorIndexTelemetriaContinuaResumida(telemetriaContinuaResumida, telemetriaContinuaResumidoIndex);
                break;
        }
    }

    /// <summary>
    /// Add draws each vehicle, Remove erases the vehicles that left the collection, Reset erases
    /// them all. Replace and Move do nothing.
    /// </summary>
    void Veiculos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (DispositivoTrabalhando veiculo in e.NewItems)
                    {
                        AddVehicle(veiculo);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                {
                    System.Collections.ObjectModel.Collection<DispositivoTrabalhando> items = [];
                    System.Collections.ObjectModel.Collection<DispositivoTrabalhando> oldItems = [];
                    // A Remove event normally carries only OldItems, so items is usually empty and
                    // every old item is erased.
                    if (e.NewItems != null)
                        foreach (DispositivoTrabalhando item in e.NewItems) { items.Add(item); }
                    if (e.OldItems != null)
                        foreach (DispositivoTrabalhando item in e.OldItems) { oldItems.Add(item); }

                    // Except uses DispositivoTrabalhando's default equality and also drops
                    // duplicates. Example: OldItems {A, B}, NewItems null gives {A, B}, so
                    // vehicles A and B are erased by Identidade.
                    IEnumerable<DispositivoTrabalhando> itemsNotPresent = oldItems.Except(items);


                    foreach (var item in itemsNotPresent)
                    {
                        RemoveSpecificVehicle(item.Identidade);
                    }
                    break;
                }
            case NotifyCollectionChangedAction.Reset:
                ClearAllVehicles();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Keeps drawn implements and their Secoes subscriptions in step with the Implements
    /// collection. Replace and Move are ignored.
    /// </summary>
    void Implements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                if (e.NewItems != null)
                {
                    foreach (Controlador implement in e.NewItems)
                    {
                        // SecoesHandler returns the cached delegate, so this -= then += pair keeps
                        // exactly one subscription even when the same implement is added again.
                        implement.Secoes.CollectionChanged -= SecoesHandler(implement);
                        implement.Secoes.CollectionChanged += SecoesHandler(implement);

                        AddImplement(implement);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                // Removal rebuilds the drawing: everything is cleared, the removed implements are
                // detached, then every remaining implement is redrawn.
                ClearAllImplements();
                if (e.OldItems != null)
                {
                    foreach (Controlador implement in e.OldItems)
                    {
                        // Remove returns the delegate that was actually subscribed; an implement
                        // with no cache entry is left as it is.
                        if (secoesHandlers.Remove(implement, out var handler))
                            implement.Secoes.CollectionChanged -= handler;
                    }
                }
                if (Implements?.Count > 0)
                {
                    foreach (Controlador implement in Implements)
                    {
                        // Remaining implements keep their cached handler, so this
                        // detach-and-reattach changes nothing for them except repeating the draw.
                        implement.Secoes.CollectionChanged -= SecoesHandler(implement);
                        implement.Secoes.CollectionChanged += SecoesHandler(implement);
                        AddImplement(implement);
                    }
                }
                break;
            case NotifyCollectionChangedAction.Reset:
                ClearAllImplements();
                // Every cached handler is detached before the cache is cleared; after Clear, a
                // later Add builds a new closure for the same implement.
                foreach (var (implement, handler) in secoesHandlers)
                {
                    implement.Secoes.CollectionChanged -= handler;
                }
                secoesHandlers.Clear();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns the cached handler for this implement, creating and storing one on first request so
    /// that later calls give the same delegate back.
    /// </summary>
    NotifyCollectionChangedEventHandler SecoesHandler(Controlador implement)
    {
        if (!secoesHandlers.TryGetValue(implement, out var handler))
        {
            // The controller identity is read once here and fixed inside the closure; a later
            // change to implement.Identidade does not reach this handler.
            handler = OnSecoesControlador_CollectionChanged(implement.Identidade);
            secoesHandlers[implement] = handler;
        }
        return handler;
    }

    /// <summary>
    /// Wraps OnSecoesControladorCollectionChanged so the shared handler learns which controller
    /// raised the event. Events with a null sender are dropped.
    /// </summary>
    private NotifyCollectionChangedEventHandler OnSecoesControlador_CollectionChanged(IdentidadeDispositivoControlando identidadeControlador)
    {
        return (object sender, NotifyCollectionChangedEventArgs args) =>
        {
            if (sender != null)
            {
                OnSecoesControladorCollectionChanged(sender, args, identidadeControlador);
            }
        };
    }
}
