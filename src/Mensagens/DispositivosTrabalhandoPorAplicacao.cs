/*
 * Bundles a device at an application with its eight alarm and telemetry collections. Each
 * collection is created once from the same identity as the owner, so every collection's Identidade
 * equals the owner's Identidade. None of these properties has a setter, so a consumer can
 * subscribe to each collection once and then follow it only through changes to its items and to
 * its base properties.
 */
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;

/// <summary>A device at an application, with its alarms and telemetries.</summary>
public class DispositivoTrabalhandoPorAplicacao(IdentidadeDispositivoAplicando identidade) : Notificavel
{
    /// <summary>
    /// The same value passed as identidade; each collection below receives it too.
    /// </summary>
    public IdentidadeDispositivoAplicando Identidade { get; } = identidade;
    /// <summary>
    /// A separately built ColecaoApontamentoAlarmeResumido with this identity compares equal on
    /// Identidade, because the identity is a record.
    /// </summary>
    public ColecaoApontamentoAlarme ColecaoApontamentoAlarme { get; } = new(identidade);
    public ColecaoApontamentoAlarmeResumido ColecaoApontamentoAlarmeResumido { get; } = new(identidade);
    public ColecaoTelemetriaPontual ColecaoTelemetriaPontual { get; } = new(identidade);
    public ColecaoTelemetriaPontualResumida ColecaoTelemetriaPontualResumida { get; } = new(identidade);
    public ColecaoTelemetriaIntermitente ColecaoTelemetriaIntermitente { get; } = new(identidade);
    public ColecaoTelemetriaIntermitenteResumida ColecaoTelemetriaIntermitenteResumida { get; } = new(identidade);
    /// <summary>
    /// The only collection here with a LegendaSecao switch.
    /// </summary>
    public ColecaoTelemetriaContinua ColecaoTelemetriaContinua { get; } = new(identidade);
    public ColecaoTelemetriaContinuaResumida ColecaoTelemetriaContinuaResumida { get; } = new(identidade);
}
