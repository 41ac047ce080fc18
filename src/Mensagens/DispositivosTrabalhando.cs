/*
 * Describes a working vehicle: its identity, its work outline and its last position status. A move
 * is made by assigning a whole new Status record. Because records compare by value, a status equal
 * to the current one raises no PropertyChanged, while a different one raises it for Status.
 */
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Dispositivos.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Velocity;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;

public sealed record StatusSensorPosicao(Position2D Posicao, KilometrePerHour Velocidade, ArcDegree Heading);

public sealed record StatusDispositivoTrabalhando(StatusSensorPosicao StatusSensorPosicao);

public class DispositivoTrabalhando(IdentidadeDispositivo identidade, Trabalho trabalho, StatusDispositivoTrabalhando status) : Notificavel
{
    private StatusDispositivoTrabalhando _status = status;
    private bool _visivel = true;

    public IdentidadeDispositivo Identidade { get; } = identidade;

    public Trabalho Trabalho { get; } = trabalho;

    public StatusDispositivoTrabalhando Status
    {
        get => _status;
        // Only the whole status can be replaced, because StatusSensorPosicao and its parts are
        // records with no setters.
        set => Definir(ref _status, value);
    }

    public bool Visivel
    {
        get => _visivel;
        set => Definir(ref _visivel, value);
    }
}
