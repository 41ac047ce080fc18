/*
 * Drives the chart, compass, lightbar and light-bar line controls as a page binding would: a test
 * sets a property or binds a collection, then reads the component it feeds. The chart theories run
 * once per chart kind through Chart, which puts each of the three controls behind a bind delegate
 * and an elements reader. The BarraDeLuzUI tests place a vehicle near a two-edge line on the
 * equator. They expect the nearest edge and a signed cross-track distance in metres.
 */
using System.Collections.ObjectModel;
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Maquina.Cadastro.Mapas.Maui.Components;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using Color = Solribex.Mathematics.Model.Drawing.Color;
using Elemento = System.Tuple<string, float, Solribex.Mathematics.Model.Drawing.Color>;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Tests;

/// <summary>The guide controls, used the way a page binds them: set a property, change it, read the component.</summary>
public class GuideTests
{
    private static readonly Elemento A = new("a", 1f, new Color(255, 0, 0));
    private static readonly Elemento B = new("b", 2f, new Color(0, 255, 0));
    private static readonly Elemento C = new("c", 3f, new Color(0, 0, 255));
    private static readonly Elemento D = new("d", 4f, new Color(9, 9, 9, 128));

    /// <summary>
    /// Each chart theory runs three times, once per control name, and the names feed Chart's
    /// switch.
    /// </summary>
    public static TheoryData<string> Charts => [nameof(BarChartUI), nameof(PieChartUI), nameof(StackedChartUI)];

    /// <summary>A chart control: how to bind its collection, and how to read the component it holds.</summary>
    private static (Action<ObservableCollection<Elemento>> Bind, Func<IReadOnlyList<Elemento>> Elements) Chart(string kind)
    {
        // Any name other than the bar and pie ones falls to the default branch and gets a stacked
        // chart. The closures capture the control, so every later bind or read hits the same
        // instance.
        switch (kind)
        {
            case nameof(BarChartUI):
                var bar = new BarChartUI();
                return (c => bar.ElementsCollection = c, () => bar.BarChartComponent.Elements);
            case nameof(PieChartUI):
                var pie = new PieChartUI();
                return (c => pie.ElementsCollection = c, () => pie.PieChartComponent.Elements);
            default:
                var stacked = new StackedChartUI();
                return (c => stacked.ElementsCollection = c, () => stacked.StackedChartComponent.Elements);
        }
    }

    [Theory]
    [MemberData(nameof(Charts))]
    public void Chart_mirrors_add_remove_replace_and_clear_of_the_bound_collection(string kind)
    {
        var (bind, elements) = Chart(kind);
        var collection = new ObservableCollection<Elemento>();
        // The collection is bound while empty, so each later change reaches the component only
        // through the collection's change notifications.
        bind(collection);

        collection.Add(A);
        collection.Add(B);
        collection.Add(C);
        Assert.Equal([A, B, C], elements());

        collection.Remove(B);
        Assert.Equal([A, C], elements());

        // The indexer raises a replace at index 1, which must land in C's slot rather than append:
        // the expected result is [A, D], not [A, C, D].
        collection[1] = D;
        Assert.Equal([A, D], elements());

        // Clear raises a reset that carries no list of old items, and the component must still end
        // empty.
        collection.Clear();
        Assert.Empty(elements());
    }

    [Theory]
    [MemberData(nameof(Charts))]
    public void Chart_shows_the_items_of_a_bound_collection_and_stops_following_it_once_another_is_bound(string kind)
    {
        var (bind, elements) = Chart(kind);
        var old = new ObservableCollection<Elemento> { C };
        var current = new ObservableCollection<Elemento> { D };
        // Binding a filled collection copies its current items, giving [C] before any change.
        bind(old);
        Assert.Equal([C], elements());
        // Rebinding replaces rather than merges, giving [D], not [C, D].
        bind(current);
        Assert.Equal([D], elements());

        // After the rebind only the add on current is seen. old.Add(A) and old.Clear() must leave
        // the component untouched, so the result is [D, B].
        old.Add(A);
        current.Add(B);
        old.Clear();

        Assert.Equal([D, B], elements());
    }

    [Fact]
    public void FontSize_reaches_bar_and_pie_components()
    {
        // Each value is set once in the initializer and then changed, to check both the first
        // value and a later change. Only the bar and pie controls are given a FontSize here.
        var bar = new BarChartUI { FontSize = 20f };
        var pie = new PieChartUI { FontSize = 20f };
        Assert.Equal(20f, bar.BarChartComponent.FontSize);
        Assert.Equal(20f, pie.PieChartComponent.FontSize);

        bar.FontSize = 9f;
        pie.FontSize = 9f;
        Assert.Equal(9f, bar.BarChartComponent.FontSize);
        Assert.Equal(9f, pie.PieChartComponent.FontSize);
    }

    [Fact]
    public void Compass_properties_reach_the_component()
    {
        var component = new CompassComponent(new SkiaSinglePrecisionScreenFactory());
        // The four properties are set through the object initializer on a control built around the
        // test's own component, and the asserts read that component.
        var compass = new CompassUI(component, false) { UseEnglish = true, AllDirections = false, Angle = 45f, CompassAngle = 10f };
        Assert.True(component.UseEnglish);
        Assert.False(component.AllDirections);
        Assert.Equal(45f, component.Angle);
        Assert.Equal(10f, component.CompassAngle);

        compass.UseEnglish = false;
        compass.AllDirections = true;
        compass.Angle = 270f;
        compass.CompassAngle = 90f;
        Assert.False(component.UseEnglish);
        Assert.True(component.AllDirections);
        Assert.Equal(270f, component.Angle);
        Assert.Equal(90f, component.CompassAngle);
    }

    [Fact]
    public void Compass_angle_set_on_the_component_comes_back_to_the_control()
    {
        var component = new CompassComponent(new SkiaSinglePrecisionScreenFactory());
        var compass = new CompassUI(component, false) { Angle = 45f };

        // This checks the reverse direction: a change made on the component must show up on the
        // control's Angle. Only Angle is checked this way.
        component.Angle = 123f;

        Assert.Equal(123f, compass.Angle);
    }

    [Fact]
    public void Lightbar_properties_reach_the_component()
    {
        // Position lands on ArrowsIndex and Distance on DistanceValue. The second half shows that
        // negative values pass through unchanged.
        var lightbar = new LightbarUI { Position = 3, Distance = 1.5f, ArrowSpacing = 12, UseMeter = true };
        var component = lightbar.LightbarComponent;
        Assert.Equal((3, 1.5f, 12, true), (component.ArrowsIndex, component.DistanceValue, component.ArrowSpacing, component.UseMeter));

        lightbar.Position = -2;
        lightbar.Distance = -0.25f;
        lightbar.ArrowSpacing = 40;
        lightbar.UseMeter = false;
        Assert.Equal((-2, -0.25f, 40, false), (component.ArrowsIndex, component.DistanceValue, component.ArrowSpacing, component.UseMeter));
    }

    // A line along the equator, east-going, in two edges: (0,0)->(0,1) and (0,1)->(0,2) (latitude, longitude).
    private static readonly Position2D P0 = new(0, 0), P1 = new(0, 1), P2 = new(0, 2);
    /// <summary>
    /// Each call builds a new line, so no test sees another test's position updates.
    /// </summary>
    private static GeoPolyLine2DNavegable Linha() => new([P0, P1, P2]);
    /// <summary>
    /// This comes to about 111194.93 m per degree, so 0.001 degree is about 111.19 m. The asserts
    /// allow 1e-3 m either way.
    /// </summary>
    private const double MetresPerDegreeOfLatitude = 6371000 * Math.PI / 180;

    [Fact]
    public void Setting_the_line_with_a_vehicle_finds_the_nearest_edge_and_cross_track_distance()
    {
        // 0.001 degree north of the first edge: left of an east-going edge, so positive.
        var ui = new BarraDeLuzUI { SelectedVehicle = Dados.Veiculo(0.001, 0.5) };

        // The line arrives after the vehicle, so setting it must compute the edge at once from the
        // vehicle's current status. At longitude 0.5 the vehicle sits halfway along P0 to P1.
        ui.LineToFollow = Linha();

        Assert.Equal(new GeoEdge2D(P0, P1), ui.CurrentEdgeToFollow);
        // The expected distance is 0.001 × 111194.93 ≈ +111.19 m. The second edge is about 55597 m
        // away (0.5 degree of longitude at the equator), so it loses.
        Assert.Equal(0.001 * MetresPerDegreeOfLatitude, ui.BarraDeLuz.Distance!.Value.Value, 1e-3);
    }

    [Fact]
    public void New_vehicle_status_updates_edge_and_cross_track_distance()
    {
        var vehicle = Dados.Veiculo(0.001, 0.5);
        var ui = new BarraDeLuzUI { SelectedVehicle = vehicle, LineToFollow = Linha() };

        // 0.002 degree south of the second edge: right of its direction, so negative.
        vehicle.Status = Dados.Status(-0.002, 1.5, 10, 90);

        // Only the new status triggers this update. It gives -0.002 × 111194.93 ≈ -222.39 m,
        // measured from the edge P1 to P2 because longitude 1.5 lies on it.
        Assert.Equal(new GeoEdge2D(P1, P2), ui.CurrentEdgeToFollow);
        Assert.Equal(-0.002 * MetresPerDegreeOfLatitude, ui.BarraDeLuz.Distance!.Value.Value, 1e-3);
    }

    [Fact]
    public void Setting_the_line_without_a_vehicle_does_nothing()
    {
        // With no SelectedVehicle there is no position to measure from, so both the edge and the
        // lightbar's Distance stay null.
        var ui = new BarraDeLuzUI { LineToFollow = Linha() };

        Assert.Null(ui.CurrentEdgeToFollow);
        Assert.Null(ui.BarraDeLuz.Distance);
    }

    [Fact]
    public void SetNewAngleToLineTest_hands_the_metres_to_the_lightbar()
    {
        var ui = new BarraDeLuzUI();

        // The value goes straight to the lightbar as metres with its sign kept: 2.5 gives
        // Metre(2.5) and -4 gives Metre(-4).
        ui.SetNewAngleToLineTest(2.5);
        Assert.Equal(new Metre(2.5), ui.BarraDeLuz.Distance);

        ui.SetNewAngleToLineTest(-4);
        Assert.Equal(new Metre(-4), ui.BarraDeLuz.Distance);
    }
}
