/*
 * Mirrors a bindable ElementsCollection of (label, value, colour) tuples into a
 * StackedChartComponent, wired the same way as the pie chart control. Assigning a collection moves
 * the CollectionChanged handler to it, clears the chart and re-adds every tuple. Later Add,
 * Remove, Replace and Reset events become matching calls on the component. There is no font size
 * property here, and BareComponent exposes the component to the MauiComponent base.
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

public class StackedChartUI : MauiComponent
{
    /// <summary>
    /// Parameterless constructor, as XAML needs, building a StackedChartComponent on a SkiaSharp
    /// single precision screen factory with OpenGL off.
    /// </summary>
    public StackedChartUI() : this(new(new SkiaSinglePrecisionScreenFactory()), false) { }

    public StackedChartUI(StackedChartComponent stackedChartComponent, bool useOpenGl)
        : base(useOpenGl) => StackedChartComponent = stackedChartComponent;

    /// <summary>
    /// Null by default; the change callback rebuilds the chart whenever a different collection
    /// instance is assigned.
    /// </summary>
    public static readonly BindableProperty ElementsCollectionProperty =
        BindableProperty.Create(nameof(ElementsCollection), typeof(ObservableCollection<Tuple<string, float, Color>>),
            typeof(StackedChartUI), null, BindingMode.TwoWay, propertyChanged: ElementsCollectionPropertyChanged);

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private StackedChartComponent _stackedChartComponent;
    public StackedChartComponent StackedChartComponent
    {
        get => _stackedChartComponent;
        set
        {
            // Equal components raise nothing; BareComponent is raised too because it returns this
            // field.
            if (Equals(_stackedChartComponent, value)) return;
            _stackedChartComponent = value;
            OnPropertyChanged(nameof(BareComponent));
            OnPropertyChanged(nameof(StackedChartComponent));
        }
    }

    public ObservableCollection<Tuple<string, float, Color>> ElementsCollection
    {
        get => (ObservableCollection<Tuple<string, float, Color>>)GetValue(ElementsCollectionProperty);
        set
        {
            if (Equals(ElementsCollection, value)) return;
            SetValue(ElementsCollectionProperty, value);
            OnPropertyChanged(nameof(ElementsCollection));
        }
    }

    private static void ElementsCollectionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not StackedChartUI component || oldValue == newValue) return;

        // Unsubscribing the previous collection before subscribing the new one means edits to a
        // collection that is no longer bound do not change this chart.
        if (oldValue is INotifyCollectionChanged oldObservable)
            oldObservable.CollectionChanged -= component.ElementsCollection_CollectionChanged;
        component.OnPropertyChanged(nameof(ElementsCollection));
        if (newValue is INotifyCollectionChanged newObservable)
            newObservable.CollectionChanged += component.ElementsCollection_CollectionChanged;
        // The chart is emptied and refilled in collection order; a null collection leaves it
        // empty.
        component.ClearChart();
        if (newValue is IEnumerable<Tuple<string, float, Color>> elements)
            foreach (var element in elements)
                component.CreateElement(element);
    }

    private void CreateElement(Tuple<string, float, Color> element) => StackedChartComponent.Add(element);
    private void RemoveElement(Tuple<string, float, Color> element) => StackedChartComponent.Remove(element);
    /// <summary>
    /// The new tuple goes to the index the old tuple has in the chart, not the index reported by
    /// the event.
    /// </summary>
    private void ReplaceElement(Tuple<string, float, Color> elementOld, Tuple<string, float, Color> elementNew) =>
        StackedChartComponent.Replace(elementNew, StackedChartComponent.IndexOf(elementOld));
    private void ClearChart() => StackedChartComponent.Clear();

    private void ElementsCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems is not null:
                foreach (Tuple<string, float, Color> elementNew in e.NewItems)
                    CreateElement(elementNew);
                break;

            case NotifyCollectionChangedAction.Remove:
                // Tuples listed in OldItems and not in NewItems are removed, each distinct one
                // once, with equality checked item by item through Tuple.Equals.
                var newItems = new Collection<Tuple<string, float, Color>>();
                var oldItems = new Collection<Tuple<string, float, Color>>();
                if (e.NewItems is not null)
                    foreach (Tuple<string, float, Color> element in e.NewItems)
                        newItems.Add(element);
                if (e.OldItems is not null)
                    foreach (Tuple<string, float, Color> element in e.OldItems)
                        oldItems.Add(element);
                foreach (Tuple<string, float, Color> element in oldItems.Except(newItems))
                    RemoveElement(element);
                break;

            // Reset does not reread the collection; the chart is only cleared.
            case NotifyCollectionChangedAction.Reset:
                ClearChart();
                break;

            // OldItems[c] is paired with NewItems[c], so OldItems needs at least NewItems.Count
            // entries.
            case NotifyCollectionChangedAction.Replace when e.NewItems is not null && e.OldItems is not null:
                for (var c = 0; c < e.NewItems.Count; c++)
                    ReplaceElement((Tuple<string, float, Color>)e.OldItems[c],
                        (Tuple<string, float, Color>)e.NewItems[c]);

                break;
        }
    }

    /// <summary>
    /// The component the base class works with; it follows StackedChartComponent whenever that is
    /// set.
    /// </summary>
    protected override Component BareComponent => StackedChartComponent;
}
