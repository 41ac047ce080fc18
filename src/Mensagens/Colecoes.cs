/*
 * Gathers a device's alarms and telemetries at an application into eight collection kinds. All of
 * them share one base that holds a fixed identity, plus a visibility flag, a legend and a sensor
 * number that raise PropertyChanged through Definir when they change. Each kind adds a get-only
 * ObservableCollection of its own record type, and the continuous kind also adds a LegendaSecao
 * switch. A listener follows the base properties through PropertyChanged and the items through the
 * collection's own change events.
 */
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens
{
    /// <summary>The telemetries or alarms of one kind of a device at an application: one layer of the map.</summary>
    public abstract class ColecaoDispositivoAplicando(IdentidadeDispositivoAplicando identidade) : Notificavel
    {
        /// <summary>
        /// A new collection starts visible, so its layer is shown until Visivel is set to false.
        /// </summary>
        private bool _visivel = true;
        private string? _legenda;
        /// <summary>
        /// Starts at 0 until a view-model sets it.
        /// </summary>
        private int _identidadeSensor;

        /// <summary>
        /// Set once from the constructor argument, so a collection keeps its identity;
        /// TelemetryLayers uses this value as the key of its Index.
        /// </summary>
        public IdentidadeDispositivoAplicando Identidade { get; } = identidade;

        public bool Visivel
        {
            get => _visivel;
            // Definir returns early when the value is unchanged, so setting the same value again
            // raises no PropertyChanged.
            set => Definir(ref _visivel, value);
        }

        public string? Legenda
        {
            get => _legenda;
            set => Definir(ref _legenda, value);
        }

        public int IdentidadeSensor
        {
            get => _identidadeSensor;
            set => Definir(ref _identidadeSensor, value);
        }
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarme
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

    public class ColecaoApontamentoAlarme(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        /// <summary>
        /// The property has no setter, so this collection object never changes; a listener that
        /// subscribes once keeps seeing every Add, Remove and replacement of its items.
        /// </summary>
        public ObservableCollection<ApontamentoAlarme> Alarmes { get; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.ApontamentosAlarmeResumido
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;

    public class ColecaoApontamentoAlarmeResumido(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        public ObservableCollection<ApontamentoAlarmeResumido> Alarmes { get; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontual
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados;

    public class ColecaoTelemetriaPontual(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        /// <summary>
        /// Holds single-point records; the summarised kind below holds records with a list of
        /// points instead.
        /// </summary>
        public ObservableCollection<TelemetriaPontual> Telemetrias { get; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasPontualResumida
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados;

    public class ColecaoTelemetriaPontualResumida(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        public ObservableCollection<TelemetriaPontualResumida> Telemetrias { get; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitente
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados;

    public class ColecaoTelemetriaIntermitente(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        public ObservableCollection<TelemetriaIntermitente> Telemetrias { get; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasIntermitenteResumida
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados;

    public class ColecaoTelemetriaIntermitenteResumida(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        public ObservableCollection<TelemetriaIntermitenteResumida> Telemetrias { get; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinua
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados;

    public class ColecaoTelemetriaContinua(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        /// <summary>
        /// Each item carries a whole polygon and its section polygons, and each section polygon has
        /// an on/off status.
        /// </summary>
        public ObservableCollection<TelemetriaContinuaGeometria> Telemetrias { get; } = [];

        /// <summary>
        /// Starts false, so the layer begins with the whole polygons.
        /// </summary>
        private bool _legendaSecao;

        /// <summary>The layer shows the polygons of the active sections instead of the whole ones.</summary>
        public bool LegendaSecao
        {
            get => _legendaSecao;
            // Raises PropertyChanged for LegendaSecao only when the value really changes.
            set => Definir(ref _legendaSecao, value);
        }
    }
}

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.TelemetriasContinuaResumida
{
    using Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados;

    public class ColecaoTelemetriaContinuaResumida(IdentidadeDispositivoAplicando identidade) : ColecaoDispositivoAplicando(identidade)
    {
        public ObservableCollection<TelemetriaContinuaResumidaGeometria> Telemetrias { get; } = [];
    }
}
