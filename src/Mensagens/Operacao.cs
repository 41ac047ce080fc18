/*
 * Defines the records that place telemetries and alarms on the map. Each record pairs an identity
 * that leads back to a device at an application with a geometry: a point, a list of points, an
 * edge, a list of edges or a polygon. The continuous kind also carries one polygon per section
 * with its on/off status. All of them are immutable records, so a change means adding, removing or
 * replacing an item in its collection.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloVeiculo.Alarmes;
using Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Telemetrias.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioOperacao.Mensagens.Telemetrias.Dados
{
    /// <summary>
    /// Holds only the application identity, so every telemetry of one device at one application has
    /// an equal identity.
    /// </summary>
    public sealed record IdentidadeTelemetria(IdentidadeDispositivoAplicando IdentidadeDispositivoAplicando);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    /// <summary>
    /// Pairs the application with an alarm kind, so two alarms of the same kind on the same device
    /// compare equal in identity.
    /// </summary>
    public sealed record IdentidadeApontamentoAlarme(IdentidadeDispositivoAplicando IdentidadeDispositivoAplicando, IdentidadeAlarme IdentidadeAlarme);

    public sealed record ApontamentoAlarme(IdentidadeApontamentoAlarme Identidade, Position2D Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    public sealed record ApontamentoAlarmeResumido(IdentidadeApontamentoAlarme Identidade, Position2D Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontual.Dados
{
    public sealed record TelemetriaPontual(IdentidadeTelemetria Identidade, Position2D Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasPontualResumida.Dados
{
    /// <summary>
    /// Record equality compares this list by reference, so two records with equal points in
    /// different list objects are not equal.
    /// </summary>
    public sealed record TelemetriaPontualResumida(IdentidadeTelemetria Identidade, IReadOnlyList<Position2D> Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitente.Dados
{
    public sealed record TelemetriaIntermitente(IdentidadeTelemetria Identidade, GeoEdge2D Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasIntermitenteResumida.Dados
{
    public sealed record TelemetriaIntermitenteResumida(IdentidadeTelemetria Identidade, IReadOnlyList<GeoEdge2D> Geometria);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinua.Dados
{
    public sealed record TelemetriaContinuaSecao(bool Status, GeoPolygon2D Geometria);

    /// <summary>
    /// Secoes, like the list geometries above, is compared by reference in the record's Equals.
    /// </summary>
    public sealed record TelemetriaContinuaGeometria(IdentidadeTelemetria Identidade, GeoPolygon2D Geometria, IReadOnlyList<TelemetriaContinuaSecao> Secoes);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.TelemetriasContinuaResumida.Dados
{
    public sealed record TelemetriaContinuaResumidaGeometria(IdentidadeTelemetria Identidade, GeoPolygon2D Geometria);
}
