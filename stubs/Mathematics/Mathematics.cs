// Stand-in for the maker's maths library (Solribex.Mathematics, Solribex.Numerics), which cannot be had here:
// plain value types, and a navigable polyline that finds the edge nearest a position and the signed distance to it.
namespace Solribex.Numerics
{
    public readonly record struct Vector2D(double X, double Y);
}

namespace Solribex.Mathematics.Model.Drawing
{
    public readonly record struct Color(byte R, byte G, byte B, byte A = 255);
}

namespace Solribex.Mathematics.Model.Dimensions.Length
{
    public readonly record struct Metre(double Value);
}

namespace Solribex.Mathematics.Model.Dimensions.PlaneAngle
{
    public readonly record struct ArcDegree(double Value);
}

namespace Solribex.Mathematics.Model.Dimensions.Velocity
{
    public readonly record struct KilometrePerHour(double Value);
}

namespace Solribex.Mathematics.Model.Geographic
{
    using Solribex.Mathematics.Model.Dimensions.Length;
    using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
    using Solribex.Numerics;

    public readonly record struct Latitude(ArcDegree ArcDegree);

    public readonly record struct Longitude(ArcDegree ArcDegree);

    /// <summary>A geographic position; <see cref="Value"/> is (longitude, latitude) in degrees.</summary>
    public sealed record Position2D(Latitude Latitude, Longitude Longitude)
    {
        public Position2D(double latitude, double longitude)
            : this(new Latitude(new ArcDegree(latitude)), new Longitude(new ArcDegree(longitude)))
        {
        }

        public Vector2D Value => new(Longitude.ArcDegree.Value, Latitude.ArcDegree.Value);
    }

    public sealed record GeoEdge2D(Position2D Start, Position2D End);

    public sealed record GeoPolyLine2D(IReadOnlyList<Position2D> Points);

    public sealed record GeoPolygon2D(IReadOnlyList<Position2D> Vertices);

    /// <summary>A line to follow: <see cref="UpdatePostion"/> finds the edge nearest the position and the signed
    /// distance to it in metres (positive on the left of the edge's direction), on a local flat-earth projection.</summary>
    public class GeoPolyLine2DNavegable(IReadOnlyList<Position2D> points)
    {
        private const double EarthRadius = 6371000d;

        public IReadOnlyList<Position2D> Points { get; } = points;

        public GeoEdge2D? Aresta { get; private set; }

        public Metre DistanceToCross { get; private set; }

        public void UpdatePostion(Position2D position)
        {
            var best = double.MaxValue;
            for (var i = 0; i + 1 < Points.Count; i++)
            {
                var (ax, ay) = Project(Points[i], position);
                var (bx, by) = Project(Points[i + 1], position);
                double dx = bx - ax, dy = by - ay;
                var lengthSquared = dx * dx + dy * dy;
                var t = lengthSquared == 0 ? 0 : Math.Clamp(-(ax * dx + ay * dy) / lengthSquared, 0, 1);
                var distance = Math.Sqrt(Math.Pow(ax + t * dx, 2) + Math.Pow(ay + t * dy, 2));
                if (distance >= best)
                {
                    continue;
                }
                best = distance;
                Aresta = new GeoEdge2D(Points[i], Points[i + 1]);
                DistanceToCross = new Metre(dx * -ay - dy * -ax >= 0 ? distance : -distance);
            }
        }

        private static (double X, double Y) Project(Position2D point, Position2D origin)
        {
            var latitude0 = origin.Latitude.ArcDegree.Value * Math.PI / 180;
            var x = (point.Longitude.ArcDegree.Value - origin.Longitude.ArcDegree.Value) * Math.PI / 180 * Math.Cos(latitude0);
            var y = (point.Latitude.ArcDegree.Value - origin.Latitude.ArcDegree.Value) * Math.PI / 180;
            return (x * EarthRadius, y * EarthRadius);
        }
    }
}

namespace Solribex.Mathematics.Model.GeoMapping
{
    using Solribex.Mathematics.Model.Geographic;
    using Solribex.Numerics;

    public static class GeoPolygon2DExtensions
    {
        /// <summary>The polygon's vertices as (longitude, latitude) in degrees.</summary>
        public static Vector2D[] ToDegreePolygon(this GeoPolygon2D polygon) => [.. polygon.Vertices.Select(v => v.Value)];
    }
}
