/*
 * Keeps the map of MapaShapeMaquinaUI in step with its bindable collection properties by handling
 * the replacement of each property's value. Every callback checks the bindable's type and moves
 * the outer collection's CollectionChanged handler from the old collection to the new one. For
 * most kinds it also moves the per-item handlers on each item's inner list and PropertyChanged.
 * Each callback then clears the matching layer and redraws it from the property's current value.
 * Telemetry, alarm and shape layers go through MapaComponentMaquina, while vehicles, implements
 * and flag images are drawn by the class's own methods.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui.Controls;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Cadastro.Mapas.Maui.Components;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components
{
    public partial class MapaShapeMaquinaUI
    {
        /// <summary>
        /// Rebinds the full continuous telemetry collections. Each inner collection is routed by
        /// its LegendaSecao flag: flagged ones get TelemetriasContinuasSecao_CollectionChanged and
        /// are drawn per section, the others get TelemetriasContinuas_CollectionChanged and are
        /// drawn whole, and both share TelemetriaContinua_PropertyChanged.
        /// </summary>
        private static void ColecaoDeColecaoTelemetriaContinuaPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // MAUI invokes this static callback for whatever object owns the property, so any
            // other bindable type is left untouched.
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            // Hard casts: a null value stays null, while a value of another collection type throws
            // InvalidCastException here, before any handler is moved.
            var newCollection = (ObservableCollection<ColecaoTelemetriaContinua>)newvalue;
            var oldCollection = (ObservableCollection<ColecaoTelemetriaContinua>)oldvalue;

            // The type pattern also fails on null, so a null old value skips the detach and a null
            // new value skips the attach.
            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.ColecaoTelemetriaContinuas_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.ColecaoTelemetriaContinuas_CollectionChanged;
            }

            // Guard needed because oldCollection.Count would throw on null; the first assignment
            // after the default null value only runs the attach loop below.
            if (oldvalue != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var colecaoTelemetriaContinua = oldCollection[i];
                    // The flag is read again at detach time and decides which of the two
                    // inner-list handlers is removed.
                    if (colecaoTelemetriaContinua.LegendaSecao)
                    {
                        colecaoTelemetriaContinua.Telemetrias.CollectionChanged -= objeto.TelemetriasContinuasSecao_CollectionChanged;
                    }
                    else
                    {
                        colecaoTelemetriaContinua.Telemetrias.CollectionChanged -= objeto.TelemetriasContinuas_CollectionChanged;
                    }
                    // Removing the property handler means a collection that has left this property
                    // no longer reaches TelemetriaContinua_PropertyChanged.
                    colecaoTelemetriaContinua.PropertyChanged -= objeto.TelemetriaContinua_PropertyChanged;
                }
            }

            // Mirrors the detach loop item by item: each new item gets one inner-list handler
            // chosen by LegendaSecao plus the shared property handler.
            if (newvalue != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var colecaoTelemetriaContinua = newCollection[i];
                    if (colecaoTelemetriaContinua.LegendaSecao)
                    {
                        colecaoTelemetriaContinua.Telemetrias.CollectionChanged += objeto.TelemetriasContinuasSecao_CollectionChanged;
                    }
                    else
                    {
                        colecaoTelemetriaContinua.Telemetrias.CollectionChanged += objeto.TelemetriasContinuas_CollectionChanged;
                    }
                    colecaoTelemetriaContinua.PropertyChanged += objeto.TelemetriaContinua_PropertyChanged;
                }
            }

            // Reads the property rather than newvalue, which works because MAUI raises this
            // callback after the property already holds the new value. Both branches clear first,
            // so null leaves an empty layer and a new collection is never drawn over the previous
            // one.
            if (objeto.ColecaoDeColecaoTelemetriaContinua == null)
            {
                objeto.MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinua();
            }
            else
            {
                objeto.MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinua();
                // Example: three inner collections where only the second has LegendaSecao true
                // give one CriarOuReemplazarTelemetriaContinuaPorSecao call and two
                // CriarOuReemplazarTelemetriaContinua calls, in collection order.
                foreach (var colecaoTelemetriaContinua in objeto.ColecaoDeColecaoTelemetriaContinua)
                {
                    if (colecaoTelemetriaContinua.LegendaSecao)
                    {
                        objeto.MapaComponentMaquina.CriarOuReemplazarTelemetriaContinuaPorSecao(colecaoTelemetriaContinua);
                    }
                    else
                    {
                        objeto.MapaComponentMaquina.CriarOuReemplazarTelemetriaContinua(colecaoTelemetriaContinua);
                    }
                }
            }
        }

        /// <summary>
        /// Same rebinding for summarized alarm records: each collection's Alarmes list and
        /// PropertyChanged handlers are moved, then the alarm points layer is cleared and each
        /// collection is drawn again.
        /// </summary>
        private static void ColecaoDeColecaoApontamentoAlarmeResumidoPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            var newCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)newvalue;
            var oldCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.ColecaoApontamentoAlarmeResumido_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.ColecaoApontamentoAlarmeResumido_CollectionChanged;
            }

            if (oldvalue != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var colecaoApontamentoAlarmeResumido = oldCollection[i];

                    // Detaching from Alarmes stops edits to a dropped collection's alarms from
                    // reaching ApontamentoAlarmeResumido_CollectionChanged.
                    colecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= objeto.ApontamentoAlarmeResumido_CollectionChanged;
                    colecaoApontamentoAlarmeResumido.PropertyChanged -= objeto.ApontamentoAlarmeResumido_PropertyChanged;
                }
            }

            if (newvalue != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var colecaoApontamentoAlarmeResumido = newCollection[i];
                    colecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged += objeto.ApontamentoAlarmeResumido_CollectionChanged;

                    colecaoApontamentoAlarmeResumido.PropertyChanged += objeto.ApontamentoAlarmeResumido_PropertyChanged;
                }
            }

            // Clearing in both branches means a null value leaves no alarm points and a new value
            // is drawn on an empty layer.
            if (objeto.ColecaoDeColecaoApontamentoAlarmeResumido == null)
            {
                objeto.MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarmeResumido();
            }
            else
            {
                objeto.MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarmeResumido();
                foreach (var colecaoApontamentoAlarmeResumido in objeto.ColecaoDeColecaoApontamentoAlarmeResumido)
                {
                    objeto.MapaComponentMaquina.CriarOuReemplazarApontamentoAlarmeResumido(colecaoApontamentoAlarmeResumido);
                }
            }
        }

        /// <summary>
        /// Flags use the same element type as the alarm property but are drawn as images by the
        /// control itself: only each collection's Alarmes list is watched, no PropertyChanged
        /// handler is attached, and the redraw adds one image per alarm rather than one entry per
        /// collection.
        /// </summary>
        private static void BandeirasPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            var newCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)newvalue;
            var oldCollection = (ObservableCollection<ColecaoApontamentoAlarmeResumido>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.Bandeiras_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.Bandeiras_CollectionChanged;
            }

            // foreach needs the same null guard as the indexed loops elsewhere, since iterating a
            // null collection throws.
            if (oldvalue != null)
            {
                foreach (var colecaoApontamentoAlarmeResumido in oldCollection)
                {
                    colecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= objeto.BandeirasAlarmes_CollectionChanged;
                }
            }

            if (newvalue != null)
            {
                foreach (var colecaoApontamentoAlarmeResumido in newCollection)
                {
                    colecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged += objeto.BandeirasAlarmes_CollectionChanged;
                }
            }

            // Both branches call ClearAllImages before anything is added, so a new value is never
            // drawn over the previous flags.
            if (objeto.Bandeiras == null)
            {
                objeto.ClearAllImages();
            }
            else
            {
                // Flattens the two levels: two collections holding three and two alarms give five
                // AddBandeira calls, in collection then alarm order; an empty Alarmes list adds
                // nothing.
                objeto.ClearAllImages();
                foreach (var colecaoApontamentoAlarmeResumido in objeto.Bandeiras)
                {
                    foreach (var apontamentoAlarmeResumido in colecaoApontamentoAlarmeResumido.Alarmes)
                    {
                        objeto.AddBandeira(apontamentoAlarmeResumido);
                    }
                }
            }
        }

        /// <summary>
        /// Same rebinding for summarized one-off telemetry: each collection's Telemetrias list and
        /// PropertyChanged handlers are moved, then its points layer is cleared and redrawn
        /// collection by collection.
        /// </summary>
        private static void ColecaoDeColecaoTelemetriaPontualResumidaPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            var newCollection = (ObservableCollection<ColecaoTelemetriaPontualResumida>)newvalue;
            var oldCollection = (ObservableCollection<ColecaoTelemetriaPontualResumida>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.ColecaoTelemetriaPontualResumida_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.ColecaoTelemetriaPontualResumida_CollectionChanged;
            }

            if (oldvalue != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var colecaoTelemetriaPontualResumida = oldCollection[i];

                    colecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged -= objeto.TelemetriaPontualResumida_CollectionChanged;

                    colecaoTelemetriaPontualResumida.PropertyChanged -= objeto.TelemetriaPontualResumida_PropertyChanged;
                }
            }

            if (newvalue != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var colecaoTelemetriaPontualResumida = newCollection[i];
                    colecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged += objeto.TelemetriaPontualResumida_CollectionChanged;
                    colecaoTelemetriaPontualResumida.PropertyChanged += objeto.TelemetriaPontualResumida_PropertyChanged;
                }
            }

            // Same clear-then-draw order as the other layers; a null value ends with an empty
            // points layer.
            if (objeto.ColecaoDeColecaoTelemetriaPontualResumida == null)
            {
                objeto.MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontualResumida();
            }
            else
            {
                objeto.MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontualResumida();
                foreach (var colecaoTelemetriaPontualResumida in objeto.ColecaoDeColecaoTelemetriaPontualResumida)
                {
                    objeto.MapaComponentMaquina.CriarOuReemplazarTelemetriaPontualResumida(colecaoTelemetriaPontualResumida);
                }
            }
        }

        /// <summary>
        /// Same pattern for summarized intermittent telemetry, drawn on a polyline layer instead of
        /// points or polygons; the steps and their order match the one-off telemetry callback.
        /// </summary>
        private static void ColecaoDeColecaoTelemetriaIntermitenteResumidaPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            var newCollection = (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>)newvalue;
            var oldCollection = (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.ColecaoTelemetriaIntermitenteResumida_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.ColecaoTelemetriaIntermitenteResumida_CollectionChanged;
            }

            if (oldvalue != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var colecaoTelemetriaIntermitenteResumida = oldCollection[i];

                    colecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged -= objeto.TelemetriaIntermitenteResumida_CollectionChanged;

                    colecaoTelemetriaIntermitenteResumida.PropertyChanged -= objeto.TelemetriaIntermitenteResumida_PropertyChanged;
                }
            }

            if (newvalue != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var colecaoTelemetriaIntermitenteResumida = newCollection[i];
                    colecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged += objeto.TelemetriaIntermitenteResumida_CollectionChanged;
                    colecaoTelemetriaIntermitenteResumida.PropertyChanged += objeto.TelemetriaIntermitenteResumida_PropertyChanged;
                }
            }

            if (objeto.ColecaoDeColecaoTelemetriaIntermitenteResumida == null)
            {
                objeto.MapaComponentMaquina.ClearAllLayerPolylineKdTreeTelemetriaIntermitenteResumida();
            }
            else
            {
                objeto.MapaComponentMaquina.ClearAllLayerPolylineKdTreeTelemetriaIntermitenteResumida();
                foreach (var colecaoTelemetriaIntermitenteResumida in objeto.ColecaoDeColecaoTelemetriaIntermitenteResumida)
                {
                    objeto.MapaComponentMaquina.CriarOuReemplazarTelemetriaIntermitenteResumida(colecaoTelemetriaIntermitenteResumida);
                }
            }
        }

        /// <summary>
        /// Same pattern for summarized continuous telemetry, drawn on its own polygon layer through
        /// a different clear method than the full continuous telemetry callback uses.
        /// </summary>
        private static void ColecaoDeColecaoTelemetriaContinuaResumidaPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            var newCollection = (ObservableCollection<ColecaoTelemetriaContinuaResumida>)newvalue;
            var oldCollection = (ObservableCollection<ColecaoTelemetriaContinuaResumida>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.ColecaoTelemetriaContinuaResumida_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.ColecaoTelemetriaContinuaResumida_CollectionChanged;
            }

            if (oldvalue != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var colecaoTelemetriaContinuaResumida = oldCollection[i];

                    colecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged -= objeto.TelemetriaContinuaResumida_CollectionChanged;

                    colecaoTelemetriaContinuaResumida.PropertyChanged -= objeto.TelemetriaContinuaResumida_PropertyChanged;
                }
            }

            if (newvalue != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var colecaoTelemetriaContinuaResumida = newCollection[i];
                    colecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged += objeto.TelemetriaContinuaResumida_CollectionChanged;
                    colecaoTelemetriaContinuaResumida.PropertyChanged += objeto.TelemetriaContinuaResumida_PropertyChanged;
                }
            }


            if (objeto.ColecaoDeColecaoTelemetriaContinuaResumida == null)
            {
                objeto.MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinuaResumida();
            }
            else
            {
                objeto.MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinuaResumida();
                foreach (var colecaoTelemetriaContinuaResumida in objeto.ColecaoDeColecaoTelemetriaContinuaResumida)
                {
                    objeto.MapaComponentMaquina.CriarOuReemplazarTelemetriaContinuaResumida(colecaoTelemetriaContinuaResumida);
                }
            }
        }

        /// <summary>
        /// Vehicles only have the outer collection watched: no per-vehicle handlers are attached,
        /// so only events raised by the collection itself reach Veiculos_CollectionChanged.
        /// </summary>
        private static void VeiculosPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;
            var newCollection = (ObservableCollection<DispositivoTrabalhando>)newvalue;
            var oldCollection = (ObservableCollection<DispositivoTrabalhando>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.Veiculos_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.Veiculos_CollectionChanged;
            }

            if (objeto.Veiculos == null)
            {
                objeto.ClearAllVehicles();
            }
            else
            {
                // Every assignment of a new collection, even one with the same vehicles, removes
                // all vehicles and adds each back through AddVehicle.
                objeto.ClearAllVehicles();
                foreach (var veiculo in objeto.Veiculos)
                {
                    objeto.AddVehicle(veiculo);
                }
            }
        }

        /// <summary>
        /// Implements differ from the other kinds: the old collection gets a synthetic Reset after
        /// detaching, the clear runs outside any branch, and each controller's Secoes list gets a
        /// handler built for that controller by SecoesHandler.
        /// </summary>
        private static void ImplementsPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;

            var newCollection = (ObservableCollection<Controlador>)newvalue;
            var oldCollection = (ObservableCollection<Controlador>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.Implements_CollectionChanged;
                // Calling the handler directly with a Reset action and the old collection as
                // sender lets Implements_CollectionChanged run its reset handling for the outgoing
                // collection. This only happens when the old value is non-null, because the
                // pattern test above fails on null.
                objeto.Implements_CollectionChanged(oldCollection, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.Implements_CollectionChanged;
            }

            // Runs for both null and non-null values, so the loop below always starts from no
            // implements.
            objeto.ClearAllImplements();

            if (objeto.Implements != null)
            {
                foreach (var controlador in objeto.Implements)
                {
                    objeto.AddImplement(controlador);
                    // Remove then add: the removal only matches when SecoesHandler returns a
                    // delegate equal to one attached earlier (same method and target). That match
                    // is what keeps a controller assigned again from gaining a second copy of the
                    // handler.
                    controlador.Secoes.CollectionChanged -= objeto.SecoesHandler(controlador);
                    controlador.Secoes.CollectionChanged += objeto.SecoesHandler(controlador);
                }
            }
        }

        /// <summary>
        /// Rebinding for shape points. Unlike the other kinds, per-item handlers come from factory
        /// methods called with each index and are looked up in dictionaries by string keys, so the
        /// detach loop can only remove a delegate it finds under its key.
        /// </summary>
        private static void ColecaoDeInformacaoShapePontoPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is not MapaShapeMaquinaUI objeto) return;


            var newCollection = (ObservableCollection<InformacaoShapePonto>)newvalue;
            var oldCollection = (ObservableCollection<InformacaoShapePonto>)oldvalue;

            if (oldCollection is INotifyCollectionChanged oldCollectionChanged)
            {
                oldCollectionChanged.CollectionChanged -= objeto.ColecaoInformacaoShapePonto_CollectionChanged;
            }

            if (newCollection is INotifyCollectionChanged newCollectionChanged)
            {
                newCollectionChanged.CollectionChanged += objeto.ColecaoInformacaoShapePonto_CollectionChanged;
            }

            // Builds a new collection from the current value, or an empty one when the property is
            // null. After this itensShapePonto is not null, and later edits to the bound
            // collection do not change it.
            objeto.itensShapePonto = [.. objeto.ColecaoDeInformacaoShapePonto ?? []];

            if (oldvalue != null)
            {
                for (int i = 0; i < oldCollection.Count; i++)
                {
                    var informacaoShapePonto = oldCollection[i];
                    // Keys join the handler method name with the item's index: the item at index 2
                    // uses "InformacaoShapePonto_CollectionChanged2" and
                    // "InformacaoShapePonto_PropertyChanged2", so the lookup depends on the item's
                    // position.
                    string collectionKey = $"{nameof(objeto.InformacaoShapePonto_CollectionChanged)}{i}";
                    string propertyKey = $"{nameof(objeto.InformacaoShapePonto_PropertyChanged)}{i}";

                    // TryGetValue makes the detach skip an item with no recorded handler instead
                    // of throwing KeyNotFoundException.
                    if (objeto.eventCollectionHandlerDictionary.TryGetValue(collectionKey, out var collectionHandler))
                    {
                        informacaoShapePonto.Pontos.CollectionChanged -= collectionHandler;
                    }

                    if (objeto.eventPropertyHandlerDictionary.TryGetValue(propertyKey, out var propertyHandler))
                    {
                        informacaoShapePonto.PropertyChanged -= propertyHandler;
                    }
                }
            }

            // New items are keyed with the same format and index, and each factory call receives
            // its key, so a handler recorded under that key can be found by the detach loop on the
            // next replacement.
            if (newvalue != null)
            {
                for (int i = 0; i < newCollection.Count; i++)
                {
                    var informacaoShapePonto = newCollection[i];
                    string collectionKey = $"{nameof(objeto.InformacaoShapePonto_CollectionChanged)}{i}";
                    string propertyKey = $"{nameof(objeto.InformacaoShapePonto_PropertyChanged)}{i}";


                    // The handlers are the return values of InformacaoShapePonto_CollectionChanged
                    // and InformacaoShapePonto_PropertyChanged rather than method groups, so each
                    // item gets a delegate built from its own index and key.
                    informacaoShapePonto.Pontos.CollectionChanged += objeto.InformacaoShapePonto_CollectionChanged(i, collectionKey);
                    informacaoShapePonto.PropertyChanged += objeto.InformacaoShapePonto_PropertyChanged(i, propertyKey);

                }
            }

            // Both branches clear the shape points layer first. With a non-null value, each item
            // is then redrawn through the class's own CriarOuReemplazarLayerShapePontosKdTree,
            // with -1 passed as the second argument for every item.
            if (objeto.ColecaoDeInformacaoShapePonto == null)
            {
                objeto.MapaComponentMaquina.ClearAllLayerPontosKdTreeShapePontos();
            }
            else
            {
                objeto.MapaComponentMaquina.ClearAllLayerPontosKdTreeShapePontos();
                foreach (var informacaoShapePonto in objeto.ColecaoDeInformacaoShapePonto)
                {
                    objeto.CriarOuReemplazarLayerShapePontosKdTree(informacaoShapePonto, -1);
                }
            }
        }
    }
}
