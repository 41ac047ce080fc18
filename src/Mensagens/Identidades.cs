/*
 * Defines the identity records of devices and alarm kinds. They compare by value, so two instances
 * built from the same Guid or string are equal and can serve as dictionary keys.
 */
namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados
{
    public sealed record IdentidadeDispositivo(Guid Valor);

    /// <summary>The identity of a device at an application.</summary>
    public sealed record IdentidadeDispositivoAplicando(IdentidadeDispositivo IdentidadeDispositivo);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;

    /// <summary>
    /// Wraps the same device identity as IdentidadeDispositivoAplicando, but the two are different
    /// types and never compare equal.
    /// </summary>
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes
{
    public sealed record IdentidadeAlarme(string Valor);

    public static class FabricaIdentidadeAlarmeVeiculo
    {
        /// <summary>
        /// nameof makes the value the string "Bandeira"; the field is static readonly, so every use
        /// shares one instance.
        /// </summary>
        public static readonly IdentidadeAlarme Bandeira = new(nameof(Bandeira));
    }
}
