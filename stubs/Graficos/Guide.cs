// Stand-in for the maker's presentation-graphics library (Solribex.Apresentacao.Graficos.Guide): renderers that
// cannot be had here. They keep what the controls hand them, so that a caller can read it back, and draw nothing.
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Mathematics.Model.Dimensions.Length;
using Color = Solribex.Mathematics.Model.Drawing.Color;

namespace Solribex.Apresentacao.Graficos.Guide;

public abstract class ChartComponent : Component
{
    private readonly List<Tuple<string, float, Color>> _elements = [];

    protected ChartComponent(SkiaSinglePrecisionScreenFactory screenFactory)
    {
    }

    public IReadOnlyList<Tuple<string, float, Color>> Elements => _elements;

    public void Add(Tuple<string, float, Color> element) => _elements.Add(element);

    public void Remove(Tuple<string, float, Color> element) => _elements.Remove(element);

    public void Replace(Tuple<string, float, Color> element, int index) => _elements[index] = element;

    public int IndexOf(Tuple<string, float, Color> element) => _elements.IndexOf(element);

    public void Clear() => _elements.Clear();
}

public class BarChartComponent(SkiaSinglePrecisionScreenFactory screenFactory) : ChartComponent(screenFactory)
{
    public float FontSize { get; set; } = 12f;
}

public class PieChartComponent(SkiaSinglePrecisionScreenFactory screenFactory) : ChartComponent(screenFactory)
{
    public float FontSize { get; set; } = 12f;
}

public class StackedChartComponent(SkiaSinglePrecisionScreenFactory screenFactory) : ChartComponent(screenFactory);

public class CompassComponent : Component
{
    public CompassComponent(SkiaSinglePrecisionScreenFactory screenFactory)
    {
    }

    private float _angle;

    public bool UseEnglish { get; set; }

    public bool AllDirections { get; set; } = true;

    public float CompassAngle { get; set; }

    public float Angle
    {
        get => _angle;
        set
        {
            if (_angle == value)
            {
                return;
            }
            _angle = value;
            OnPropertyChanged();
        }
    }
}

public class LightbarComponent : Component
{
    public LightbarComponent(SkiaSinglePrecisionScreenFactory screenFactory)
    {
    }

    public int ArrowsIndex { get; private set; }

    public float DistanceValue { get; private set; }

    public int ArrowSpacing { get; private set; } = 30;

    public bool UseMeter { get; set; }

    public void SetArrowsOnIndex(int index) => ArrowsIndex = index;

    public void SetDistanceValue(float distance) => DistanceValue = distance;

    public void SetArrowSpacing(int spacing) => ArrowSpacing = spacing;
}

public class BarraDeLuz : Component
{
    public BarraDeLuz(SkiaSinglePrecisionScreenFactory screenFactory)
    {
    }

    public Metre? Distance { get; private set; }

    public void SetCirclesVisibilityAccordingToDistance(Metre distance) => Distance = distance;
}
