// Stand-in for the maker's map renderer (Solribex.Apresentacao.Graficos.MapaShape / .Maui), which cannot be had here.
// It keeps the generic map state that the map control hands it (vehicles, the selected one, images, the manoeuvre)
// so that a caller can read it back, and draws nothing.
using Microsoft.Maui.Controls;
using Solribex.Apresentacao.Graficos.MapaShape;
using Solribex.Drawing.Engine.SkiaSharp;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Geographic;
using Color = Solribex.Mathematics.Model.Drawing.Color;

namespace Solribex.Apresentacao.Graficos.MapaShape
{
    public class MapaVehicle(Position2D position, ArcDegree heading)
    {
        public Position2D Position { get; set; } = position;

        public ArcDegree Heading { get; set; } = heading;
    }

    public class MapaImage(string name)
    {
        public string Name { get; } = name;

        public List<Position2D> Positions { get; } = [];

        public bool Visible { get; set; } = true;
    }

    public sealed record Manobra(float Size, Color Paint, Position2D Position, float Angle, bool Direita);

    public class MapaComponent : Component
    {
        public MapaComponent(SkiaSinglePrecisionScreenFactory screenFactory, SkiaImageFactory imageFactory)
        {
        }

        public List<MapaVehicle> Vehicles { get; } = [];

        public int SelectedVehicleIndex { get; private set; } = -1;

        public List<MapaImage> Images { get; } = [];

        public Manobra? Manobra { get; private set; }

        public void SelectVehicle(int index) => SelectedVehicleIndex = index;

        public void UnselectAllVehicles() => SelectedVehicleIndex = -1;

        public void RemoveVehicle(int index)
        {
            Vehicles.RemoveAt(index);
            SelectedVehicleIndex = SelectedVehicleIndex == index ? -1 : SelectedVehicleIndex > index ? SelectedVehicleIndex - 1 : SelectedVehicleIndex;
        }

        public void ClearVehicles()
        {
            Vehicles.Clear();
            SelectedVehicleIndex = -1;
        }

        public void SetSelectedVehiclePosition(Position2D position)
        {
            if (SelectedVehicleIndex >= 0)
            {
                Vehicles[SelectedVehicleIndex].Position = position;
            }
        }

        public void SetSelectedVehicleHeading(ArcDegree heading)
        {
            if (SelectedVehicleIndex >= 0)
            {
                Vehicles[SelectedVehicleIndex].Heading = heading;
            }
        }

        public void AddImagePosition(string name, Position2D position)
        {
            var image = Images.FirstOrDefault(i => i.Name == name);
            if (image is null)
            {
                image = new MapaImage(name);
                Images.Add(image);
            }
            image.Positions.Add(position);
        }

        public void SetManobra(float size, Color paint, Position2D position, float angle, bool direita) =>
            Manobra = new Manobra(size, paint, position, angle, direita);
    }
}

namespace Solribex.Apresentacao.Graficos.Maui
{
    public class ManobraInfo
    {
        public float Size { get; set; }

        public Color Paint { get; set; }

        public Position2D Position { get; set; } = new(0, 0);

        public float Angle { get; set; }

        public bool Direita { get; set; }
    }

    public class MapaShapeUI : MauiComponent
    {
        public MapaShapeUI(MapaComponent mapaComponent, bool useOpenGl) : base(useOpenGl)
        {
            MapaComponent = mapaComponent;
        }

        public MapaComponent MapaComponent { get; }

        public int CurrentVehiclesIndex { get; protected set; } = -1;

        public int CurrentImplementIndex { get; protected set; } = -1;

        protected override Component BareComponent => MapaComponent;

        protected void AddBandeira(Position2D position) => MapaComponent.AddImagePosition("Bandeira", position);

        protected void ClearAllImages() => MapaComponent.Images.Clear();

        protected virtual void ClearAllVehicles() => MapaComponent.ClearVehicles();

        protected void SetSelectedVehiclePositionAndHeading(Position2D position, ArcDegree heading)
        {
            MapaComponent.SetSelectedVehiclePosition(position);
            MapaComponent.SetSelectedVehicleHeading(heading);
        }

        protected static void SelectedVehiclePosicaoGpsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MapaShapeUI mapaShapeUI && newValue is Position2D position)
            {
                mapaShapeUI.MapaComponent.SetSelectedVehiclePosition(position);
            }
        }

        protected static void SelectedVehicleGpsHeadingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MapaShapeUI mapaShapeUI && newValue is ArcDegree heading)
            {
                mapaShapeUI.MapaComponent.SetSelectedVehicleHeading(heading);
            }
        }
    }
}
