// Stand-in for Microsoft.Maui.Controls (BindableObject, BindableProperty, BindingMode), which NuGet does not serve here.
// It does the work of bindable properties: one value per property and object, the default until one is set,
// and the propertyChanged callback with the old and the new value when a set changes the value.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls;

public enum BindingMode
{
    Default,
    TwoWay,
    OneWay,
    OneWayToSource,
    OneTime
}

public sealed class BindableProperty
{
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    private BindableProperty(string propertyName, Type returnType, object? defaultValue, BindingMode defaultBindingMode,
        ValidateValueDelegate? validateValue, BindingPropertyChangedDelegate? propertyChanged,
        BindingPropertyChangingDelegate? propertyChanging, CoerceValueDelegate? coerceValue,
        CreateDefaultValueDelegate? defaultValueCreator)
    {
        PropertyName = propertyName;
        ReturnType = returnType;
        DefaultValue = defaultValue;
        DefaultBindingMode = defaultBindingMode;
        ValidateValue = validateValue;
        PropertyChanged = propertyChanged;
        PropertyChanging = propertyChanging;
        CoerceValue = coerceValue;
        DefaultValueCreator = defaultValueCreator;
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public object? DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    internal ValidateValueDelegate? ValidateValue { get; }
    internal BindingPropertyChangedDelegate? PropertyChanged { get; }
    internal BindingPropertyChangingDelegate? PropertyChanging { get; }
    internal CoerceValueDelegate? CoerceValue { get; }
    internal CreateDefaultValueDelegate? DefaultValueCreator { get; }

    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType,
        object? defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
        ValidateValueDelegate? validateValue = null, BindingPropertyChangedDelegate? propertyChanged = null,
        BindingPropertyChangingDelegate? propertyChanging = null, CoerceValueDelegate? coerceValue = null,
        CreateDefaultValueDelegate? defaultValueCreator = null)
    {
        // declaringType is ignored and no argument is checked in this stub, whereas Microsoft.Maui
        // throws ArgumentNullException for a null propertyName, returnType or declaringType.
        return new BindableProperty(propertyName, returnType, defaultValue, defaultBindingMode, validateValue,
            propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
    }
}

public abstract class BindableObject : INotifyPropertyChanged
{
    private readonly Dictionary<BindableProperty, object?> _values = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    public object GetValue(BindableProperty property)
    {
        if (_values.TryGetValue(property, out var value))
        {
            return value!;
        }
        return property.DefaultValueCreator is null ? property.DefaultValue! : _values[property] = property.DefaultValueCreator(this);
    }

    public void SetValue(BindableProperty property, object? value)
    {
        if (property.ValidateValue is not null && !property.ValidateValue(this, value!))
        {
            throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
        }
        if (property.CoerceValue is not null)
        {
            value = property.CoerceValue(this, value!);
        }
        var oldValue = GetValue(property);
        if (Equals(oldValue, value))
        {
            return;
        }
        property.PropertyChanging?.Invoke(this, oldValue, value!);
        _values[property] = value;
        // Only the property's callback runs here; this stub never raises the PropertyChanged event
        // from SetValue, unlike Microsoft.Maui, which also raises it with the property name after
        // the value changes.
        property.PropertyChanged?.Invoke(this, oldValue, value!);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
