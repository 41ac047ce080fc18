/*
 * Exposes a LightbarComponent as a MAUI control with four TwoWay bindable settings and forwards
 * each change to the component. Position goes to SetArrowsOnIndex, Distance to SetDistanceValue,
 * ArrowSpacing to SetArrowSpacing, and UseMeter to the component's UseMeter flag. Each callback
 * then raises a notification for the matching property. Nothing flows back from the component, so
 * values set on it directly are not reflected in these properties.
 */
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Microsoft.Maui.Controls;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;

public class LightbarUI : MauiComponent
{
    public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(LightbarUI), 0, BindingMode.TwoWay, null, PositionPropertyChanged);

    public static readonly BindableProperty DistanceProperty = BindableProperty.Create(nameof(Distance), typeof(float), typeof(LightbarUI), 0f, BindingMode.TwoWay, null, DistancePropertyChanged);

    /// <summary>
    /// Defaults are Position 0, Distance 0, ArrowSpacing 30 and UseMeter false. The callbacks run
    /// only when a value changes, so these defaults are not sent to the component at construction.
    /// </summary>
    public static readonly BindableProperty ArrowSpacingProperty = BindableProperty.Create(nameof(ArrowSpacing), typeof(int), typeof(LightbarUI), 30, BindingMode.TwoWay, null, ArrowSpacingPropertyChanged);

    public static readonly BindableProperty UseMeterProperty = BindableProperty.Create(nameof(UseMeter), typeof(bool), typeof(LightbarUI), false, BindingMode.TwoWay, null, UseMeterPropertyChanged);

    /// <summary>
    /// Like the other setters, this one returns early on an equal value before SetValue, so
    /// assigning the current value again neither reaches the component nor raises PropertyChanged.
    /// </summary>
    public int Position
    {
        get { return (int) this.GetValue(PositionProperty); }
        set
        {
            if (this.Position == value)
            {
                return;
            }

            this.SetValue(PositionProperty, value);
            this.OnPropertyChanged(nameof(this.Position));
        }
    }

    public float Distance
    {
        get { return (float) this.GetValue(DistanceProperty); }
        set
        {
            if (this.Distance == value)
            {
                return;
            }

            this.SetValue(DistanceProperty, value);
            this.OnPropertyChanged(nameof(this.Distance));
        }
    }

    public int ArrowSpacing
    {
        get { return (int) this.GetValue(ArrowSpacingProperty); }
        set
        {
            if (this.ArrowSpacing == value)
            {
                return;
            }

            this.SetValue(ArrowSpacingProperty, value);
            this.OnPropertyChanged(nameof(this.ArrowSpacing));
        }
    }

    public bool UseMeter
    {
        get { return (bool) this.GetValue(UseMeterProperty); }
        set
        {
            if (this.UseMeter == value)
            {
                return;
            }

            this.SetValue(UseMeterProperty, value);
            this.OnPropertyChanged(nameof(this.UseMeter));
        }
    }

    public LightbarUI() : this(new LightbarComponent(new SkiaSinglePrecisionScreenFactory()), false)
    {
    }

    /// <summary>
    /// Protected so that derived controls can supply their own LightbarComponent and OpenGL choice.
    /// The public constructor uses a single-precision SkiaSharp screen factory with OpenGL off.
    /// </summary>
    protected LightbarUI(LightbarComponent lightbarComponent, bool useOpenGl) : base(useOpenGl)
    {
        this.LightbarComponent = lightbarComponent;
    }

    public LightbarComponent LightbarComponent { get; }

    protected override Component BareComponent => this.LightbarComponent;

    /// <summary>
    /// Convert.ToInt32 turns the boxed value into the arrow index. The component is left untouched
    /// while none is assigned.
    /// </summary>
    private static void PositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LightbarUI lightbarUI)
        {
            return;
        }

        if (lightbarUI.LightbarComponent == null)
        {
            return;
        }

        lightbarUI.LightbarComponent.SetArrowsOnIndex(System.Convert.ToInt32(newValue));
        lightbarUI.OnPropertyChanged(nameof(lightbarUI.Position));
    }

    /// <summary>
    /// The new value is cast straight to float, which matches the property's declared type.
    /// </summary>
    private static void DistancePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LightbarUI lightbarUI)
        {
            return;
        }

        if (lightbarUI.LightbarComponent == null)
        {
            return;
        }

        lightbarUI.LightbarComponent.SetDistanceValue((float) newValue);
        lightbarUI.OnPropertyChanged(nameof(lightbarUI.Distance));
    }

    private static void ArrowSpacingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LightbarUI lightbarUI)
        {
            return;
        }

        if (lightbarUI.LightbarComponent == null)
        {
            return;
        }

        lightbarUI.LightbarComponent.SetArrowSpacing(System.Convert.ToInt32(newValue));
        lightbarUI.OnPropertyChanged(nameof(lightbarUI.ArrowSpacing));
    }

    /// <summary>
    /// Only the boolean flag is copied here. How the component uses it is left to the component.
    /// </summary>
    private static void UseMeterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not LightbarUI lightbarUI)
        {
            return;
        }

        if (lightbarUI.LightbarComponent == null)
        {
            return;
        }

        lightbarUI.LightbarComponent.UseMeter = System.Convert.ToBoolean(newValue);
        lightbarUI.OnPropertyChanged(nameof(lightbarUI.UseMeter));
    }
}
