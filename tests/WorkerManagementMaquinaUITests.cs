/*
 * Checks how WorkerManagementMaquinaUI turns bound machine collections into the Worker's shapes,
 * controllers, device workings and geometries, and how it keeps them in step as items are added,
 * replaced, removed or cleared. Each test changes the bound collections or their items and then
 * reads the resulting Worker state. Several tests check that a replaced, removed or cleared item
 * is let go: later changes to it must not reach the Worker, or a re-added item must not be counted
 * twice. Fields are rebuilt for each test by xUnit, so each test starts from one device, selected,
 * with one controller.
 */
using Solribex.Apresentacao.Graficos.GeoWorker.Types;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Telemetrias.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Tests;

/// <summary>The control bound in the order a page binds it: devices, the selected one, controllers, applications.</summary>
public class WorkerManagementMaquinaUITests
{
    private readonly WorkerManagementMaquinaUI _ui = new();
    private readonly DispositivoTrabalhando _dispositivo = Dados.Veiculo(-23.5, -47.5);
    private readonly Controlador _controlador;

    public WorkerManagementMaquinaUITests()
    {
        // The two booleans shape the controller's sections: the next test expects an enabled first
        // section and a disabled second.
        _controlador = Dados.Controlador(_dispositivo.Identidade, true, false);
        // Assigning an empty collection and adding afterwards covers the add path. Test 3 covers
        // binding collections that already hold items.
        _ui.DispositivosTrabalhando = [];
        _ui.DispositivosTrabalhando.Add(_dispositivo);
        _ui.DispositivoTrabalhandoSelecionado = _dispositivo;
        _ui.Controladores = [];
        _ui.Controladores.Add(_controlador);
    }

    /// <summary>
    /// Read again on every use, so each assertion sees the current Worker.
    /// </summary>
    private Worker Worker => _ui.WorkManagement.Worker;

    /// <summary>
    /// Shape, controller and device working Ids are expected to be the device identity's Guid in
    /// string form.
    /// </summary>
    private string Id(DispositivoTrabalhando dispositivo) => dispositivo.Identidade.Valor.ToString();

    [Fact]
    public void A_device_gives_one_work_area_shape_and_its_status_moves_its_device_working()
    {
        // The same device is added a second time, yet a single shape is expected.
        _ui.DispositivosTrabalhando.Add(_dispositivo);
        var shape = Assert.Single(Worker.Shapes);
        Assert.Equal(Id(_dispositivo), shape.Id);
        Assert.Equal(_dispositivo.Trabalho.Contorno.Vertices.Select(v => v.Value), Assert.Single(Assert.Single(shape.ShapeMap.Shapes).Polygons));

        // A status change on a bound device moves its device working to the status position and
        // heading, here -23.6, -47.7 and 45.
        _dispositivo.Status = Dados.Status(-23.6, -47.7, velocidade: 5, heading: 45);
        var deviceWorking = Assert.Single(Worker.DeviceWorkings);
        Assert.Equal((-23.6, -47.7, 45d), (deviceWorking.Latitude, deviceWorking.Longitude, deviceWorking.Heading));

        // Shares the first device's identity but has its own work-area contour.
        var outro = Dados.Veiculo(-23.8, -47.8, _dispositivo.Identidade.Valor);
        // Removes the duplicate entry first, so the replacement at index 0 is the only entry.
        _ui.DispositivosTrabalhando.RemoveAt(1);
        _ui.DispositivosTrabalhando[0] = outro;
        // The replaced device's status no longer reaches the Worker: the device working stays at
        // -23.6.
        _dispositivo.Status = Dados.Status(-23.9, -47.9);
        Assert.Equal(outro.Trabalho.Contorno.Vertices.Select(v => v.Value), Assert.Single(Assert.Single(Assert.Single(Worker.Shapes).ShapeMap.Shapes).Polygons));
        Assert.Equal(-23.6, deviceWorking.Latitude);
        _ui.DispositivosTrabalhando.Remove(outro);
        Assert.Empty(Worker.Shapes);
    }

    [Fact]
    public void A_controller_creates_its_controller_device_working_and_sections()
    {
        var controller = Assert.Single(Worker.Controllers);
        // The 1.5 offset and the section layout come from Dados.Controlador for this controller.
        Assert.Equal((Id(_dispositivo), 1.5), (controller.Id, controller.Offset));
        Assert.Equal(
            [new ControllerSection(0, 2, 2, SectionStatus.Enabled), new ControllerSection(2, 2, 2, SectionStatus.Disabled)],
            controller.Sections);
        var deviceWorking = Assert.Single(Worker.DeviceWorkings);
        var contorno = _dispositivo.Trabalho.Contorno.Vertices;
        // Before any status arrives, the device working sits at the contour's mean latitude and
        // longitude. It is selected because its device is the selected one.
        Assert.Equal((Id(_dispositivo), contorno.Average(v => v.Latitude.ArcDegree.Value), contorno.Average(v => v.Longitude.ArcDegree.Value), true), (deviceWorking.Id, deviceWorking.Latitude, deviceWorking.Longitude, deviceWorking.IsSelected));

        // With only one boolean, the replacement yields a single section.
        var substituto = Dados.Controlador(_dispositivo.Identidade, true);
        _ui.Controladores[0] = substituto;
        Assert.Single(Assert.Single(Worker.Controllers).Sections);
        _ui.Controladores.Remove(substituto);
        Assert.Empty(Worker.Controllers);
        // A device working lasts only as long as its controller: removing the controller removes
        // both.
        Assert.Empty(Worker.DeviceWorkings);
    }

    [Fact]
    public void Collections_bound_with_items_are_handed_on_and_a_replaced_one_is_released()
    {
        var ui = new WorkerManagementMaquinaUI();
        var aplicacao = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(_dispositivo.Identidade));
        ui.DispositivosTrabalhando = [_dispositivo];
        ui.DispositivoTrabalhandoSelecionado = _dispositivo;
        ui.Controladores = [_controlador];
        ui.DispositivosTrabalhandoPorAplicacao = [aplicacao];
        var worker = ui.WorkManagement.Worker;
        Assert.Equal(Id(_dispositivo), Assert.Single(worker.Shapes).Id);
        Assert.Equal(Id(_dispositivo), Assert.Single(worker.Controllers).Id);

        // Binding the same controller and application again in new collections must not add second
        // entries.
        ui.Controladores = [_controlador];
        ui.DispositivosTrabalhandoPorAplicacao = [aplicacao];
        Assert.Single(worker.Controllers);
        Assert.True(Assert.Single(worker.DeviceWorkings).IsSelected);

        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Add(new TelemetriaPontual(new IdentidadeTelemetria(aplicacao.Identidade), new Position2D(-23.5, -47.5)));
        // A single geometry shows that only the current collection passes the application's
        // telemetry on, not the replaced one.
        Assert.Single(worker.Controllers[0].TelemetryPontuals.Geometries);
    }

    [Fact]
    public void Cleared_collections_clear_their_geometries_and_release_their_devices()
    {
        var aplicacao = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(_dispositivo.Identidade));
        _ui.DispositivosTrabalhandoPorAplicacao = [];
        _ui.DispositivosTrabalhandoPorAplicacao.Add(aplicacao);
        var telemetria = new TelemetriaPontual(new IdentidadeTelemetria(aplicacao.Identidade), new Position2D(-23.5, -47.5));
        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Add(telemetria);
        // Clearing the telemetry collection removes the geometries it produced.
        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Clear();
        Assert.Empty(Worker.Controllers[0].TelemetryPontuals.Geometries);

        // After a clear followed by a re-add, the telemetry yields one geometry, so the cleared
        // entry no longer passes its items on.
        _ui.DispositivosTrabalhandoPorAplicacao.Clear();
        _ui.DispositivosTrabalhandoPorAplicacao.Add(aplicacao);
        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Add(telemetria);
        Assert.Single(Worker.Controllers[0].TelemetryPontuals.Geometries);

        _ui.Controladores.Clear();
        Assert.Empty(Worker.Controllers);
        Assert.Empty(Worker.DeviceWorkings);
    }

    [Fact]
    public void A_controller_added_before_any_device_is_created_and_items_of_a_device_without_controller_are_skipped()
    {
        var ui = new WorkerManagementMaquinaUI { DispositivosTrabalhando = [], Controladores = [] };
        ui.Controladores.Add(_controlador);
        // A device working is created from the controller alone. It is unselected because no
        // device is selected and this controller is not active.
        Assert.False(Assert.Single(ui.WorkManagement.Worker.DeviceWorkings).IsSelected);

        // A random identity matches no controller, so its alarms and telemetries have no
        // controller to land on.
        var semControlador = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(new IdentidadeDispositivo(Guid.NewGuid())));
        _ui.DispositivosTrabalhandoPorAplicacao = [semControlador];
        semControlador.ColecaoApontamentoAlarme.Alarmes.Add(new ApontamentoAlarme(new IdentidadeApontamentoAlarme(semControlador.Identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), new Position2D(-23.5, -47.5)));
        semControlador.ColecaoTelemetriaPontual.Telemetrias.Add(new TelemetriaPontual(new IdentidadeTelemetria(semControlador.Identidade), new Position2D(-23.5, -47.5)));
        Assert.Empty(Worker.Controllers[0].AlarmsSummarized.Geometries);
        Assert.Empty(Worker.Controllers[0].TelemetryPontuals.Geometries);
    }

    [Fact]
    public void The_selected_device_and_an_active_controller_select_their_device_working()
    {
        var outro = Dados.Veiculo(-23.6, -47.6);
        _ui.DispositivosTrabalhando.Add(outro);
        _ui.Controladores.Add(Dados.Controlador(outro.Identidade, true));
        // Device workings follow controller order. Only the selected device's entry is selected.
        Assert.Equal([true, false], Worker.DeviceWorkings.Select(d => d.IsSelected));

        _ui.DispositivoTrabalhandoSelecionado = outro;
        Assert.Equal([false, true], Worker.DeviceWorkings.Select(d => d.IsSelected));

        // Marking the first controller active selects its device working again, even though the
        // other device stays selected.
        _controlador.StatusControlador = new StatusControlador(true);
        Assert.Equal([true, false], Worker.DeviceWorkings.Select(d => d.IsSelected));
    }

    [Fact]
    public void Telemetries_and_alarms_land_on_the_controller_while_visible()
    {
        var aplicacao = new DispositivoTrabalhandoPorAplicacao(new IdentidadeDispositivoAplicando(_dispositivo.Identidade));
        _ui.DispositivosTrabalhandoPorAplicacao = [];
        _ui.DispositivosTrabalhandoPorAplicacao.Add(aplicacao);
        var telemetria = new IdentidadeTelemetria(aplicacao.Identidade);
        var alarme = new ApontamentoAlarme(new IdentidadeApontamentoAlarme(aplicacao.Identidade, FabricaIdentidadeAlarmeVeiculo.Bandeira), new Position2D(-23.5, -47.5));
        var (secaoAtiva, secaoInativa) = (Dados.Quadrado(-23.5, -47.5), Dados.Quadrado(-23.6, -47.6));
        // The first section is flagged active and the second inactive.
        var continua = new TelemetriaContinuaGeometria(telemetria, Dados.Quadrado(-23.7, -47.7), [new(true, secaoAtiva), new(false, secaoInativa)]);
        var controller = Worker.Controllers[0];

        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Add(new TelemetriaPontual(telemetria, new Position2D(-23.5, -47.5)));
        aplicacao.ColecaoApontamentoAlarme.Alarmes.Add(alarme);
        aplicacao.ColecaoTelemetriaContinua.Telemetrias.Add(continua);
        // The geometry stores its coordinates longitude first: -47.5, then -23.5.
        Assert.Equal(new GeometryTelemetryPontual(new(-47.5, -23.5)), Assert.Single(controller.TelemetryPontuals.Geometries));
        Assert.Single(controller.AlarmsSummarized.Geometries);
        // While sections are visible, only the active section's geometry is added. The inactive
        // section is skipped.
        Assert.Equal(new GeometryTelemetryContinuos(secaoAtiva), Assert.Single(controller.TelemetryContinuos.Geometries));

        _controlador.VisivelSecao = false;
        // Adding the same alarm again still leaves one alarm geometry.
        aplicacao.ColecaoApontamentoAlarme.Alarmes.Add(alarme);
        aplicacao.ColecaoTelemetriaContinua.Telemetrias.Add(continua);
        Assert.Single(controller.AlarmsSummarized.Geometries);
        // With sections hidden, the whole continuous geometry is added as the second entry instead
        // of its sections.
        Assert.Equal(new GeometryTelemetryContinuos(continua.Geometria), controller.TelemetryContinuos.Geometries[1]);

        _controlador.VisivelSecao = true;
        aplicacao.ColecaoApontamentoAlarme.Visivel = false;
        // Summarized alarms go to the same AlarmsSummarized list, giving two entries.
        aplicacao.ColecaoApontamentoAlarmeResumido.Alarmes.Add(new ApontamentoAlarmeResumido(alarme.Identidade, alarme.Geometria));
        Assert.Equal(2, controller.AlarmsSummarized.Geometries.Count);

        aplicacao.ColecaoTelemetriaPontual.Visivel = false;
        // While pontual telemetry is hidden, new telemetries add no geometry.
        aplicacao.ColecaoTelemetriaPontual.Telemetrias.Add(new TelemetriaPontual(telemetria, new Position2D(-23.6, -47.6)));
        Assert.Single(controller.TelemetryPontuals.Geometries);
    }
}
