/*
 * Describes an implement's controller. The configured sections are copied into an editable
 * ObservableCollection, while the status and the section visibility notify listeners through
 * Definir. A section is replaced by swapping an item of Secoes, because ControladorSecao has no
 * setters.
 */
using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.Controladores;

/// <summary>A section of an implement. It keeps reference equality: a changed section is found by <c>Equals</c>.</summary>
public sealed class ControladorSecao(bool status, double deslocamento, Metre largura)
{
    public bool Status { get; } = status;

    public double Deslocamento { get; } = deslocamento;

    public Metre Largura { get; } = largura;
}

public sealed record SessaoDeTrabalho(double Deslocamento, IReadOnlyList<ControladorSecao> Secoes);

public sealed record ConfiguracaoControlador(SessaoDeTrabalho SessaoDeTrabalho);

public sealed record StatusControlador(bool Status);

public class Controlador(IdentidadeDispositivoControlando identidade, ConfiguracaoControlador configuracaoControlador) : Notificavel
{
    /// <summary>
    /// A controller starts with status false until a view-model assigns a new StatusControlador.
    /// </summary>
    private StatusControlador _statusControlador = new(false);
    private bool _visivelSecao = true;

    public IdentidadeDispositivoControlando Identidade { get; } = identidade;

    public ConfiguracaoControlador ConfiguracaoControlador { get; } = configuracaoControlador;

    /// <summary>
    /// The spread copies the configured sections into a new collection, so replacing an item here
    /// leaves ConfiguracaoControlador.SessaoDeTrabalho.Secoes unchanged.
    /// </summary>
    public ObservableCollection<ControladorSecao> Secoes { get; } = [.. configuracaoControlador.SessaoDeTrabalho.Secoes];

    public StatusControlador StatusControlador
    {
        get => _statusControlador;
        // StatusControlador is a record, so a new instance with the same Status compares equal and
        // raises nothing.
        set => Definir(ref _statusControlador, value);
    }

    public bool VisivelSecao
    {
        get => _visivelSecao;
        set => Definir(ref _visivelSecao, value);
    }
}
