/*
 * Keeps WorkManagement.Worker in step with four bindable sources: controllers, working devices,
 * the selected working device and per-application devices. Each collection property's change
 * callback detaches from the old collection and attaches to the new one. It then replays the
 * contents through the matching CollectionChanged handler as a synthetic Remove or Add, so first
 * items take the same path as later edits. A device identity rendered as text keys controllers,
 * working devices, worker controllers, device workings and shape graphs. Alarm and telemetry
 * records of the per-application devices become geometries on the matching worker controller, and
 * a Reset of a telemetry collection clears its layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls;
using Solribex.Apresentacao.Graficos.GeoWorker.Types;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;

namespace Solribex.Maquina.Cadastro.Mapas.Maui
{
    /// <summary>
    /// Map control that layers machine registration data on WorkerManagementUI; the handlers below
    /// read the inherited WorkManagement, Controllers, DeviceWorkings and Shapes members. The
    /// change callbacks guard against a null WorkManagement, but the collection and item handlers
    /// dereference WorkManagement.Worker directly, so it must be set before items are bound or
    /// events arrive.
    /// </summary>
    public class WorkerManagementMaquinaUI : WorkerManagementUI
    {
        // The per-application devices whose collections are subscribed: a Reset does not hand them on.
        private readonly List<DispositivoTrabalhandoPorAplicacao> _dispositivosAplicando = new();

        /// <summary>
        /// Two-way bindable list of controllers. Its callback rewires collection and item handlers
        /// whenever a different collection instance is assigned, including through a binding that
        /// sets the value without the CLR setter.
        /// </summary>
        public static readonly BindableProperty ControladoresProperty =
            BindableProperty.Create(nameof(Controladores), typeof(ObservableCollection<Controlador>), typeof(WorkerManagementMaquinaUI), default, BindingMode.TwoWay,
                propertyChanged: ControladoresPropertyChanged);

        /// <summary>
        /// Two-way bindable list of working devices; each item contributes a work outline shape and
        /// live position updates through its Status.
        /// </summary>
        public static readonly BindableProperty DispositivosTrabalhandoProperty =
            BindableProperty.Create(nameof(DispositivosTrabalhando), typeof(ObservableCollection<DispositivoTrabalhando>), typeof(WorkerManagementMaquinaUI), default, BindingMode.TwoWay,
                propertyChanged: DispositivosTrabalhandoPropertyChanged);

        /// <summary>
        /// Two-way bindable list of per-application devices whose alarm and telemetry collections
        /// feed the worker controllers' geometry layers.
        /// </summary>
        public static readonly BindableProperty DispositivosTrabalhandoPorAplicacaoProperty =
            BindableProperty.Create(nameof(DispositivosTrabalhandoPorAplicacao), typeof(ObservableCollection<DispositivoTrabalhandoPorAplicacao>), typeof(WorkerManagementMaquinaUI), default, BindingMode.TwoWay,
                propertyChanged: DispositivosTrabalhandoPorAplicacaoPropertyChanged);

        /// <summary>
        /// Selected working device; assigning one selects the worker's matching device working when
        /// a controller with the same id exists.
        /// </summary>
        public static readonly BindableProperty DispositivoTrabalhandoSelecionadoProperty =
            BindableProperty.Create(nameof(DispositivoTrabalhandoSelecionado), typeof(DispositivoTrabalhando), typeof(WorkerManagementMaquinaUI), default, BindingMode.TwoWay,
                propertyChanged: DispositivosTrabalhandoSelecionadoPropertyChanged);

        public WorkerManagementMaquinaUI()
        {
        }

        /// <summary>
        /// CLR wrapper over ControladoresProperty. The setter returns early when Equals finds the
        /// same instance, so reassigning the bound collection raises nothing and triggers no
        /// rewiring.
        /// </summary>
        public ObservableCollection<Controlador> Controladores
        {
            get { return (ObservableCollection<Controlador>) GetValue(ControladoresProperty); }
            set
            {
                if (Equals(Controladores, value))
                    return;

                SetValue(ControladoresProperty, value);
                // Raised explicitly after SetValue so listeners on this control's PropertyChanged
                // see the change; the other three wrappers follow the same pattern.
                OnPropertyChanged(nameof(Controladores));
            }
        }

        public ObservableCollection<DispositivoTrabalhando> DispositivosTrabalhando
        {
            get { return (ObservableCollection<DispositivoTrabalhando>) GetValue(DispositivosTrabalhandoProperty); }
            set
            {
                if (Equals(DispositivosTrabalhando, value))
                    return;

                SetValue(DispositivosTrabalhandoProperty, value);
                OnPropertyChanged(nameof(DispositivosTrabalhando));
            }
        }

        /// <summary>
        /// Setting this to null stores null but selects nothing, because the change callback only
        /// acts on a non-null device.
        /// </summary>
        public DispositivoTrabalhando DispositivoTrabalhandoSelecionado
        {
            get { return (DispositivoTrabalhando) GetValue(DispositivoTrabalhandoSelecionadoProperty); }
            set
            {
                if (Equals(DispositivoTrabalhandoSelecionado, value))
                    return;

                SetValue(DispositivoTrabalhandoSelecionadoProperty, value);
                OnPropertyChanged(nameof(DispositivoTrabalhandoSelecionado));
            }
        }

        public ObservableCollection<DispositivoTrabalhandoPorAplicacao> DispositivosTrabalhandoPorAplicacao
        {
            get { return (ObservableCollection<DispositivoTrabalhandoPorAplicacao>) GetValue(DispositivosTrabalhandoPorAplicacaoProperty); }
            set
            {
                if (Equals(DispositivosTrabalhandoPorAplicacao, value))
                    return;

                SetValue(DispositivosTrabalhandoPorAplicacaoProperty, value);
                OnPropertyChanged(nameof(DispositivosTrabalhandoPorAplicacao));
            }
        }

        /// <summary>
        /// Moves subscriptions from the previous controller collection to the new one. The old side
        /// is replayed as a Remove so its worker controllers and device workings are taken out. The
        /// new side is then replayed as an Add so each controller is created in the worker. Both
        /// steps are skipped while WorkManagement is null.
        /// </summary>
        private static void ControladoresPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The pattern test on newValue makes a null new value skip the whole body, old side
            // included; oldValue != newValue compares references.
            if (bindable is WorkerManagementMaquinaUI map && oldValue != newValue && newValue is ObservableCollection<Controlador> controladores)
            {
               // Detaching comes before the replay, so later edits of the old collection no longer
               // reach this control.
               if (oldValue is ObservableCollection<Controlador> observableControladoresOld && map != null && map.WorkManagement != null)
                {
                    observableControladoresOld.CollectionChanged -= map.Controladores_CollectionChanged;

                    foreach (var controlador in observableControladoresOld)
                    {
                        controlador.PropertyChanged -= map.Controladores_PropertyChanged;
                    }

                    // ToList takes a snapshot for the event args. The handler's Remove branch
                    // looks up each controller's id, removes its worker controller and device
                    // working, and drops Controlador_PropertyChanged.
                    map.Controladores_CollectionChanged(observableControladoresOld, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, observableControladoresOld.ToList()));
                    // Empties the inherited Controllers list as well, whatever the per-item
                    // removals left in it.
                    map.Controllers.Clear();
                }

                // newValue is already known to be a collection here; the check repeats the
                // WorkManagement guard, so nothing is attached while the worker is missing.
                if (newValue is ObservableCollection<Controlador> observableControladores && map != null && map.WorkManagement != null)
                {
                    observableControladores.CollectionChanged += map.Controladores_CollectionChanged;

                    foreach (var controlador in observableControladores)
                    {
                        controlador.PropertyChanged += map.Controladores_PropertyChanged;
                    }

                    // Synthetic Add of every current item. The handler calls CreateController and
                    // attaches Controlador_PropertyChanged for each one, exactly as for items
                    // added later.
                    map.Controladores_CollectionChanged(observableControladores, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, observableControladores.ToList()));
                }
            }
        }

        /// <summary>
        /// Moves subscriptions between working-device collections. Unlike the controller path, the
        /// old items are not replayed as a Remove. Their PropertyChanged handlers are detached here
        /// and DeviceWorkings is cleared, but this method does not remove the shape graphs added
        /// for them.
        /// </summary>
        private static void DispositivosTrabalhandoPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is WorkerManagementMaquinaUI map && oldValue != newValue && newValue is ObservableCollection<DispositivoTrabalhando> dispositivosTrabalhandos)
            {
               if (oldValue is ObservableCollection<DispositivoTrabalhando> observableDispositivosTrabalhandoOld && map != null && map.WorkManagement != null)
                {
                    observableDispositivosTrabalhandoOld.CollectionChanged -= map.DispositivosTrabalhando_CollectionChanged;

                    foreach (var dispositivoTrabalhando in observableDispositivosTrabalhandoOld)
                    {
                        dispositivoTrabalhando.PropertyChanged -= map.DispositivoTrabalhando_PropertyChanged;
                    }

                    map.DeviceWorkings.Clear();
                }

                if (newValue is ObservableCollection<DispositivoTrabalhando> observableDispositivosTrabalhando && map != null && map.WorkManagement != null)
                {
                    observableDispositivosTrabalhando.CollectionChanged += map.DispositivosTrabalhando_CollectionChanged;

                    // The replayed Add creates each missing outline shape and attaches
                    // DispositivoTrabalhando_PropertyChanged inside the handler, so no per-item
                    // loop is needed here.
                    map.DispositivosTrabalhando_CollectionChanged(observableDispositivosTrabalhando, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, observableDispositivosTrabalhando.ToList()));
                }
            }
        }

        /// <summary>
        /// Turns a new selection into a worker selection. The device's Identidade.Valor as text is
        /// looked up by Id among the inherited Controllers, and only a match leads to
        /// SelectDeviceWorking. Selecting a device with no controller, or clearing the selection,
        /// leaves the worker's selection as it was.
        /// </summary>
        private static void DispositivosTrabalhandoSelecionadoPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is WorkerManagementMaquinaUI map && oldValue != newValue && newValue is DispositivoTrabalhando dispositivoTrabalhandoSelecionado)
            {
                // With a null or empty Controllers list the selection is ignored here.
                // CreateController later reads the current selection to mark the matching device
                // working as selected.
                if (map.Controllers != null && map.Controllers.Any() && dispositivoTrabalhandoSelecionado != null)
                {
                    // Selected the DeviceWorking
                    var id = dispositivoTrabalhandoSelecionado.Identidade.Valor.ToString();

                    var controladorSelecionado = map.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id);

                    if (controladorSelecionado != null)
                    {
                        map.WorkManagement.Worker.SelectDeviceWorking(id);
                    }
                }
            }
        }

        /// <summary>
        /// Moves subscriptions between per-application device collections. Both sides are replayed
        /// through DispositivosTrabalhandoPorAplicacao_CollectionChanged, whose Remove and Add
        /// branches keep _dispositivosAplicando in step and detach or attach the eight alarm and
        /// telemetry handlers of each item.
        /// </summary>
        private static void DispositivosTrabalhandoPorAplicacaoPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is WorkerManagementMaquinaUI map && oldValue != newValue && newValue is ObservableCollection<DispositivoTrabalhandoPorAplicacao> dispositivosAplicando)
            {
               if (oldValue is ObservableCollection<DispositivoTrabalhandoPorAplicacao> observableDispositivosAplicandoOld && map != null && map.WorkManagement != null)
                {
                    observableDispositivosAplicandoOld.CollectionChanged -= map.DispositivosTrabalhandoPorAplicacao_CollectionChanged;

                    foreach (var dispositivoAplicando in observableDispositivosAplicandoOld)
                    {
                        dispositivoAplicando.PropertyChanged -= map.DispositivoTrabalhandoPorAplicacao_PropertyChanged;
                    }

                    // Replaying the old items as a Remove unsubscribes their inner collections and
                    // drops them from _dispositivosAplicando; without it the telemetry handlers
                    // would keep firing for collections no longer bound.
                    map.DispositivosTrabalhandoPorAplicacao_CollectionChanged(observableDispositivosAplicandoOld, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, observableDispositivosAplicandoOld.ToList()));
                }

                if (newValue is ObservableCollection<DispositivoTrabalhandoPorAplicacao> observableDispositivosAplicando && map != null && map.WorkManagement != null)
                {
                    observableDispositivosAplicando.CollectionChanged += map.DispositivosTrabalhandoPorAplicacao_CollectionChanged;

                    foreach (var dispositivoAplicando in observableDispositivosAplicando)
                    {
                        dispositivoAplicando.PropertyChanged += map.DispositivoTrabalhandoPorAplicacao_PropertyChanged;
                    }

                    // The synthetic Add registers each item in _dispositivosAplicando, which the
                    // Reset branches of the telemetry handlers search by sender.
                    map.DispositivosTrabalhandoPorAplicacao_CollectionChanged(observableDispositivosAplicando, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, observableDispositivosAplicando.ToList()));
                }
            }
        }

        /// <summary>
        /// Mirrors controller edits into the worker. Add creates a worker controller, device
        /// working and sections per item, and Remove looks each item up by id and deletes both
        /// worker entries. Replace does the removal and then the creation, and Reset empties both
        /// worker lists. A Move reaches only the property notification.
        /// </summary>
        private void Controladores_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raised first, for every action, so bindings on Controladores re-read the collection
            // even when no worker entry changes.
            OnPropertyChanged(nameof(Controladores));
             
            // Also reached by the synthetic replay from ControladoresPropertyChanged, where
            // NewItems is a snapshot of the whole collection.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (Controlador controlador in e.NewItems)
                    {
                        CreateController(controlador);

                        // Events
                        controlador.PropertyChanged += Controlador_PropertyChanged;
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (Controlador controlador in e.OldItems)
                    {
                        // The controller key is Identidade.IdentidadeDispositivo.Valor as text,
                        // the same string CreateController passed as the worker id; a value
                        // rendering as "7" finds the entries created under "7".
                        var id = controlador.Identidade.IdentidadeDispositivo.Valor.ToString();
                        // Lookups go through the inherited Controllers and DeviceWorkings, but
                        // removal targets the worker's own lists; an id with no entry is simply
                        // skipped.
                        var controllerWorker = Controllers.FirstOrDefault<DeviceController>(c => c.Id == id);
                        var deviceWorker = DeviceWorkings.FirstOrDefault<DeviceWorking>(dw => dw.Id == id);

                        if (controllerWorker != null)
                            WorkManagement.Worker.Controllers.Remove(controllerWorker);

                        if (deviceWorker != null)
                            WorkManagement.Worker.DeviceWorkings.Remove(deviceWorker);

                        // Events
                        controlador.PropertyChanged -= Controlador_PropertyChanged;
                    }
                }
            }

            // Replace takes out the old items first and then creates the new ones, so a
            // replacement under the same id ends with fresh worker entries and a fresh
            // subscription.
            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.OldItems != null)
                {
                    foreach (Controlador controlador in e.OldItems)
                    {
                        var id = controlador.Identidade.IdentidadeDispositivo.Valor.ToString();
                        // This branch searches WorkManagement.Worker.Controllers directly instead
                        // of the inherited Controllers list.
                        var controllerWorker = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(c => c.Id == id);
                        var deviceWorker = DeviceWorkings.FirstOrDefault<DeviceWorking>(dw => dw.Id == id);

                        if (controllerWorker != null)
                            WorkManagement.Worker.Controllers.Remove(controllerWorker);

                        if (deviceWorker != null)
                            WorkManagement.Worker.DeviceWorkings.Remove(deviceWorker);

                        // Events
                        controlador.PropertyChanged -= Controlador_PropertyChanged;
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (Controlador controlador in e.NewItems)
                    {
                        CreateController(controlador);

                        // Events
                        controlador.PropertyChanged += Controlador_PropertyChanged;
                    }
                }
            }

            // A Reset carries no OldItems, so only the worker lists are emptied; the items'
            // Controlador_PropertyChanged subscriptions are not detached in this branch.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                WorkManagement.Worker.Controllers.Clear();
                WorkManagement.Worker.DeviceWorkings.Clear();
            }
        }

        /// <summary>
        /// Builds the worker-side form of one controller: a controller record, a device working
        /// placed at the base coordinates with the matching working device's heading and
        /// visibility, and one section per work-session section. It reads DispositivosTrabalhando
        /// and the current selection, so binding working devices first gives controllers their
        /// heading and visibility; otherwise the fallbacks below apply.
        /// </summary>
        private void CreateController(Controlador controlador)
        {
            var controladorId = controlador.Identidade.IdentidadeDispositivo.Valor.ToString();
            // Null-safe. With no working-device collection, or no device whose Identidade.Valor
            // text equals the controller id, dispositivoTrabalhando stays null.
            var dispositivoTrabalhando = DispositivosTrabalhando?.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor.ToString() == controladorId);
            // Null when nothing is selected, which makes isTheSelected false.
            var dispositivoSelecionadoId = DispositivoTrabalhandoSelecionado?.Identidade.Valor.ToString();

            var sessionOffset = controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento;

            // The first worker shape's centroid gives the start position, X as longitude and Y as
            // latitude, and an empty Shapes list yields 0 for both. For a centroid of (-47.1,
            // -22.8) the device working receives longitude -47.1 and, since Y is negated in the
            // call below, latitude 22.8.
            var longitudeBaseCoordinates = WorkManagement.Worker.Shapes.FirstOrDefault()?.Centroid.X ?? 0;
            var latitudeBaseCoordinates = WorkManagement.Worker.Shapes.FirstOrDefault()?.Centroid.Y ?? 0;

            // Heading
            var heading = dispositivoTrabalhando?.Status.StatusSensorPosicao.Heading.Value ?? 0;
            var sections = controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes;
            // The device working is sized from the worker defaults; each section's own size comes
            // from its Largura in the loop below.
            var sectionWidth = WorkManagement.Worker.DeviceWorkingDefaultWidth;
            var deviceWorkingHeight = WorkManagement.Worker.DeviceWorkingDefaultHeight;
            // A controller without a matching working device is shown; otherwise the device's
            // Visivel flag decides.
            var showImplement = dispositivoTrabalhando?.Visivel ?? true;
            // Plain string comparison of ids; a null selected id never matches.
            var isTheSelected = controladorId == dispositivoSelecionadoId;
            

            // The controller is registered before its device working and sections, which are added
            // under the same id. It is always drawn in a fixed red built from RGB 224, 0, 0.
            WorkManagement.Worker.CreateAndAddController(controladorId, sessionOffset, null, true, DeviceControllerStatus.Enabled, true, Microsoft.Maui.Graphics.Color.FromRgb(224, 0 , 0).ToVColor());
            // Square graph, current heading, default height, base position and the selection flag;
            // the remaining positional values are passed as given.
            WorkManagement.Worker.CreateAndAddDeviceWorking(controladorId, DeviceWorkingGraph.Square, heading, deviceWorkingHeight, -latitudeBaseCoordinates, longitudeBaseCoordinates, isTheSelected, 0, showImplement, sectionWidth);
           
            // One controller section per configured section, in configuration order; an empty list
            // leaves the controller with none.
            foreach (var section in sections)
            {
                var offset = section.Deslocamento;
                var width = section.Largura.Value;
                // Both height and width come from Largura, so each section is drawn square: a
                // Largura of 2.5 gives a 2.5 by 2.5 section.
                var height = section.Largura.Value;
                // A section whose Status is false is still created, only marked Disabled.
                var sectionStatus = section.Status ? SectionStatus.Enabled : SectionStatus.Disabled;

                WorkManagement.Worker.CreateAndAddControllerSection(controladorId, offset, height, width, sectionStatus);
            }
        }

        /// <summary>
        /// Keeps one outline shape per working device in the inherited Shapes and tracks each
        /// device's Status changes. Remove and Replace drop the outline with the old item's id and
        /// detach its handler. Add and Replace create an outline when none exists and attach the
        /// handler. A Reset or Move only raises the property notification.
        /// </summary>
        private void DispositivosTrabalhando_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(DispositivosTrabalhando));

            // Replace passes through both blocks, removals first, so a device replaced under the
            // same id loses its outline before the add block runs.
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.OldItems != null)
                {
                    foreach (DispositivoTrabalhando dispositivoTrabalhando in e.OldItems)
                    {
                        var id = dispositivoTrabalhando.Identidade.Valor.ToString();
                        // Only the first ShapeGraph with the id is removed.
                        var shapeGraph = Shapes.FirstOrDefault<ShapeGraph>(s => s.Id == id);

                        if (shapeGraph != null)
                            Shapes.Remove(shapeGraph);

                        // Events
                        dispositivoTrabalhando.PropertyChanged -= DispositivoTrabalhando_PropertyChanged;
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.NewItems != null)
                {
                    foreach (DispositivoTrabalhando dispositivoTrabalhando in e.NewItems)
                    {
                        var id = dispositivoTrabalhando.Identidade.Valor.ToString();

                        // Initial ShapeGraph
                        if (!WorkManagement.Worker.Shapes.Where(s => s.Id == id).Any())
                        {
                            // The guard above looks for the id in WorkManagement.Worker.Shapes and
                            // skips creation on a match. Otherwise a polygon map is built, holding
                            // one shape whose only polygon is the device's work outline,
                            // Trabalho.Contorno, converted to degrees.
                            var mapShape = new ShapeMap(ShapeType.Polygon);
                            var shape = mapShape.NewShape();

                            mapShape.Shapes.Add(shape);

                            (shape as PolygonShape).Polygons.Add(dispositivoTrabalhando.Trabalho.Contorno.ToDegreePolygon());

                            // Keyed by the device id string so the Remove branch can find it
                            // again.
                            Shapes.Add(new ShapeGraph(id, true, mapShape));
                        }

                        // Events
                        dispositivoTrabalhando.PropertyChanged += DispositivoTrabalhando_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Tracks per-application devices and subscribes to their eight collections: detailed and
        /// summarized alarms, plus point, intermittent and continuous telemetry, each detailed and
        /// summarized. Add and Remove adjust _dispositivosAplicando and the subscriptions item by
        /// item. Reset carries no items, so it walks _dispositivosAplicando instead. Replace and
        /// Move change nothing here.
        /// </summary>
        private void DispositivosTrabalhandoPorAplicacao_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (DispositivoTrabalhandoPorAplicacao dispositivoAplicando in e.NewItems)
                    {
                        // Tracked so a Reset of any of its inner collections can be traced back to
                        // this item by sender, and so a Reset of the outer collection can
                        // unsubscribe it.
                        _dispositivosAplicando.Add(dispositivoAplicando);

                        // Events
                        dispositivoAplicando.ColecaoApontamentoAlarme.Alarmes.CollectionChanged += Alarmes_CollectionChanged;
                        dispositivoAplicando.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged += AlarmesResumidos_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged += TelemetriasPontuais_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged += TelemetriasPontuaisResumidas_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged += TelemetriasIntermitentes_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged += TelemetriasIntermitentesResumidas_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged += TelemetriasContinuas_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged += TelemetriasContinuasResumidas_CollectionChanged;
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (DispositivoTrabalhandoPorAplicacao dispositivoAplicando in e.OldItems)
                    {
                        // List.Remove drops the first equal entry; an item never added is ignored.
                        _dispositivosAplicando.Remove(dispositivoAplicando);

                        // Events
                        dispositivoAplicando.ColecaoApontamentoAlarme.Alarmes.CollectionChanged -= Alarmes_CollectionChanged;
                        dispositivoAplicando.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= AlarmesResumidos_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged -= TelemetriasPontuais_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged -= TelemetriasPontuaisResumidas_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged -= TelemetriasIntermitentes_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged -= TelemetriasIntermitentesResumidas_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged -= TelemetriasContinuas_CollectionChanged;
                        dispositivoAplicando.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged -= TelemetriasContinuasResumidas_CollectionChanged;
                    }
                }
            }

            // Every tracked item is unsubscribed from all eight collections before the list is
            // emptied, so a later Add starts from no subscriptions.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (DispositivoTrabalhandoPorAplicacao dispositivoAplicando in _dispositivosAplicando)
                {
                    // Events
                    dispositivoAplicando.ColecaoApontamentoAlarme.Alarmes.CollectionChanged -= Alarmes_CollectionChanged;
                    dispositivoAplicando.ColecaoApontamentoAlarmeResumido.Alarmes.CollectionChanged -= AlarmesResumidos_CollectionChanged;
                    dispositivoAplicando.ColecaoTelemetriaPontual.Telemetrias.CollectionChanged -= TelemetriasPontuais_CollectionChanged;
                    dispositivoAplicando.ColecaoTelemetriaPontualResumida.Telemetrias.CollectionChanged -= TelemetriasPontuaisResumidas_CollectionChanged;
                    dispositivoAplicando.ColecaoTelemetriaIntermitente.Telemetrias.CollectionChanged -= TelemetriasIntermitentes_CollectionChanged;
                    dispositivoAplicando.ColecaoTelemetriaIntermitenteResumida.Telemetrias.CollectionChanged -= TelemetriasIntermitentesResumidas_CollectionChanged;
                    dispositivoAplicando.ColecaoTelemetriaContinua.Telemetrias.CollectionChanged -= TelemetriasContinuas_CollectionChanged;
                    dispositivoAplicando.ColecaoTelemetriaContinuaResumida.Telemetrias.CollectionChanged -= TelemetriasContinuasResumidas_CollectionChanged;
                }

                _dispositivosAplicando.Clear();
            }
        }

        private void Controladores_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Any property change on a controller, whatever its name, selects that controller's device
        /// working in the worker when StatusControlador.Status is true. A false status changes
        /// nothing, so it does not clear an existing selection.
        /// </summary>
        private void Controlador_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           if (sender != null && sender is Controlador controlador)
            {
                // Select
                var controladorId = controlador.Identidade.IdentidadeDispositivo.Valor.ToString();

                if (controlador.StatusControlador.Status)
                    WorkManagement.Worker.SelectDeviceWorking(controladorId);
            }
        }

        /// <summary>
        /// Moves a working device's marker when its Status property is reported as changed.
        /// Latitude and longitude come from the position sensor in arc degrees and heading from the
        /// same sensor, while the steering angle is reset to 0. Only the property name Status
        /// triggers this, so a change inside Status moves nothing unless Status itself is reported.
        /// </summary>
        private void DispositivoTrabalhando_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DispositivoTrabalhando.Status))
            {
                // Direct cast: this handler is attached only to DispositivoTrabalhando items.
                var dispositivoTrabalhando = (DispositivoTrabalhando) sender;
                var id = dispositivoTrabalhando.Identidade.Valor.ToString();
                var controllerWorker = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(c => c.Id == id);
                // A device with no device working yet, for instance before its controller is
                // created, is skipped; the position is applied only on a later Status change.
                var deviceWorker = WorkManagement.Worker.DeviceWorkings.FirstOrDefault<DeviceWorking>(dw => dw.Id == id);

                // Position
                if (deviceWorker !=  null)
                {
                    // Latitude and Longitude
                    deviceWorker.Latitude = dispositivoTrabalhando.Status.StatusSensorPosicao.Posicao.Latitude.ArcDegree.Value;
                    deviceWorker.Longitude = dispositivoTrabalhando.Status.StatusSensorPosicao.Posicao.Longitude.ArcDegree.Value;
                    deviceWorker.SteerAngle = 0;

                    // Heading
                    deviceWorker.Heading = dispositivoTrabalhando.Status.StatusSensorPosicao.Heading.Value;
                }
            }
        }

        private void DispositivoTrabalhandoPorAplicacao_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Draws each newly added alarm record on its worker controller. The device id comes from
        /// the record's IdentidadeDispositivoAplicando and is compared with == against the raw
        /// Valor of controllers and per-application devices, and as text against worker controller
        /// ids. Controladores, DispositivosTrabalhando and DispositivosTrabalhandoPorAplicacao are
        /// searched without null checks, so all three must be bound before alarms arrive. Other
        /// actions draw and clear nothing.
        /// </summary>
        private void Alarmes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (ApontamentoAlarme apontamento in e.NewItems)
                    {
                        // Get Identidade
                        var id = apontamento.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        // A record whose device has no per-application entry, no controller or no
                        // worker controller is skipped, not queued, and is not drawn if those
                        // appear later.
                        if (dispositivoAplicando == null || controladorEquipamento == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoApontamentoAlarme.Visivel == true)
                        {
                            // Both the alarm collection's Visivel and the controller's
                            // VisivelSecao must equal true; otherwise the record is dropped.
                            if (controladorEquipamento.VisivelSecao == true)
                            {
                                // Geometria.Value is wrapped as an alarm geometry on
                                // AlarmsSummarized, the layer the summarized alarm handler also
                                // fills, and ShowTelemetries follows each addition.
                                deviceControllers.AlarmsSummarized.AddGeometry(new GeometryTelemetryAlarm(apontamento.Geometria.Value));

                                // Show Elements
                                WorkManagement.ShowTelemetries(deviceControllers);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as Alarmes_CollectionChanged for summarized alarm records, gated by
        /// ColecaoApontamentoAlarmeResumido.Visivel and VisivelSecao. The geometry lands in the
        /// same AlarmsSummarized layer, so detailed and summarized alarms are drawn together.
        /// </summary>
        private void AlarmesResumidos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (ApontamentoAlarmeResumido apontamento in e.NewItems)
                    {
                        // Get Identidade
                        var id = apontamento.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (dispositivoAplicando == null || controladorEquipamento == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoApontamentoAlarmeResumido.Visivel == true)
                        {
                            if (controladorEquipamento.VisivelSecao == true)
                            {
                                deviceControllers.AlarmsSummarized.AddGeometry(new GeometryTelemetryAlarm(apontamento.Geometria.Value));

                                // Show Elements
                                WorkManagement.ShowTelemetries(deviceControllers);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws continuous telemetry on the worker controller's continuous layer and clears it on
        /// Reset. With VisivelSecao true, each record contributes one geometry per enabled section;
        /// otherwise it contributes its whole geometry. A record whose section statuses are true,
        /// false, true adds two geometries and two ShowTelemetries calls when VisivelSecao is true,
        /// and one geometry with one call when it is not.
        /// </summary>
        private void TelemetriasContinuas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // With Shapes empty the whole batch is dropped, not kept, so records arriving
                // before any shape exists are never drawn by this handler.
                if (Shapes.Count == 0)
                    return;

                if (e.NewItems != null)
                {
                    foreach (TelemetriaContinuaGeometria telemetria in e.NewItems)
                    {
                        // Get Identidade
                        var id = telemetria.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        // Needs a per-application entry, a controller and a worker controller for
                        // the device; any missing one skips the record.
                        if (dispositivoAplicando == null || controladorEquipamento == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoTelemetriaContinua.Visivel == true)
                        {
                            if (controladorEquipamento.VisivelSecao == true)
                            {
                                foreach (var secao in telemetria.Secoes)
                                {
                                    // Disabled sections are skipped one by one; ShowTelemetries
                                    // runs after each enabled section rather than once per record.
                                    if (secao.Status == true)
                                    {
                                        deviceControllers.TelemetryContinuos.AddGeometry(new GeometryTelemetryContinuos(secao.Geometria));

                                        // Show Elements
                                        WorkManagement.ShowTelemetries(deviceControllers);
                                    }
                                }
                            }
                            else
                            {
                                // With sections hidden, the record's combined Geometria is drawn
                                // instead, still only when the collection is visible.
                                deviceControllers.TelemetryContinuos.AddGeometry(new GeometryTelemetryContinuos(telemetria.Geometria));

                                // Show Elements
                                WorkManagement.ShowTelemetries(deviceControllers);
                            }
                        }
                    }
                }

            }

            // A Reset has no items, so the cleared collection is identified by reference. Each
            // tracked per-application device whose ColecaoTelemetriaContinua.Telemetrias is the
            // sender has its worker controller's continuous layer reset and redrawn.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // The guard checks only that the bound property is set; the search itself runs
                // over _dispositivosAplicando.
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    foreach (var aplicacao in _dispositivosAplicando.Where(dta => dta.ColecaoTelemetriaContinua.Telemetrias == sender))
                    {
                        // Get Identidade
                        var id = aplicacao.Identidade.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        // A device without a worker controller has nothing drawn to clear.
                        if (deviceControllers == null)
                            continue;

                        // Clear
                        deviceControllers.ResetTelemetryContinuos();

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }
        }

        /// <summary>
        /// Summarized continuous telemetry is drawn with no visibility checks. A record needs only
        /// a worker controller with its device id, and each one adds its whole Geometria to
        /// TelemetryContinuosSummarized followed by ShowTelemetries.
        /// </summary>
        private void TelemetriasContinuasResumidas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // As in the detailed handler, an empty Shapes list drops the whole batch.
                if (Shapes.Count == 0)
                    return;

                if (e.NewItems != null)
                {
                    foreach (TelemetriaContinuaResumidaGeometria telemetria in e.NewItems)
                    {
                        // Get Identidade
                        var id = telemetria.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (deviceControllers == null)
                            continue;

                        deviceControllers.TelemetryContinuosSummarized.AddGeometry(new GeometryTelemetryContinuos(telemetria.Geometria));

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }

            // Reset finds the owning device by sender reference, as the detailed handler does, and
            // calls ResetTelemetryContinuos, the same reset the detailed continuous handler uses.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    foreach (var aplicacao in _dispositivosAplicando.Where(dta => dta.ColecaoTelemetriaContinuaResumida.Telemetrias == sender))
                    {
                        // Get Identidade
                        var id = aplicacao.Identidade.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (deviceControllers == null)
                            continue;

                        // Clear
                        deviceControllers.ResetTelemetryContinuos();

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }
        }

        /// <summary>
        /// Draws intermittent telemetry. There is no Shapes check and no controller or VisivelSecao
        /// requirement. A per-application entry, a worker controller and a visible
        /// ColecaoTelemetriaIntermitente suffice, and each record adds one geometry to
        /// TelemetryIntermittents.
        /// </summary>
        private void TelemetriasIntermitentes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (TelemetriaIntermitente telemetria in e.NewItems)
                    {
                        // Get Identidade
                        var id = telemetria.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (dispositivoAplicando == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoTelemetriaIntermitente.Visivel == true)
                        {
                            deviceControllers.TelemetryIntermittents.AddGeometry(new GeometryTelemetryIntermittent(telemetria.Geometria));

                            // Show Elements
                            WorkManagement.ShowTelemetries(deviceControllers);
                        }
                    }
                }
            }

            // Reset clears the intermittent layer of the device whose intermittent collection is
            // the sender, then redraws.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    foreach (var aplicacao in _dispositivosAplicando.Where(dta => dta.ColecaoTelemetriaIntermitente.Telemetrias == sender))
                    {
                        // Get Identidade
                        var id = aplicacao.Identidade.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (deviceControllers == null)
                            continue;

                        // Clear
                        deviceControllers.ResetTelemetryIntermittents();

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }
        }

        /// <summary>
        /// Summarized intermittent records carry a list of edges, and each GeoEdge2D becomes its
        /// own geometry on TelemetryIntermittentsSummarized. ShowTelemetries runs once per record
        /// after all of them, so four edges give four geometries and one redraw. An empty edge list
        /// still triggers the redraw.
        /// </summary>
        private void TelemetriasIntermitentesResumidas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (TelemetriaIntermitenteResumida telemetria in e.NewItems)
                    {
                        // Get Identidade
                        var id = telemetria.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (dispositivoAplicando == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoTelemetriaIntermitenteResumida.Visivel == true)
                        {
                            foreach (GeoEdge2D geo in telemetria.Geometria)
                            {
                                deviceControllers.TelemetryIntermittentsSummarized.AddGeometry(new GeometryTelemetryIntermittent(geo));
                            }

                            // Show Elements
                            WorkManagement.ShowTelemetries(deviceControllers);
                        }
                    }
                }
            }

            // Reset calls ResetTelemetryIntermittents, the reset the detailed intermittent handler
            // uses, for the device matched by sender reference.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    foreach (var aplicacao in _dispositivosAplicando.Where(dta => dta.ColecaoTelemetriaIntermitenteResumida.Telemetrias == sender))
                    {
                        // Get Identidade
                        var id = aplicacao.Identidade.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (deviceControllers == null)
                            continue;

                        // Clear
                        deviceControllers.ResetTelemetryIntermittents();

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }
        }

        /// <summary>
        /// Draws point telemetry: each visible record's Geometria.Value becomes one point geometry
        /// on TelemetryPontuals. Only a per-application entry and a worker controller are required;
        /// there is no Shapes or VisivelSecao check.
        /// </summary>
        private void TelemetriasPontuais_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (TelemetriaPontual telemetria in e.NewItems)
                    {
                        // Get Identidade
                        var id = telemetria.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (dispositivoAplicando == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoTelemetriaPontual.Visivel == true)
                        {
                            deviceControllers.TelemetryPontuals.AddGeometry(new GeometryTelemetryPontual(telemetria.Geometria.Value));

                            // Show Elements
                            WorkManagement.ShowTelemetries(deviceControllers);
                        }
                    }
                }
            }

            // Reset matches the sender against ColecaoTelemetriaPontual.Telemetrias and clears
            // that device's point layer.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    foreach (var aplicacao in _dispositivosAplicando.Where(dta => dta.ColecaoTelemetriaPontual.Telemetrias == sender))
                    {
                        // Get Identidade
                        var id = aplicacao.Identidade.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (deviceControllers == null)
                            continue;

                        // Clear
                        deviceControllers.ResetTelemetryPontuals();

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }
        }

        /// <summary>
        /// Summarized point records hold several positions, and each Position2D's Value becomes a
        /// point geometry on TelemetryPontualsSummarized. A single ShowTelemetries follows the
        /// loop, so three positions give three points and one redraw.
        /// </summary>
        private void TelemetriasPontuaisResumidas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (TelemetriaPontualResumida telemetria in e.NewItems)
                    {
                        // Get Identidade
                        var id = telemetria.Identidade.IdentidadeDispositivoAplicando.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var dispositivoAplicando = DispositivosTrabalhandoPorAplicacao.FirstOrDefault<DispositivoTrabalhandoPorAplicacao>(dta => dta.Identidade.IdentidadeDispositivo.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (dispositivoAplicando == null || deviceControllers == null)
                            continue;

                        // Show
                        if (dispositivoAplicando.ColecaoTelemetriaPontualResumida.Visivel == true)
                        {
                            foreach (Position2D posicao in telemetria.Geometria)
                            {
                                deviceControllers.TelemetryPontualsSummarized.AddGeometry(new GeometryTelemetryPontual(posicao.Value));
                            }

                            // Show Elements
                            WorkManagement.ShowTelemetries(deviceControllers);
                        }
                    }
                }
            }

            // Reset clears through ResetTelemetryPontuals for the device whose summarized point
            // collection is the sender, followed by a redraw.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (DispositivosTrabalhandoPorAplicacao != null)
                {
                    foreach (var aplicacao in _dispositivosAplicando.Where(dta => dta.ColecaoTelemetriaPontualResumida.Telemetrias == sender))
                    {
                        // Get Identidade
                        var id = aplicacao.Identidade.IdentidadeDispositivo.Valor;

                        var controladorEquipamento = Controladores.FirstOrDefault<Controlador>(c => c.Identidade.IdentidadeDispositivo.Valor == id);
                        var dispositivoTrabalhando = DispositivosTrabalhando.FirstOrDefault<DispositivoTrabalhando>(dt => dt.Identidade.Valor == id);
                        var deviceControllers = WorkManagement.Worker.Controllers.FirstOrDefault<DeviceController>(dw => dw.Id == id.ToString());

                        if (deviceControllers == null)
                            continue;

                        // Clear
                        deviceControllers.ResetTelemetryPontuals();

                        // Show Elements
                        WorkManagement.ShowTelemetries(deviceControllers);
                    }
                }
            }
        }
    }
}
