/*
 * Declares the bindable properties of a machine map control and the private helpers that push
 * their data into MapaComponentMaquina. The properties cover the selected vehicle and its GPS
 * position and heading, collections of alarm records, telemetry, vehicles, implements and shape
 * info, and maneuver info, each wired to a change callback. Vehicles and implements are added to
 * the component and then entered in identity-to-index dictionaries, using the running counters
 * CurrentVehiclesIndex and CurrentImplementIndex. Later section changes and selection changes look
 * up those dictionaries to reach the right drawn item. Selecting a vehicle subscribes to its
 * PropertyChanged, so its status updates keep moving its position, heading and floor lines on the
 * map.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.Maui.Controls;
using Solribex.Apresentacao.Graficos.Maui;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Cadastro.Mapas.Maui.Services;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;
public partial class MapaShapeMaquinaUI : MapaShapeUI
{
    /// <summary>
    /// Registered with MapaShapeUI as the declaring type and MapaShapeUI's callback, and TwoWay, so
    /// a position the control writes flows back to the bound source. The heading property below
    /// follows the same pattern.
    /// </summary>
    public static readonly BindableProperty SelectedVehiclePosicaoGpsProperty = BindableProperty.Create("SelectedVehiclePosicaoGps", typeof(Position2D), typeof(MapaShapeUI), null, BindingMode.TwoWay, propertyChanged: MapaShapeUI.SelectedVehiclePosicaoGpsPropertyChanged);
    public static readonly BindableProperty SelectedVehicleGpsHeadingProperty = BindableProperty.Create("SelectedVehicleGpsHeading", typeof(ArcDegree), typeof(MapaShapeUI), null, BindingMode.TwoWay, propertyChanged: MapaShapeUI.SelectedVehicleGpsHeadingPropertyChanged);
    public static readonly BindableProperty SelectedVehicleProperty = BindableProperty.Create("SelectedVehicle", typeof(DispositivoTrabalhando), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: SelectedVehiclePropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoApontamentoAlarmeProperty = BindableProperty.Create("ColecaoDeColecaoApontamentoAlarme", typeof(ObservableCollection<ColecaoApontamentoAlarme>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoApontamentoAlarmePropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoTelemetriaPontualProperty = BindableProperty.Create("ColecaoDeColecaoTelemetriaPontual", typeof(ObservableCollection<ColecaoTelemetriaPontual>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoTelemetriaPontualPropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoTelemetriaIntermitenteProperty = BindableProperty.Create("ColecaoDeColecaoTelemetriaIntermitente", typeof(ObservableCollection<ColecaoTelemetriaIntermitente>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoTelemetriaIntermitentePropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoTelemetriaContinuaProperty = BindableProperty.Create("ColecaoDeColecaoTelemetriaContinua", typeof(ObservableCollection<ColecaoTelemetriaContinua>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoTelemetriaContinuaPropertyChanged);
    /// <summary>
    /// Unlike the other record collections this one is TwoWay, so replacing the collection from
    /// inside the control also updates the bound source.
    /// </summary>
    public static readonly BindableProperty ColecaoDeColecaoApontamentoAlarmeResumidoProperty = BindableProperty.Create("ColecaoDeColecaoApontamentoAlarmeResumido", typeof(ObservableCollection<ColecaoApontamentoAlarmeResumido>), typeof(MapaShapeMaquinaUI), null, BindingMode.TwoWay, propertyChanged: ColecaoDeColecaoApontamentoAlarmeResumidoPropertyChanged);
    /// <summary>
    /// Bandeiras has the same element type as the resumido alarm collection, but only items that
    /// AddBandeira accepts as flags reach the map.
    /// </summary>
    public static readonly BindableProperty BandeirasProperty = BindableProperty.Create("Bandeiras", typeof(ObservableCollection<ColecaoApontamentoAlarmeResumido>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: BandeirasPropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoTelemetriaPontualResumidaProperty = BindableProperty.Create("ColecaoDeColecaoTelemetriaPontualResumida", typeof(ObservableCollection<ColecaoTelemetriaPontualResumida>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoTelemetriaPontualResumidaPropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoTelemetriaIntermitenteResumidaProperty = BindableProperty.Create("ColecaoDeColecaoTelemetriaIntermitenteResumida", typeof(ObservableCollection<ColecaoTelemetriaIntermitenteResumida>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoTelemetriaIntermitenteResumidaPropertyChanged);
    public static readonly BindableProperty ColecaoDeColecaoTelemetriaContinuaResumidaProperty = BindableProperty.Create("ColecaoDeColecaoTelemetriaContinuaResumida", typeof(ObservableCollection<ColecaoTelemetriaContinuaResumida>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeColecaoTelemetriaContinuaResumidaPropertyChanged);
    public static readonly BindableProperty VeiculosProperty = BindableProperty.Create("Veiculos", typeof(ObservableCollection<DispositivoTrabalhando>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: VeiculosPropertyChanged);
    public static readonly BindableProperty ImplementsProperty = BindableProperty.Create("Implements", typeof(ObservableCollection<Controlador>), typeof(MapaShapeMaquinaUI), null, BindingMode.OneWay, propertyChanged: ImplementsPropertyChanged);
    public static readonly BindableProperty ColecaoDeInformacaoShapePontoProperty = BindableProperty.Create("ColecaoDeInformacaoShapePonto", typeof(ObservableCollection<InformacaoShapePonto>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeInformacaoShapePontoPropertyChanged);
    public static readonly BindableProperty ColecaoDeInformacaoShapeLinhaProperty = BindableProperty.Create("ColecaoDeInformacaoShapeLinha", typeof(ObservableCollection<InformacaoShapeLinha>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeInformacaoShapeLinhaPropertyChanged);
    public static readonly BindableProperty ColecaoDeInformacaoShapePoligonoProperty = BindableProperty.Create("ColecaoDeInformacaoShapePoligono", typeof(ObservableCollection<InformacaoShapePoligono>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeInformacaoShapePoligonoPropertyChanged);
    public static readonly BindableProperty ColecaoDeInformacaoShapePontoMutableProperty = BindableProperty.Create("ColecaoDeInformacaoShapePontoMutable", typeof(ObservableCollection<InformacaoShapePonto>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeInformacaoShapePontoMutablePropertyChanged);
    public static readonly BindableProperty ColecaoDeInformacaoShapeLinhaMutableProperty = BindableProperty.Create("ColecaoDeInformacaoShapeLinhaMutable", typeof(ObservableCollection<InformacaoShapeLinha>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeInformacaoShapeLinhaMutablePropertyChanged);
    public static readonly BindableProperty ColecaoDeInformacaoShapePoligonoMutableProperty = BindableProperty.Create("ColecaoDeInformacaoShapePoligonoMutable", typeof(ObservableCollection<InformacaoShapePoligono>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: ColecaoDeInformacaoShapePoligonoMutablePropertyChanged);
    public static readonly BindableProperty DispositivosTrabalhandoPorAplicacaoProperty = BindableProperty.Create("DispositivosTrabalhandoPorAplicacao", typeof(ObservableCollection<DispositivoTrabalhandoPorAplicacao>), typeof(MapaShapeUI), null, BindingMode.OneWay, propertyChanged: DispositivosTrabalhandoPorAplicacaoPropertyChanged);
    /// <summary>
    /// BindableProperty shares its default value, so the single ManobraInfo created here is the
    /// value of every instance that never sets ManobraInfo.
    /// </summary>
    public static readonly BindableProperty ManobraInfoProperty = BindableProperty.Create("ManobraInfo", typeof(ManobraInfo), typeof(MapaShapeUI), new ManobraInfo(), BindingMode.OneWay, propertyChanged: ManobraInfoPropertyChanged);
    /// <summary>
    /// The extra identity parameter means this handler is attached through a lambda that supplies
    /// the controller identity. It updates section status only for Add and Replace. Remove, Move
    /// and Reset events fall through the switch with no effect.
    /// </summary>
    private void OnSecoesControladorCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, IdentidadeDispositivoControlando identidadeControlador)
    {
        // Only controllers already registered by AddImplement have a drawing index, so events for
        // unknown controllers are dropped.
        if (!MapaComponentMaquina.ImplementIndexDictionary.TryGetValue(identidadeControlador, out var controladorIndex))
        {
            return;
        }
        // The current section list is needed to turn each changed item back into its position,
        // because the event's NewStartingIndex is not used.
        var secoes = sender as IEnumerable<ControladorSecao>;
        if (secoes == null)
        {
            return;
        }
        if (e.NewItems != null)
        {
            // Copies the untyped NewItems into a typed collection so the Equals lookup below can
            // be written over ControladorSecao.
            var changedSections = new Collection<ControladorSecao>();
            foreach (var section in e.NewItems)
            {
                changedSections.Add((ControladorSecao)section);
            }
            // IndexesOf returns every position equal to an item, and Flatten joins those lists.
            // For example, replacing B with B' in [A, B', C] yields [1]. If B' also equals A, it
            // yields [0, 1].
            var indexes = changedSections.Select(x => secoes.IndexesOf(y => y.Equals(x)))
                                         .Flatten()
                                         .ToArray();
            // Continues only when each new item maps to exactly one position. Duplicate equal
            // sections or items no longer in the list change the count, and then no status is
            // applied.
            if (indexes.Length != e.NewItems?.Count)
            {
                return;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (var i = 0; i < indexes.Length; i++)
                    {
                        var sectionIndex = indexes[i];
                        // A null section is accepted by the cast and reported as status false
                        // through the null-conditional fallback.
                        var controladorSecao = (ControladorSecao)e.NewItems[i];

                        MapaComponentMaquina.SetStatusFromSectionFromSelectedVehicle(controladorIndex, sectionIndex, controladorSecao?.Status ?? false);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // After the count check, e.NewItems.Count equals indexes.Length, so indexing
                    // into indexes stays in range.
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        var sectionIndex = indexes[i];
                        var controladorSecao = (ControladorSecao)e.NewItems[i];

                        MapaComponentMaquina.SetStatusFromSectionFromSelectedVehicle(controladorIndex, sectionIndex, controladorSecao?.Status ?? false);
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Accepts only records whose alarm identity equals the vehicle flag identity. Any other
    /// resumido alarm is ignored without error.
    /// </summary>
    private void AddBandeira(ApontamentoAlarmeResumido apontamentoAlarmeResumido)
    {
        if (apontamentoAlarmeResumido.Identidade.IdentidadeAlarme != FabricaIdentidadeAlarmeVeiculo.Bandeira)
        {
            return;
        }
        base.AddBandeira(apontamentoAlarmeResumido.Geometria);
    }
    /// <summary>
    /// Throws on null or on an identity already in VehiclesIndexDictionary. The component draws the
    /// vehicle before the dictionary entry is written, and the stored index is the counter after
    /// its increment. For example, a counter at 2 gives the new vehicle index 3.
    /// </summary>
    private void AddVehicle(DispositivoTrabalhando vehicle)
    {
        if (vehicle == null)
        {
            throw new Exception("Dispositivo Trabalhando is null");
        }
        if (MapaComponentMaquina.VehiclesIndexDictionary.ContainsKey(vehicle.Identidade))
        {
            throw new Exception("You are trying to add the same vehicle twice");
        }
        MapaComponentMaquina.AddVehicle(vehicle);
        CurrentVehiclesIndex++;
        MapaComponentMaquina.VehiclesIndexDictionary.Add(vehicle.Identidade, CurrentVehiclesIndex);
    }
    /// <summary>
    /// Mirrors AddVehicle for controllers. It throws on null or on a repeated identity, creates the
    /// implement in the component, then records the incremented CurrentImplementIndex as its index
    /// for the section-change handler.
    /// </summary>
    private void AddImplement(Controlador implement)
    {
        if (implement == null)
        {
            throw new Exception("Controlador is null");
        }
        if (MapaComponentMaquina.ImplementIndexDictionary.ContainsKey(implement.Identidade))
        {
            throw new Exception("You are trying to add the same controlador twice");
        }
        MapaComponentMaquina.CreateVehicleImplement(implement, 1f);
        CurrentImplementIndex++;
        MapaComponentMaquina.ImplementIndexDictionary.Add(implement.Identidade, CurrentImplementIndex);
    }
    /// <summary>
    /// The component removes the vehicle by identity, and then the running counter that AddVehicle
    /// increments is moved back by one.
    /// </summary>
    private void RemoveSpecificVehicle(IdentidadeDispositivo identidadeDispositivo)
    {
        MapaComponentMaquina.RemoveSpecificVehicle(identidadeDispositivo);
        CurrentVehiclesIndex--;
    }
    /// <summary>
    /// Maps the SelectedVehicle property onto the component's selection state. A null value clears
    /// every selection.
    /// </summary>
    private void SetSelectedVehicle()
    {
        if (SelectedVehicle == null)
        {
            MapaComponentMaquina.UnselectAllVehicles();
            return;
        }
        if (MapaComponentMaquina.VehiclesIndexDictionary.TryGetValue(SelectedVehicle.Identidade, out var index))
        {
            // Removing before adding keeps exactly one subscription on this vehicle, even when the
            // same vehicle is selected again.
            SelectedVehicle.PropertyChanged -= VeiculoSelecionadoPropertyChanged;
            SelectedVehicle.PropertyChanged += VeiculoSelecionadoPropertyChanged;
            MapaComponentMaquina.SelectVehicle(index);
        }
        else if (Veiculos?.Count > 0)
        {
            // An unknown vehicle is an error only while a non-empty vehicle list is bound. With
            // Veiculos null or empty, nothing is selected and nothing is thrown.
            throw new Exception("The selected vehicle is not in the vehicle list");
        }
    }
    /// <summary>
    /// Reacts to status changes of the selected vehicle. It reads SelectedVehicle rather than
    /// sender, so it always works on the vehicle that is currently selected.
    /// </summary>
    private void VeiculoSelecionadoPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (SelectedVehicle == null) return;

        // Only a replaced Status carries new speed and position data, so changes to other
        // properties are ignored.
        if (e.PropertyName != nameof(SelectedVehicle.Status))
        {
            return;
        }
        // Floor lines are enabled at or above velocidadeMinima, but the heading update below needs
        // a speed strictly above it. At exactly the minimum, floor lines turn on while only the
        // position moves.
        MapaComponentMaquina.SetUpdateSelectedVehicleFloorLines(SelectedVehicle.Status.StatusSensorPosicao.Velocidade.Value >= velocidadeMinima);
        if (SelectedVehicle.Status.StatusSensorPosicao.Velocidade.Value > velocidadeMinima)
        {
            // Moving faster than the minimum updates position and heading together. The return
            // skips the position-only update below.
            SetSelectedVehiclePositionAndHeading(SelectedVehicle.Status.StatusSensorPosicao.Posicao, SelectedVehicle.Status.StatusSensorPosicao.Heading);
            return;
        }

        // At or below the minimum speed only the position is updated, and the previous heading is
        // kept.
        MapaComponent.SetSelectedVehiclePosition(SelectedVehicle.Status.StatusSensorPosicao.Posicao);
    }
}
