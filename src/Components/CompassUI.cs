/*
 * Wraps a CompassComponent in a MAUI control with four bindable settings: UseEnglish,
 * AllDirections, Angle and CompassAngle. Each setting flows into the component through its
 * property-changed callback, which copies the new value over and then raises a notification for
 * the control. Angle also flows back. The constructor subscribes to the component's
 * PropertyChanged and copies the component's Angle into this control, so bindings also see angles
 * set on the component directly.
 */
using System.ComponentModel;
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Microsoft.Maui.Controls;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;

public class CompassUI : MauiComponent
{
    /// <summary>
    /// Defaults are UseEnglish false, AllDirections true, and Angle and CompassAngle 0, all with
    /// TwoWay binding.
    /// </summary>
    public static readonly BindableProperty UseEnglishProperty = BindableProperty.Create(nameof(UseEnglish),
        typeof(bool), typeof(CompassUI), false, BindingMode.TwoWay, null, UseEnglishPropertyChanged);

    public static readonly BindableProperty AllDirectionsProperty = BindableProperty.Create(nameof(AllDirections),
        typeof(bool), typeof(CompassUI), true, BindingMode.TwoWay, null, AllDirectionsPropertyChanged);

    public static readonly BindableProperty AngleProperty = BindableProperty.Create(nameof(Angle), typeof(float),
        typeof(CompassUI), 0f, BindingMode.TwoWay, null, AnglePropertyChanged);

    public static readonly BindableProperty CompassAngleProperty = BindableProperty.Create(nameof(CompassAngle), typeof(float),
        typeof(CompassUI), 0f, BindingMode.TwoWay, null, CompassAnglePropertyChanged);

    public CompassUI() : this(new CompassComponent(new SkiaSinglePrecisionScreenFactory()), false)
    {
    }

    /// <summary>
    /// Subscribes to the component straight away, so the instance passed in has to be non-null.
    /// </summary>
    public CompassUI(CompassComponent compassComponent, bool useOpenGl) : base(useOpenGl)
    {
        this.CompassComponent = compassComponent;
        this.CompassComponent.PropertyChanged += this.OnCompassComponentPropertyChanged;
    }

    private CompassComponent CompassComponent { get; }

    public bool UseEnglish
    {
        get { return (bool) this.GetValue(UseEnglishProperty); }
        set
        {
            if (this.UseEnglish == value)
            {
                return;
            }

            this.SetValue(UseEnglishProperty, value);
            this.OnPropertyChanged(nameof(this.UseEnglish));
        }
    }

    public bool AllDirections
    {
        get { return (bool) this.GetValue(AllDirectionsProperty); }
        set
        {
            if (this.AllDirections == value)
            {
                return;
            }

            this.SetValue(AllDirectionsProperty, value);
            this.OnPropertyChanged(nameof(this.AllDirections));
        }
    }

    public float Angle
    {
        get { return (float) this.GetValue(AngleProperty); }
        set
        {
            // An equal value returns early. This stops the round trip in which the component's
            // Angle is copied back into this control, since the value then matches what is already
            // stored.
            if (this.Angle == value)
            {
                return;
            }

            this.SetValue(AngleProperty, value);
            this.OnPropertyChanged(nameof(this.Angle));
        }
    }

    public float CompassAngle
    {
        get { return (float) this.GetValue(CompassAngleProperty); }
        set
        {
            if (this.CompassAngle == value)
            {
                return;
            }

            this.SetValue(CompassAngleProperty, value);
            this.OnPropertyChanged(nameof(this.CompassAngle));
        }
    }

    protected override Component BareComponent => this.CompassComponent;

    /// <summary>
    /// Convert.ToBoolean reads the boxed bool from the bindable property system. The callback does
    /// nothing while no component is assigned.
    /// </summary>
    private static void UseEnglishPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not CompassUI compassUI)
        {
            return;
        }
        if (compassUI.CompassComponent == null)
        {
            return;
        }

        compassUI.CompassComponent.UseEnglish = System.Convert.ToBoolean(newValue);
        compassUI.OnPropertyChanged(nameof(compassUI.UseEnglish));
    }

    private static void AllDirectionsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not CompassUI compassUI)
        {
            return;
        }

        if (compassUI.CompassComponent == null)
        {
            return;
        }

        compassUI.CompassComponent.AllDirections = System.Convert.ToBoolean(newValue);
        compassUI.OnPropertyChanged(nameof(compassUI.AllDirections));
    }

    private static void AnglePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not CompassUI compassUI)
        {
            return;
        }

        if (compassUI.CompassComponent == null)
        {
            return;
        }

        compassUI.CompassComponent.Angle = (float) newValue;
        compassUI.OnPropertyChanged(nameof(compassUI.Angle));
    }

    /// <summary>
    /// CompassAngle only flows outward. Unlike Angle, nothing copies it back from the component.
    /// </summary>
    private static void CompassAnglePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not CompassUI compassUI)
        {
            return;
        }

        if (compassUI.CompassComponent == null)
        {
            return;
        }

        compassUI.CompassComponent.CompassAngle = (float) newValue;
        compassUI.OnPropertyChanged(nameof(compassUI.CompassAngle));
    }

    /// <summary>
    /// Only the component's Angle is mirrored back. Assigning Angle here runs AnglePropertyChanged,
    /// which writes the same value to the component again.
    /// </summary>
    private void OnCompassComponentPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(this.CompassComponent.Angle))
        {
            this.Angle = this.CompassComponent.Angle;
        }
    }
}
