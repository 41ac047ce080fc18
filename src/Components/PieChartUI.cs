/*
 * Keeps a drawn pie chart in step with a bindable MAUI collection of (label, value, colour)
 * tuples. When ElementsCollection is set, the static change callback moves the CollectionChanged
 * handler from the old collection to the new one, clears the chart and adds every tuple again.
 * Later edits to the collection arrive in ElementsCollection_CollectionChanged and become single
 * Add, Remove, Replace or Clear calls on PieChartComponent. FontSize is forwarded to the same
 * component, and BareComponent hands that component to the MauiComponent base.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Maui.Controls;
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Color = Solribex.Mathematics.Model.Drawing.Color;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;

public class PieChartUI : MauiComponent
{
    /// <summary>
    /// Parameterless constructor, as XAML instantiation needs, building a PieChartComponent on a
    /// SkiaSharp single precision screen factory with OpenGL turned off.
    /// </summary>
    public PieChartUI() : this(new(new SkiaSinglePrecisionScreenFactory()), false) { }

    public PieChartUI(PieChartComponent pieChartComponent, bool useOpenGl)
        : base(useOpenGl) => PieChartComponent = pieChartComponent;

    /// <summary>
    /// Two-way bindable property with no default collection; its change callback rebuilds the chart
    /// from scratch whenever a different collection instance is assigned.
    /// </summary>
    public static readonly BindableProperty ElementsCollectionProperty =
        BindableProperty.Create(nameof(ElementsCollection), typeof(ObservableCollection<Tuple<string, float, Color>>),
            typeof(PieChartUI), null, BindingMode.TwoWay, propertyChanged: ElementsCollectionPropertyChanged);

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private PieChartComponent _pieChartComponent;
    public PieChartComponent PieChartComponent
    {
        get => _pieChartComponent;
        set
        {
            // An equal component raises no notifications; BareComponent is raised as well because
            // it returns this same field.
            if (Equals(_pieChartComponent, value)) return;
            _pieChartComponent = value;
            OnPropertyChanged(nameof(BareComponent));
            OnPropertyChanged(nameof(PieChartComponent));
        }
    }

    public ObservableCollection<Tuple<string, float, Color>> ElementsCollection
    {
        get => (ObservableCollection<Tuple<string, float, Color>>)GetValue(ElementsCollectionProperty);
        set
        {
            // An equal collection leaves the property untouched; the change callback below does
            // the resubscribing and the refill.
            if (Equals(ElementsCollection, value)) return;
            SetValue(ElementsCollectionProperty, value);
            OnPropertyChanged(nameof(ElementsCollection));
        }
    }

    /// <summary>
    /// Two-way float bindable property, 12 by default; its callback pushes each new size into the
    /// chart component.
    /// </summary>
    public static readonly BindableProperty FontSizeProperty =
        BindableProperty.Create(nameof(FontSize), typeof(float),
            typeof(PieChartUI), 12f, BindingMode.TwoWay, propertyChanged: FontSizePropertyChanged);

    public float FontSize
    {
        get => (float)GetValue(FontSizeProperty);
        set
        {
            if (FontSize == value) return;
            SetValue(FontSizeProperty, value);
            OnPropertyChanged(nameof(FontSize));
        }
    }

    private static void ElementsCollectionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A reference-equal old and new value means there is nothing to rewire.
        if (bindable is not PieChartUI component || oldValue == newValue) return;

        // Detaching from the old collection first keeps later edits to it from reaching this
        // chart.
        if (oldValue is INotifyCollectionChanged oldObservable)
            oldObservable.CollectionChanged -= component.ElementsCollection_CollectionChanged;
        component.OnPropertyChanged(nameof(ElementsCollection));
        if (newValue is INotifyCollectionChanged newObservable)
            newObservable.CollectionChanged += component.ElementsCollection_CollectionChanged;
        // Clearing before refilling leaves the chart holding exactly the new collection's tuples
        // in collection order; a null new value leaves it empty.
        component.ClearChart();
        if (newValue is IEnumerable<Tuple<string, float, Color>> elements)
            foreach (var element in elements)
                component.CreateElement(element);
    }

    private static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not PieChartUI component) return;
        // Without a chart component the size is not forwarded, though the bindable value itself is
        // already stored.
        if (component.PieChartComponent is null) return;
        component.PieChartComponent.FontSize = (float)newValue;
        component.OnPropertyChanged(nameof(FontSize));
    }

    private void CreateElement(Tuple<string, float, Color> element) => PieChartComponent.Add(element);
    private void RemoveElement(Tuple<string, float, Color> element) => PieChartComponent.Remove(element);
    /// <summary>
    /// Looks up the old tuple's position in the chart and puts the new tuple at that index, so the
    /// element keeps its position.
    /// </summary>
    private void ReplaceElement(Tuple<string, float, Color> elementOld, Tuple<string, float, Color> elementNew) =>
        PieChartComponent.Replace(elementNew, PieChartComponent.IndexOf(elementOld));
    private void ClearChart() => PieChartComponent.Clear();

    /// <summary>
    /// Turns each collection edit into a call on the chart component; Move, and Add or Replace
    /// events whose item lists are null, match no case and leave the chart unchanged.
    /// </summary>
    private void ElementsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems is not null:
                foreach (Tuple<string, float, Color> elementNew in e.NewItems)
                    CreateElement(elementNew);
                break;

            case NotifyCollectionChangedAction.Remove:
                var newItems = new Collection<Tuple<string, float, Color>>();
                var oldItems = new Collection<Tuple<string, float, Color>>();
                if (e.NewItems is not null)
                    foreach (Tuple<string, float, Color> element in e.NewItems)
                        newItems.Add(element);
                if (e.OldItems is not null)
                    foreach (Tuple<string, float, Color> element in e.OldItems)
                        oldItems.Add(element);
                // Removes each tuple that is in OldItems but not in NewItems; Tuple compares its
                // items by value and Except yields distinct items, so two tuples in OldItems that
                // compare equal lead to a single RemoveElement call.
                foreach (Tuple<string, float, Color> element in oldItems.Except(newItems))
                    RemoveElement(element);
                break;

            case NotifyCollectionChangedAction.Reset:
                ClearChart();
                break;

            // Old and new items are paired by index, so OldItems must hold at least as many
            // entries as NewItems; one replaced tuple gives one ReplaceElement call with index 0
            // of each list.
            case NotifyCollectionChangedAction.Replace when e.NewItems is not null && e.OldItems is not null:
                for (var c = 0; c < e.NewItems.Count; c++)
                    ReplaceElement((Tuple<string, float, Color>)e.OldItems[c],
                        (Tuple<string, float, Color>)e.NewItems[c]);

                break;
        }
    }

    /// <summary>
    /// The component the base class works with; the PieChartComponent setter raises this name too.
    /// </summary>
    protected override Component BareComponent => PieChartComponent;
}
