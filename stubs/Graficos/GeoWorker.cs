// Stand-in for the maker's work-management engine (Solribex.Apresentacao.Graficos.GeoWorker and WorkerManagementUI),
// a renderer that cannot be had here. It keeps the controllers, sections, device workings, shapes and telemetry
// geometries that the control hands it, so that a caller can read them back, and draws nothing.
using System.Collections.ObjectModel;
using Solribex.Apresentacao.Graficos.GeoWorker.Types;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Numerics;

namespace Solribex.Apresentacao.Graficos.GeoWorker.Types
{
    public enum ShapeType
    {
        Polygon
    }

    public enum DeviceWorkingGraph
    {
        Square
    }

    public enum SectionStatus
    {
        Disabled,
        Enabled
    }

    public enum DeviceControllerStatus
    {
        Disabled,
        Enabled
    }

    public readonly record struct VColor(float R, float G, float B, float A);

    public static class ColorExtensions
    {
        public static VColor ToVColor(this Microsoft.Maui.Graphics.Color color) => new(color.Red, color.Green, color.Blue, color.Alpha);
    }

    public abstract record GeometryTelemetry;

    public sealed record GeometryTelemetryAlarm(Vector2D Position) : GeometryTelemetry;

    public sealed record GeometryTelemetryPontual(Vector2D Position) : GeometryTelemetry;

    public sealed record GeometryTelemetryIntermittent(GeoEdge2D Edge) : GeometryTelemetry;

    public sealed record GeometryTelemetryContinuos(GeoPolygon2D Polygon) : GeometryTelemetry;

    public class GeometryTelemetryLayer
    {
        public List<GeometryTelemetry> Geometries { get; } = [];

        public void AddGeometry(GeometryTelemetry geometry) => Geometries.Add(geometry);
    }

    public sealed record ControllerSection(double Offset, double Height, double Width, SectionStatus Status);

    public class DeviceController(string id, double offset, string? description, bool visible, DeviceControllerStatus status, bool showSections, VColor color)
    {
        public string Id { get; } = id;
        public double Offset { get; } = offset;
        public string? Description { get; } = description;
        public bool Visible { get; } = visible;
        public DeviceControllerStatus Status { get; } = status;
        public bool ShowSections { get; } = showSections;
        public VColor Color { get; } = color;
        public List<ControllerSection> Sections { get; } = [];
        public GeometryTelemetryLayer AlarmsSummarized { get; } = new();
        public GeometryTelemetryLayer TelemetryPontuals { get; } = new();
        public GeometryTelemetryLayer TelemetryPontualsSummarized { get; } = new();
        public GeometryTelemetryLayer TelemetryIntermittents { get; } = new();
        public GeometryTelemetryLayer TelemetryIntermittentsSummarized { get; } = new();
        public GeometryTelemetryLayer TelemetryContinuos { get; } = new();
        public GeometryTelemetryLayer TelemetryContinuosSummarized { get; } = new();

        public void ResetTelemetryPontuals()
        {
            TelemetryPontuals.Geometries.Clear();
            TelemetryPontualsSummarized.Geometries.Clear();
        }

        public void ResetTelemetryIntermittents()
        {
            TelemetryIntermittents.Geometries.Clear();
            TelemetryIntermittentsSummarized.Geometries.Clear();
        }

        public void ResetTelemetryContinuos()
        {
            TelemetryContinuos.Geometries.Clear();
            TelemetryContinuosSummarized.Geometries.Clear();
        }
    }

    public class DeviceWorking(string id, DeviceWorkingGraph graph, double heading, double height, double latitude, double longitude, bool isSelected, double steerAngle, bool visible, double width)
    {
        public string Id { get; } = id;
        public DeviceWorkingGraph Graph { get; } = graph;
        public double Heading { get; set; } = heading;
        public double Height { get; } = height;
        public double Latitude { get; set; } = latitude;
        public double Longitude { get; set; } = longitude;
        public bool IsSelected { get; set; } = isSelected;
        public double SteerAngle { get; set; } = steerAngle;
        public bool Visible { get; } = visible;
        public double Width { get; } = width;
    }

    public class PolygonShape
    {
        public List<Vector2D[]> Polygons { get; } = [];
    }

    public class ShapeMap(ShapeType shapeType)
    {
        public ShapeType ShapeType { get; } = shapeType;

        public List<PolygonShape> Shapes { get; } = [];

        public PolygonShape NewShape() => new();
    }

    public class ShapeGraph(string id, bool visible, ShapeMap shapeMap)
    {
        public string Id { get; } = id;

        public bool Visible { get; } = visible;

        public ShapeMap ShapeMap { get; } = shapeMap;

        /// <summary>
        /// The mean of the vertices of the shape's polygons, in degrees, in the engine's drawing frame, whose Y grows
        /// southwards: X is the longitude, Y the latitude negated. WorkerManagementMaquinaUI.CreateController places a
        /// new device working at (-Centroid.Y, Centroid.X), so it starts on its own work area.
        /// </summary>
        public Vector2D Centroid
        {
            get
            {
                var vertices = ShapeMap.Shapes.SelectMany(s => s.Polygons).SelectMany(p => p).ToArray();
                return vertices.Length == 0 ? default : new Vector2D(vertices.Average(v => v.X), -vertices.Average(v => v.Y));
            }
        }
    }

    public class Worker
    {
        public ObservableCollection<DeviceController> Controllers { get; } = [];
        public ObservableCollection<DeviceWorking> DeviceWorkings { get; } = [];
        public ObservableCollection<ShapeGraph> Shapes { get; } = [];
        public double DeviceWorkingDefaultWidth { get; set; } = 3;
        public double DeviceWorkingDefaultHeight { get; set; } = 2;

        public void CreateAndAddController(string id, double offset, string? description, bool visible, DeviceControllerStatus status, bool showSections, VColor color) =>
            Controllers.Add(new DeviceController(id, offset, description, visible, status, showSections, color));

        public void CreateAndAddDeviceWorking(string id, DeviceWorkingGraph graph, double heading, double height, double latitude, double longitude, bool isSelected, double steerAngle, bool visible, double width) =>
            DeviceWorkings.Add(new DeviceWorking(id, graph, heading, height, latitude, longitude, isSelected, steerAngle, visible, width));

        public void CreateAndAddControllerSection(string controllerId, double offset, double height, double width, SectionStatus status) =>
            Controllers.First(c => c.Id == controllerId).Sections.Add(new ControllerSection(offset, height, width, status));

        public void SelectDeviceWorking(string id)
        {
            foreach (var deviceWorking in DeviceWorkings)
            {
                deviceWorking.IsSelected = deviceWorking.Id == id;
            }
        }
    }

    public class WorkManagement : Component
    {
        public Worker Worker { get; } = new();

        // The engine would redraw the controller's telemetries here; the stand-in draws nothing.
        public void ShowTelemetries(DeviceController controller)
        {
        }
    }
}

namespace Solribex.Apresentacao.Graficos.Maui
{
    public class WorkerManagementUI : MauiComponent
    {
        public WorkerManagementUI() : base(false)
        {
        }

        public WorkManagement WorkManagement { get; } = new();

        public ObservableCollection<DeviceController> Controllers => WorkManagement.Worker.Controllers;

        public ObservableCollection<DeviceWorking> DeviceWorkings => WorkManagement.Worker.DeviceWorkings;

        public ObservableCollection<ShapeGraph> Shapes => WorkManagement.Worker.Shapes;

        protected override Component BareComponent => WorkManagement;
    }
}
