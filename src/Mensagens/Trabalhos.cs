using System.Collections.ObjectModel;
using Solribex.Maquina.Mensagens;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;

public sealed record Trabalho(GeoPolygon2D Contorno);

/// <summary>The attribute column of a shape file that a layer shows; the files read <c>(int)Coluna - 1</c> as its index.</summary>
public enum ColunaSelecionada
{
    Coluna1 = 1,
    Coluna2,
    Coluna3,
    Coluna4,
    Coluna5
}

/// <summary>One record of a shape file: its geometry's five attribute columns.</summary>
public abstract record ShapeRegistro(double Coluna1, double Coluna2, double Coluna3, double Coluna4, double Coluna5);

public sealed record ShapePonto(Position2D Ponto, double Coluna1, double Coluna2, double Coluna3, double Coluna4, double Coluna5)
    : ShapeRegistro(Coluna1, Coluna2, Coluna3, Coluna4, Coluna5);

public sealed record ShapeLinha(GeoPolyLine2D Linha, double Coluna1, double Coluna2, double Coluna3, double Coluna4, double Coluna5)
    : ShapeRegistro(Coluna1, Coluna2, Coluna3, Coluna4, Coluna5);

public sealed record ShapePoligono(GeoPolygon2D Poligono, double Coluna1, double Coluna2, double Coluna3, double Coluna4, double Coluna5)
    : ShapeRegistro(Coluna1, Coluna2, Coluna3, Coluna4, Coluna5);

/// <summary>A shape file shown as one layer of the map: its legend, selected column and visibility.</summary>
public abstract class InformacaoShape : Notificavel
{
    private bool _visivel = true;
    private string? _legenda;
    private ColunaSelecionada _coluna = ColunaSelecionada.Coluna1;

    public bool Visivel
    {
        get => _visivel;
        set => Definir(ref _visivel, value);
    }

    public string? Legenda
    {
        get => _legenda;
        set => Definir(ref _legenda, value);
    }

    public ColunaSelecionada Coluna
    {
        get => _coluna;
        set => Definir(ref _coluna, value);
    }
}

public class InformacaoShapePonto : InformacaoShape
{
    public ObservableCollection<ShapePonto> Pontos { get; } = [];
}

public class InformacaoShapeLinha : InformacaoShape
{
    public ObservableCollection<ShapeLinha> Linhas { get; } = [];
}

public class InformacaoShapePoligono : InformacaoShape
{
    public ObservableCollection<ShapePoligono> Poligonos { get; } = [];
}
