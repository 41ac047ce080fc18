/*
 * Keeps a BarraDeLuz graphic in step with a selected working device and a navigable line to
 * follow. Updates run when the line is reassigned or when the device reports a change to its
 * Status. Each update feeds the device's current sensor position into the line and copies the
 * line's Aresta into CurrentEdgeToFollow. The line's DistanceToCross then decides which circles
 * the graphic shows. No update runs unless both SelectedVehicle and LineToFollow are non-null, and
 * selecting a vehicle only subscribes to it without recomputing.
 */
using System.ComponentModel;
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhando;
using Solribex.Mathematics.Model.Geographic;
using Microsoft.Maui.Controls;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;

public class BarraDeLuzUI : MauiComponent
{
    public BarraDeLuzUI(): this(new BarraDeLuz((new SkiaSinglePrecisionScreenFactory())),false)
    {
        
    }
    
    /// <summary>
    /// Protected so that derived controls can supply their own BarraDeLuz and OpenGL choice. The
    /// public constructor uses a single-precision SkiaSharp screen factory with OpenGL off.
    /// </summary>
    protected BarraDeLuzUI(BarraDeLuz barraDeLuz, bool useOpenGl) : base(useOpenGl)
    {
        this.BarraDeLuz = barraDeLuz;
    }

    public BarraDeLuz BarraDeLuz { get; }

    public static readonly BindableProperty SelectedVehicleProperty = BindableProperty.Create("SelectedVehicle",
        typeof(DispositivoTrabalhando), typeof(BarraDeLuzUI), default(DispositivoTrabalhando),
        propertyChanged: SelectedVehiclePropertyChanged);

    public DispositivoTrabalhando SelectedVehicle
    {
        get => (DispositivoTrabalhando) this.GetValue(SelectedVehicleProperty);
        set
        {
            if (Equals(this.SelectedVehicle, value))
            {
                return;
            }
            this.SetValue(SelectedVehicleProperty,value);
            this.OnPropertyChanged("SelectedVehicle");
        }
    }

    public static readonly BindableProperty LineToFollowProperty =
        BindableProperty.Create(nameof(LineToFollow), typeof(GeoPolyLine2DNavegable), typeof(BarraDeLuzUI),
            default(GeoPolyLine2DNavegable), propertyChanged: LineToFollowPropertyChanged);

    public GeoPolyLine2DNavegable LineToFollow
    {
        get => (GeoPolyLine2DNavegable) this.GetValue(LineToFollowProperty);
        set
        {
            if (Equals(this.LineToFollow, value))
            {
                return;
            }
            this.SetValue(LineToFollowProperty,value);
            this.OnPropertyChanged("LineToFollow");
        }
    }

    /// <summary>
    /// Has no change callback, so assigning it redraws nothing. The shown code writes it only from
    /// the two update paths below.
    /// </summary>
    public static readonly BindableProperty CurrentEdgeToFollowProperty =
        BindableProperty.Create(nameof(CurrentEdgeToFollow), typeof(GeoEdge2D), typeof(BarraDeLuzUI), default(GeoEdge2D?));

    public GeoEdge2D? CurrentEdgeToFollow
    {
        get => (GeoEdge2D) this.GetValue(CurrentEdgeToFollowProperty);
        set
        {
            if (Equals(this.CurrentEdgeToFollow, value))
            {
                return;
            }
            this.SetValue(CurrentEdgeToFollowProperty,value);
            this.OnPropertyChanged("CurrentEdgeToFollow");
        }
    }

    protected override Component BareComponent => this.BarraDeLuz;
    /// <summary>
    /// Wraps the given value in a Metre and sends it straight to the circle-visibility method,
    /// bypassing the line and the vehicle.
    /// </summary>
    public void SetNewAngleToLineTest(double angle)
    {
        BarraDeLuz.SetCirclesVisibilityAccordingToDistance(new Solribex.Mathematics.Model.Dimensions.Length.Metre(angle));
    }
    
    /// <summary>
    /// Moves the Status listener from the previous device to the new one. Removing the handler
    /// before adding it means a device that is selected again ends up with one subscription, not
    /// two.
    /// </summary>
    private static void SelectedVehiclePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if(bindable is not BarraDeLuzUI barraDeLuzUI || oldValue == newValue)
        {
            return;
        }
        if (oldValue is DispositivoTrabalhando oldVehicle)
        {
            oldVehicle.PropertyChanged -= barraDeLuzUI.VehicleStatusOnPropertyChanged;
        }
        if (newValue is DispositivoTrabalhando newVehicle)
        {
            newVehicle.PropertyChanged -= barraDeLuzUI.VehicleStatusOnPropertyChanged;
            newVehicle.PropertyChanged += barraDeLuzUI.VehicleStatusOnPropertyChanged;
        }
    }

    private static void LineToFollowPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
    {
        if(bindable is not BarraDeLuzUI barraDeLuzUI || oldvalue == newvalue)
        {
            return;
        }

        // Without both a line and a device there is no position to apply, so the graphic is left
        // as it was.
        if (barraDeLuzUI.LineToFollow == null || barraDeLuzUI.SelectedVehicle == null)
        {
            return;
        }

        barraDeLuzUI.LineToFollow.UpdatePostion(barraDeLuzUI.SelectedVehicle.Status.StatusSensorPosicao.Posicao);
        barraDeLuzUI.CurrentEdgeToFollow = barraDeLuzUI.LineToFollow.Aresta;
        barraDeLuzUI.BarraDeLuz.SetCirclesVisibilityAccordingToDistance(barraDeLuzUI.LineToFollow.DistanceToCross);
    }

    /// <summary>
    /// Reacts only to the device's Status property, since nameof resolves to "Status". Other
    /// notifications are ignored. It runs the same three steps as a line change, in the same order,
    /// so Aresta and DistanceToCross are read only after UpdatePostion has received the new
    /// position.
    /// </summary>
    private void VehicleStatusOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (this.LineToFollow == null || this.SelectedVehicle == null)
        {
            return;
        }

        if (e.PropertyName == nameof(this.SelectedVehicle.Status))
        {
            this.LineToFollow.UpdatePostion(this.SelectedVehicle.Status.StatusSensorPosicao.Posicao);
            this.CurrentEdgeToFollow = this.LineToFollow.Aresta;
            this.BarraDeLuz.SetCirclesVisibilityAccordingToDistance(this.LineToFollow.DistanceToCross);
        }
    }
}
