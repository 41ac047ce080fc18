/*
 * Builds the sample domain objects that the map and guide tests feed to the controls: a small
 * square polygon, a position-sensor status, a working device, and a controller with one section
 * per given flag. Veiculo composes Quadrado and Status, so a device's status position is the first
 * vertex of its work square. Each Veiculo call draws a new Guid unless one is passed, so separate
 * calls give distinct identities.
 */
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Velocity;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Tests;

/// <summary>Sample messages, made the way a view-model would.</summary>
internal static class Dados
{
    /// <summary>
    /// Vertices run (lat, lon), (lat + lado, lon), (lat + lado, lon + lado), (lat, lon + lado).
    /// With the default lado of 0.001, Quadrado(-23.5, -47.5) spans -23.5 to -23.499 in latitude
    /// and -47.5 to -47.499 in longitude.
    /// </summary>
    public static GeoPolygon2D Quadrado(double latitude, double longitude, double lado = 0.001) =>
        new([new(latitude, longitude), new(latitude + lado, longitude), new(latitude + lado, longitude + lado), new(latitude, longitude + lado)]);

    public static StatusDispositivoTrabalhando Status(double latitude, double longitude, double velocidade = 0, double heading = 0) =>
        new(new StatusSensorPosicao(new Position2D(latitude, longitude), new KilometrePerHour(velocidade), new ArcDegree(heading)));

    public static DispositivoTrabalhando Veiculo(double latitude = -23.5, double longitude = -47.5, Guid? id = null) =>
        new(new IdentidadeDispositivo(id ?? Guid.NewGuid()), new Trabalho(Quadrado(latitude, longitude)), Status(latitude, longitude));

    /// <summary>
    /// The i-th flag becomes section i with that status, i * 2.0 as its second argument and
    /// Metre(2), so (true, false) gives (true, 0, 2 m) and (false, 2, 2 m).
    /// </summary>
    public static Controlador Controlador(IdentidadeDispositivo dispositivo, params bool[] secoes) =>
        new(new IdentidadeDispositivoControlando(dispositivo),
            new ConfiguracaoControlador(new SessaoDeTrabalho(1.5, [.. secoes.Select((status, i) => new ControladorSecao(status, i * 2.0, new Metre(2)))])));
}
