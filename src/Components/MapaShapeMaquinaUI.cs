/*
 * Maps machine data held in bindable properties onto a single MapaComponentMaquina drawing
 * component built on SkiaSharp factories. Each alarm or telemetry property pairs a
 * GetValue/SetValue accessor with a static change callback. That callback moves event
 * subscriptions from the old collection and its items to the new one, then clears the matching map
 * layer and rebuilds it from the current value. Vehicle selection, image visibility and the clear
 * helpers forward to the same component, which is created once in the constructor and shared by
 * every method here.
 */
using Microsoft.Maui.Controls;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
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
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Engine.SkiaSharp;
using System.Collections.ObjectModel;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components
    {
    public partial class MapaShapeMaquinaUI : MapaShapeUI
        {
        #region PRIVATE COLLECTIONS

        /// <summary>
        /// The value lives in the bindable property store, not in a field. The setter compares with
        /// object.Equals, which for an ObservableCollection means the same instance. Assigning the
        /// current collection again does nothing, while a new instance holding the same items still
        /// goes through SetValue and raises a notification.
        /// </summary>
        private ObservableCollection<ColecaoApontamentoAlarme>? ColecaoDeColecaoApontamentoAlarme
            {
            get => (ObservableCollection<ColecaoApontamentoAlarme>?)GetValue(ColecaoDeColecaoApontamentoAlarmeProperty);
            set
                {
                if (Equals(ColecaoDeColecaoApontamentoAlarme, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoApontamentoAlarmeProperty, value);
                // This runs after SetValue, so a listener that reads the property back while
                // handling the notification gets the new collection.
                OnPropertyChanged(nameof(ColecaoDeColecaoApontamentoAlarme));
                }
            }

        /// <summary>
        /// Point telemetry uses the same accessor pattern and the same instance-identity guard as
        /// the alarm property above.
        /// </summary>
        private ObservableCollection<ColecaoTelemetriaPontual>? ColecaoDeColecaoTelemetriaPontual
            {
            get => (ObservableCollection<ColecaoTelemetriaPontual>?)GetValue(ColecaoDeColecaoTelemetriaPontualProperty);
            set
                {
                if (Equals(ColecaoDeColecaoTelemetriaPontual, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoTelemetriaPontualProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoTelemetriaPontual));
                }
            }

        /// <summary>
        /// Intermittent telemetry uses the same pattern; its change callback further down draws
        /// this data on the polyline layer rather than a point layer.
        /// </summary>
        private ObservableCollection<ColecaoTelemetriaIntermitente>? ColecaoDeColecaoTelemetriaIntermitente
            {
            get => (ObservableCollection<ColecaoTelemetriaIntermitente>?)GetValue(ColecaoDeColecaoTelemetriaIntermitenteProperty);
            set
                {
                if (Equals(ColecaoDeColecaoTelemetriaIntermitente, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoTelemetriaIntermitenteProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoTelemetriaIntermitente));
                }
            }

        private ObservableCollection<ColecaoTelemetriaContinua>? ColecaoDeColecaoTelemetriaContinua
            {
            get => (ObservableCollection<ColecaoTelemetriaContinua>?)GetValue(ColecaoDeColecaoTelemetriaContinuaProperty);
            set
                {
                if (Equals(ColecaoDeColecaoTelemetriaContinua, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoTelemetriaContinuaProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoTelemetriaContinua));
                }
            }

        /// <summary>
        /// The summarised variants from here on use the identical accessor shape and differ only in
        /// element type and in the bindable property each one reads and writes.
        /// </summary>
        private ObservableCollection<ColecaoApontamentoAlarmeResumido>? ColecaoDeColecaoApontamentoAlarmeResumido
            {
            get => (ObservableCollection<ColecaoApontamentoAlarmeResumido>?)GetValue(ColecaoDeColecaoApontamentoAlarmeResumidoProperty);
            set
                {
                if (Equals(ColecaoDeColecaoApontamentoAlarmeResumido, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoApontamentoAlarmeResumidoProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoApontamentoAlarmeResumido));
                }
            }

        private ObservableCollection<ColecaoTelemetriaPontualResumida>? ColecaoDeColecaoTelemetriaPontualResumida
            {
            get => (ObservableCollection<ColecaoTelemetriaPontualResumida>?)GetValue(ColecaoDeColecaoTelemetriaPontualResumidaProperty);
            set
                {
                if (Equals(ColecaoDeColecaoTelemetriaPontualResumida, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoTelemetriaPontualResumidaProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoTelemetriaPontualResumida));
                }
            }

        private ObservableCollection<ColecaoTelemetriaIntermitenteResumida>? ColecaoDeColecaoTelemetriaIntermitenteResumida
            {
            get => (ObservableCollection<ColecaoTelemetriaIntermitenteResumida>?)GetValue(ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty);
            set
                {
                if (Equals(ColecaoDeColecaoTelemetriaIntermitenteResumida, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoTelemetriaIntermitenteResumida));
                }
            }

        private ObservableCollection<ColecaoTelemetriaContinuaResumida>? ColecaoDeColecaoTelemetriaContinuaResumida
            {
            get => (ObservableCollection<ColecaoTelemetriaContinuaResumida>?)GetValue(ColecaoDeColecaoTelemetriaContinuaResumidaProperty);
            set
                {
                if (Equals(ColecaoDeColecaoTelemetriaContinuaResumida, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeColecaoTelemetriaContinuaResumidaProperty, value);
                OnPropertyChanged(nameof(ColecaoDeColecaoTelemetriaContinuaResumida));
                }
            }

        #endregion

        #region PUBLIC COLLECTIONS BINDED TO DATA

        /// <summary>
        /// Each public bindable value follows the same guard-then-store pattern. The getter casts
        /// whatever the store holds, so an unset or cleared value reads back as null and callers
        /// must check before enumerating.
        /// </summary>
        public ObservableCollection<ColecaoApontamentoAlarmeResumido>? Bandeiras
            {
            get => (ObservableCollection<ColecaoApontamentoAlarmeResumido>?)GetValue(BandeirasProperty);
            set
                {
                if (Equals(Bandeiras, value))
                    {
                    return;
                    }
                SetValue(BandeirasProperty, value);
                OnPropertyChanged(nameof(Bandeiras));
                }
            }

        public ObservableCollection<DispositivoTrabalhando>? Veiculos
            {
            get => (ObservableCollection<DispositivoTrabalhando>?)GetValue(VeiculosProperty);
            set
                {
                if (Equals(Veiculos, value))
                    {
                    return;
                    }
                SetValue(VeiculosProperty, value);
                OnPropertyChanged(nameof(Veiculos));
                }
            }

        /// <summary>
        /// The element type is Controlador even though the property is named Implements; go by the
        /// type when binding data to it.
        /// </summary>
        public ObservableCollection<Controlador>? Implements
            {
            get => (ObservableCollection<Controlador>?)GetValue(ImplementsProperty);
            set
                {
                if (Equals(Implements, value))
                    {
                    return;
                    }
                SetValue(ImplementsProperty, value);
                OnPropertyChanged(nameof(Implements));
                }
            }

        /// <summary>
        /// Shape point, line and polygon collections are stored and announced like the others.
        /// Reassigning one replaces the bound instance, while adding to it changes only the
        /// existing collection.
        /// </summary>
        public ObservableCollection<InformacaoShapePonto>? ColecaoDeInformacaoShapePonto
            {
            get => (ObservableCollection<InformacaoShapePonto>?)GetValue(ColecaoDeInformacaoShapePontoProperty);
            set
                {
                if (Equals(ColecaoDeInformacaoShapePonto, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeInformacaoShapePontoProperty, value);
                OnPropertyChanged(nameof(ColecaoDeInformacaoShapePonto));
                }
            }

        public ObservableCollection<InformacaoShapeLinha>? ColecaoDeInformacaoShapeLinha
            {
            get => (ObservableCollection<InformacaoShapeLinha>?)GetValue(ColecaoDeInformacaoShapeLinhaProperty);
            set
                {
                if (Equals(ColecaoDeInformacaoShapeLinha, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeInformacaoShapeLinhaProperty, value);
                OnPropertyChanged(nameof(ColecaoDeInformacaoShapeLinha));
                }
            }

        public ObservableCollection<InformacaoShapePoligono>? ColecaoDeInformacaoShapePoligono
            {
            get => (ObservableCollection<InformacaoShapePoligono>?)GetValue(ColecaoDeInformacaoShapePoligonoProperty);
            set
                {
                if (Equals(ColecaoDeInformacaoShapePoligono, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeInformacaoShapePoligonoProperty, value);
                OnPropertyChanged(nameof(ColecaoDeInformacaoShapePoligono));
                }
            }

        /// <summary>
        /// Holds the same element type as ColecaoDeInformacaoShapePonto but sits under its own
        /// bindable property, so the two can be bound to different collections independently.
        /// </summary>
        public ObservableCollection<InformacaoShapePonto>? ColecaoDeInformacaoShapePontoMutable
            {
            get => (ObservableCollection<InformacaoShapePonto>?)GetValue(ColecaoDeInformacaoShapePontoMutableProperty);
            set
                {
                if (Equals(ColecaoDeInformacaoShapePontoMutable, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeInformacaoShapePontoMutableProperty, value);
                OnPropertyChanged(nameof(ColecaoDeInformacaoShapePontoMutable));
                }
            }

        public ObservableCollection<InformacaoShapeLinha>? ColecaoDeInformacaoShapeLinhaMutable
            {
            get => (ObservableCollection<InformacaoShapeLinha>?)GetValue(ColecaoDeInformacaoShapeLinhaMutableProperty);
            set
                {
                if (Equals(ColecaoDeInformacaoShapeLinhaMutable, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeInformacaoShapeLinhaMutableProperty, value);
                OnPropertyChanged(nameof(ColecaoDeInformacaoShapeLinhaMutable));
                }
            }

        public ObservableCollection<InformacaoShapePoligono>? ColecaoDeInformacaoShapePoligonoMutable
            {
            get => (ObservableCollection<InformacaoShapePoligono>?)GetValue(ColecaoDeInformacaoShapePoligonoMutableProperty);
            set
                {
                if (Equals(ColecaoDeInformacaoShapePoligonoMutable, value))
                    {
                    return;
                    }
                SetValue(ColecaoDeInformacaoShapePoligonoMutableProperty, value);
                OnPropertyChanged(nameof(ColecaoDeInformacaoShapePoligonoMutable));
                }
            }

        /// <summary>
        /// Unlike the collection properties, the guard here uses whatever Equals ManobraInfo
        /// defines, so two distinct objects that compare equal count as no change and are not
        /// stored.
        /// </summary>
        public ManobraInfo? ManobraInfo
            {
            get => (ManobraInfo?)GetValue(ManobraInfoProperty);
            set
                {
                if (Equals(ManobraInfo, value))
                    {
                    return;
                    }
                SetValue(ManobraInfoProperty, value);
                OnPropertyChanged(nameof(ManobraInfo));
                }
            }

        /// <summary>
        /// The same pattern applies here, holding per-application working devices as a separate
        /// collection from Veiculos.
        /// </summary>
        public ObservableCollection<DispositivoTrabalhandoPorAplicacao>? DispositivosTrabalhandoPorAplicacao
            {
            get => (ObservableCollection<DispositivoTrabalhandoPorAplicacao>?)GetValue(DispositivosTrabalhandoPorAplicacaoProperty);
            set
                {
                if (Equals(DispositivosTrabalhandoPorAplicacao, value))
                    {
                    return;
                    }
                SetValue(DispositivosTrabalhandoPorAplicacaoProperty, value);
                OnPropertyChanged(nameof(DispositivosTrabalhandoPorAplicacao));
                }
            }
        #endregion



        private Dictionary<string, NotifyCollectionChangedEventHandler> eventCollectionHandlerDictionary = new Dictionary<string, NotifyCollectionChangedEventHandler>();
        private Dictionary<string, PropertyChangedEventHandler> eventPropertyHandlerDictionary = new Dictionary<string, PropertyChangedEventHandler>();
        private float velocidadeMinima = 1f;

        /// <summary>
        /// Builds the machine component with a SkiaSharp single-precision screen factory and an
        /// image factory and passes it to the base constructor along with true. The body then casts
        /// the base MapaComponent back to the concrete type, which succeeds as long as the base
        /// exposes the component it was given.
        /// </summary>
        public MapaShapeMaquinaUI() : base(new MapaComponentMaquina(new SkiaSinglePrecisionScreenFactory(), new SkiaImageFactory()), true)
            {
            MapaComponentMaquina = (MapaComponentMaquina)MapaComponent;

            }

        /// <summary>
        /// Typed handle on the shared component, assigned once in the constructor and used by every
        /// helper and change callback below.
        /// </summary>
        public MapaComponentMaquina MapaComponentMaquina { get; }
        /// <summary>
        /// The guard works as it does for the collections: object.Equals decides whether anything
        /// happens, so reselecting the vehicle that is already selected stores nothing and raises
        /// no notification.
        /// </summary>
        public DispositivoTrabalhando SelectedVehicle
            {
            get => (DispositivoTrabalhando)GetValue(SelectedVehicleProperty);
            set
                {
                if (Equals(SelectedVehicle, value))
                    {
                    return;
                    }
                SetValue(SelectedVehicleProperty, value);
                OnPropertyChanged(nameof(SelectedVehicle));
                }
            }

        #region HIDE SHOW ITEMS


        /// <summary>
        /// Acts on every image in one call; HideShowBandera below targets a single image by its key
        /// instead.
        /// </summary>
        public void HideShowAllImages(bool show)
            {
            MapaComponentMaquina.HideShowAllImages(show);
            }

        /// <summary>
        /// Resets the map in one pass: implements first, then each alarm, telemetry and shape layer
        /// in its point, polyline or polygon form, then icons, vehicles and finally primitives. It
        /// calls the component's ClearAllVehicles directly, so VehiclesIndexDictionary and
        /// CurrentVehiclesIndex keep their values here; the protected override below is what resets
        /// them.
        /// </summary>
        public void ClearAllPrimitivesAndVehicles()
            {
            MapaComponentMaquina.ClearAllImplements();
            MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontual();
            MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarme();
            MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarmeResumido();
            MapaComponentMaquina.ClearAllLayerPontosKdTreeShapePontos();
            MapaComponentMaquina.ClearAllLayerPolylinesKdTreeTelemetriaIntermitente();
            MapaComponentMaquina.ClearAllLayerLinhasKdTreeShapeLinha();
            MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinua();
            MapaComponentMaquina.ClearAllLayerPolygonKdTreeTelemetriaContinuaResumida();
            MapaComponentMaquina.ClearAllLayerPolygonsKdTreeShapePolygon();
            MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontualResumida();
            MapaComponentMaquina.ClearAllLayerPontosKdTreeShapePontosArray();
            MapaComponentMaquina.ClearAllLayerPolylineKdTreeTelemetriaIntermitenteResumida();
            MapaComponentMaquina.ClearAllLayerPolylineKdTreeShapePolylineArray();
            MapaComponentMaquina.ClearAllPolygonArrayPrimitives();
            MapaComponentMaquina.ClearAllPolygonArrayPrimitives();
            MapaComponentMaquina.ClearIcons();
            MapaComponentMaquina.ClearAllVehicles();
            MapaComponentMaquina.ClearAllPrimitives();
            }

        /// <summary>
        /// Looks up the image slot registered under the key "Bandeira" in ImageIndexDictionary. If
        /// no such key exists, the method returns without doing anything and raises no error.
        /// </summary>
        public void HideShowBandera(bool show)
            {
            if (MapaComponentMaquina.ImageIndexDictionary.TryGetValue("Bandeira", out int index))
                {
                MapaComponentMaquina.HideShowSpecificImage(show, index);
                }
            }

        #endregion

        #region VEHICLES

        /// <summary>
        /// Keeps the control's vehicle bookkeeping in step with the component. Once the component
        /// drops its vehicles, the index dictionary is emptied and CurrentVehiclesIndex is set to
        /// -1. No list position can be -1, so later code cannot reach a vehicle that no longer
        /// exists.
        /// </summary>
        protected override void ClearAllVehicles()
            {
            MapaComponentMaquina.ClearAllVehicles();
            MapaComponentMaquina.VehiclesIndexDictionary.Clear();
            CurrentVehiclesIndex = -1;
            }

        #endregion

        #region SELECT THIS VEHICLE

        /// <summary>
        /// Has the MAUI property-changed callback shape (bindable, old, new). Being static, it
        /// recovers the control by a type test and ignores any other bindable. The old and new
        /// values are dropped because SetSelectedVehicle takes no arguments.
        /// </summary>
        private static void SelectedVehiclePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
            {
            if (bindable is not MapaShapeMaquinaUI mapaShapeUI)
                {
                return;
                }
            mapaShapeUI.SetSelectedVehicle();

            }

        #endregion

        #region APONTAMENTO ALARME

        /// <summary>
        /// Keeps the map and the subscriptions matched to whichever collection is assigned. It
        /// detaches from the outgoing outer collection and attaches to the incoming one, then moves
        /// the per-item handlers (inner Alarmes changes and item property changes) from old items
        /// to new ones. Finally it clears the alarm point layer and re-adds each current item.
        /// Example: replacing a 3-item collection with a 2-item one removes 6 item handlers, adds
        /// 4, clears the layer and makes 2 CriarOuReemplazarApontamentoAlarme calls.
        /// </summary>
        private static void ColecaoDeColecaoApontamentoAlarmePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
            {

            if (bindable is not MapaShapeMaquinaUI mapaShapeUI)
                {
                return;
                }

            // Both casts accept null, so a callback whose old or new side is absent still runs and
            // simply skips the matching steps.
            ObservableCollection<ColecaoApontamentoAlarme>? newCollection = (ObservableCollection<ColecaoApontamentoAlarme>?)newvalue;
            ObservableCollection<ColecaoApontamentoAlarme>? oldCollection = (ObservableCollection<ColecaoApontamentoAlarme>?)oldvalue;
            // The is-pattern is false for null, so no -= is attempted on a missing old collection.
            if (oldCollection is INotifyCollectionChanged oldObservable)
                {
                oldObservable.CollectionChanged -= mapaShapeUI.ColecaoApontamentoAlarme_CollectionChanged;
                }

            if (newCollection is INotifyCollectionChanged newObservable)
                {
                newObservable.CollectionChanged += mapaShapeUI.ColecaoApontamentoAlarme_CollectionChanged;
                }

            // Detaching from old items keeps a replaced collection's items from calling this
            // control's handlers after they are no longer bound.
            if (oldCollection != null)
                {
                foreach (var item in oldCollection)
                    {
                    item.Alarmes.CollectionChanged -= mapaShapeUI.ApontamentoAlarme_CollectionChanged;
                    item.PropertyChanged -= mapaShapeUI.ApontamentoAlarme_PropertyChanged;
                    }
                }
            // Only items present at assignment time are attached here; items added to the
            // collection later are not reached by this loop.
            if (newCollection != null)
                {
                foreach (var item in newCollection)
                    {
                    item.Alarmes.CollectionChanged += mapaShapeUI.ApontamentoAlarme_CollectionChanged;
                    item.PropertyChanged += mapaShapeUI.ApontamentoAlarme_PropertyChanged;
                    }
                }

            // This reads the property instead of newvalue; by the time the callback runs, both
            // refer to the same collection. Both branches clear first, so a null assignment leaves
            // an empty layer, and a non-null one is rebuilt from scratch rather than merged with
            // what was drawn before.
            if (mapaShapeUI.ColecaoDeColecaoApontamentoAlarme == null)
                {
                mapaShapeUI.MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarme();
                }
            else
                {
                mapaShapeUI.MapaComponentMaquina.ClearAllLayerPontosKdTreeApontamentoAlarme();
                foreach (ColecaoApontamentoAlarme item in mapaShapeUI.ColecaoDeColecaoApontamentoAlarme)
                    {
                    // Makes one call per inner collection; with an empty outer collection the
                    // layer simply stays cleared.
                    mapaShapeUI.MapaComponentMaquina.CriarOuReemplazarApontamentoAlarme(item);
                    }
                }



            }

        #endregion

        #region TELEMETRIA PONTUAL

        /// <summary>
        /// Performs the same subscription hand-over as the alarm callback, applied to point
        /// telemetry: the outer collection handler first, then each item's Telemetrias and property
        /// handlers, then the point layer is cleared and refilled.
        /// </summary>
        private static void ColecaoDeColecaoTelemetriaPontualPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
            {

            if (bindable is not MapaShapeMaquinaUI mapaShapeUI)
                {
                return;
                }

            ObservableCollection<ColecaoTelemetriaPontual>? newCollection = (ObservableCollection<ColecaoTelemetriaPontual>?)newvalue;
            ObservableCollection<ColecaoTelemetriaPontual>? oldCollection = (ObservableCollection<ColecaoTelemetriaPontual>?)oldvalue;
            if (oldCollection is INotifyCollectionChanged oldObservable)
                {
                // Removing before adding matters: the old collection stops reporting to this
                // control, so edits to it no longer affect the map once it has been replaced.
                oldObservable.CollectionChanged -= mapaShapeUI.ColecaoTelemetriaPontual_CollectionChanged;
                }

            if (newCollection is INotifyCollectionChanged newObservable)
                {
                newObservable.CollectionChanged += mapaShapeUI.ColecaoTelemetriaPontual_CollectionChanged;
                }

            if (oldCollection != null)
                {
                foreach (var item in oldCollection)
                    {
                    // Each -= here must name the same handler as its += below, or the old item
                    // keeps a live subscription. The item-level property handler is
                    // ColecaoTelemetriaPontual_PropertyChanged, which is distinct from the outer
                    // ColecaoTelemetriaPontual_CollectionChanged.
                    item.Telemetrias.CollectionChanged -= mapaShapeUI.TelemetriasPontual_CollectionChanged;
                    item.PropertyChanged -= mapaShapeUI.ColecaoTelemetriaPontual_PropertyChanged;
                    }
                }
            if (newCollection != null)
                {
                foreach (var item in newCollection)
                    {
                    // Every item in the new collection gets both handlers, so a change to its
                    // inner Telemetrias list or to the item itself reaches this control.
                    item.Telemetrias.CollectionChanged += mapaShapeUI.TelemetriasPontual_CollectionChanged;
                    item.PropertyChanged += mapaShapeUI.ColecaoTelemetriaPontual_PropertyChanged;
                    }
                }

            if (mapaShapeUI.ColecaoDeColecaoTelemetriaPontual == null)
                {
                mapaShapeUI.MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontual();
                }
            else
                {
                // As in the alarm case, clearing comes before adding, so a replaced collection
                // never leaves stale points alongside the new ones.
                mapaShapeUI.MapaComponentMaquina.ClearAllLayerPontosKdTreeTelemetriaPontual();
                foreach (ColecaoTelemetriaPontual item in mapaShapeUI.ColecaoDeColecaoTelemetriaPontual)
                    {
                    mapaShapeUI.MapaComponentMaquina.CriarOuReemplazarTelemetriaPontual(item);
                    }
                }
            }

        #endregion

        #region TELEMETRIA INTERMITENTE

        /// <summary>
        /// Intermittent telemetry follows the identical subscription pattern, but its drawing step
        /// works on the polyline layer instead of a point layer.
        /// </summary>
        private static void ColecaoDeColecaoTelemetriaIntermitentePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
            {

            if (bindable is not MapaShapeMaquinaUI mapaShapeUI)
                {
                return;
                }

            ObservableCollection<ColecaoTelemetriaIntermitente>? newCollection = (ObservableCollection<ColecaoTelemetriaIntermitente>?)newvalue;
            ObservableCollection<ColecaoTelemetriaIntermitente>? oldCollection = (ObservableCollection<ColecaoTelemetriaIntermitente>?)oldvalue;
            if (oldCollection is INotifyCollectionChanged oldObservable)
                {
                // Unhooks the control from the outgoing outer collection so its later adds or
                // removes do not reach this control.
                oldObservable.CollectionChanged -= mapaShapeUI.ColecaoTelemetriaIntermitente_CollectionChanged;
                }

            if (newCollection is INotifyCollectionChanged newObservable)
                {
                newObservable.CollectionChanged += mapaShapeUI.ColecaoTelemetriaIntermitente_CollectionChanged;
                }

            if (oldCollection != null)
                {
                foreach (var item in oldCollection)
                    {
                    // The item-level property handler here is
                    // TelemetriaIntermitente_PropertyChanged, and removal must use exactly that
                    // handler to undo the += applied when the item was bound.
                    item.Telemetrias.CollectionChanged -= mapaShapeUI.TelemetriasIntermitente_CollectionChanged;
                    item.PropertyChanged -= mapaShapeUI.TelemetriaIntermitente_PropertyChanged;
                    }
                }
            if (newCollection != null)
                {
                foreach (var item in newCollection)
                    {
                    item.Telemetrias.CollectionChanged += mapaShapeUI.TelemetriasIntermitente_CollectionChanged;
                    item.PropertyChanged += mapaShapeUI.TelemetriaIntermitente_PropertyChanged;
                    }
                }

            // Both branches clear the polyline layer. The non-null branch then draws one entry per
            // inner collection through CriarOuReemplazarTelemetriaIntermitente; for example, 4
            // items produce 4 calls after the clear.
            if (mapaShapeUI.ColecaoDeColecaoTelemetriaIntermitente == null)
                {
                mapaShapeUI.MapaComponentMaquina.ClearAllLayerPolylinesKdTreeTelemetriaIntermitente();
                }
            else
                {
                mapaShapeUI.MapaComponentMaquina.ClearAllLayerPolylinesKdTreeTelemetriaIntermitente();
                foreach (ColecaoTelemetriaIntermitente item in mapaShapeUI.ColecaoDeColecaoTelemetriaIntermitente)
                    {
                    mapaShapeUI.MapaComponentMaquina.CriarOuReemplazarTelemetriaIntermitente(item);
                    }
                }
            }

        #endregion

        }
    }
