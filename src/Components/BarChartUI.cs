/*
 * Binds a collection of string, float, Color tuples to a BarChartComponent drawn through a Skia
 * screen factory. When ElementsCollection is assigned, the handler moves from the old collection
 * to the new one, the chart is cleared and every tuple is re-added in order. After that, each
 * change event on the collection becomes Add, Remove, Replace or Clear calls on the component.
 * FontSize is passed to the component when it changes. The element paths call the component with
 * no null check, so a component has to be assigned first, which the parameterless constructor
 * does.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Solribex.Apresentacao.Graficos.Guide;
using Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision;
using Solribex.Drawing.Presentation;
using Solribex.Drawing.Presentation.Maui;
using Solribex.Mathematics.Model.Drawing;
using Microsoft.Maui.Controls;
using Color = Solribex.Mathematics.Model.Drawing.Color;

namespace Solribex.Maquina.Cadastro.Mapas.Maui.Components;

public class BarChartUI : MauiComponent
{
    private BarChartComponent _barChartComponent;

    public BarChartComponent BarChartComponent
    {
        get => this._barChartComponent;
        // Identical assignments are skipped. Otherwise notifications are raised for both
        // BarChartComponent and BareComponent, because BareComponent returns this same instance
        // and listeners on the base property need to see the swap too.
        set
        {
            if (Equals(this._barChartComponent, value))
            {
                return;
            }
            this._barChartComponent = value;
            this.OnPropertyChanged("BareComponent");
            this.OnPropertyChanged("BarChartComponent");
        }
    }
    /// <summary>
    /// The default is null, so the chart starts with no bars until a collection is bound.
    /// </summary>
    public static readonly BindableProperty ElementsCollectionProperty = BindableProperty.Create("ElementsCollection", typeof(ObservableCollection<Tuple<string, float, Color>>), typeof(BarChartUI), null, BindingMode.OneWay, null, ElementsCollectionPropertyChanged);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(float), typeof(BarChartUI), 12f, BindingMode.OneWay, null, FontSizePropertyChanged);
    public ObservableCollection<Tuple<string, float, Color>> ElementsCollection
    {
        get
        {
            return (ObservableCollection<Tuple<string, float, Color>>) this.GetValue(BarChartUI.ElementsCollectionProperty);
        }
        set
        {
            if (Equals(this.ElementsCollection, value))
            {
                return;
            }
            this.SetValue(BarChartUI.ElementsCollectionProperty, value);
            this.OnPropertyChanged("ElementsCollection");
        }
    }
    public float FontSize
    {
        get
        {
            return (float) this.GetValue(BarChartUI.FontSizeProperty);
        }
        set
        {
            if (this.FontSize == value)
            {
                return;
            }
            this.SetValue(BarChartUI.FontSizeProperty, value);
            this.OnPropertyChanged("FontSize");
        }
    }
    /// <summary>
    /// Default construction renders through a single-precision SkiaSharp screen factory, with
    /// OpenGL off.
    /// </summary>
    public BarChartUI(): this(new BarChartComponent((new SkiaSinglePrecisionScreenFactory())),false)
    {

    }
    public BarChartUI(BarChartComponent barChartComponent, bool useOpenGl) : base(useOpenGl)
    {
        this.BarChartComponent = barChartComponent;
    }
    /// <summary>
    /// The chart is rebuilt here, not diffed. For example, replacing a collection of A, B with one
    /// of C, D, E unhooks the old collection, hooks the new one, clears the chart and then adds C,
    /// D and E, leaving three bars. A null new value leaves the chart empty with nothing
    /// subscribed.
    /// </summary>
    private static void ElementsCollectionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (!(bindable is BarChartUI barChartUI) || oldValue == newValue)
        {
            return;
        }
        if (oldValue is INotifyCollectionChanged oldObservable)
        {
            oldObservable.CollectionChanged -= barChartUI.ElementsCollection_CollectionChanged;
        }
        barChartUI.OnPropertyChanged("ElementsCollection");
        if (newValue is INotifyCollectionChanged newObservable)
        {
            newObservable.CollectionChanged += barChartUI.ElementsCollection_CollectionChanged;
        }
        barChartUI.ClearChart();
        if (newValue is IEnumerable<Tuple<string, float, Color>> elements)
        {
            foreach (var element in elements)
            {
                barChartUI.CreateElement(element);
            }
        }
    }
    private static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (!(bindable is BarChartUI barChartUI))
        {
            return;
        }
        if (barChartUI.BarChartComponent == null)
        {
            return;
        }
        barChartUI.BarChartComponent.FontSize = (float) newValue;
        barChartUI.OnPropertyChanged("FontSize");
    }
    private void CreateElement(Tuple<string, float, Color> element)
    {
        this.BarChartComponent.Add(element);
    }
    private void RemoveElement(Tuple<string, float, Color> element)
    {
        this.BarChartComponent.Remove(element);
    }
    private void ReplaceElement(Tuple<string, float, Color> elementOld, Tuple<string, float, Color> elementNew)
    {
        // Finds the outgoing tuple's position inside the component and overwrites that slot, so
        // the bar keeps its place in the order.
        this.BarChartComponent.Replace(elementNew, this.BarChartComponent.IndexOf(elementOld));
    }
    private void ClearChart()
    {
        this.BarChartComponent.Clear();
    }
    /// <summary>
    /// Keeps the chart in step with in-place edits of the bound collection. Actions not listed
    /// here, such as Move, leave the chart unchanged.
    /// </summary>
    private void ElementsCollection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            {
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems.Cast<Tuple<string, float, Color>>())
                    {
                        this.CreateElement(item);
                    }
                }
                break;
            }
            // Removes each old item that is not also among the new items. Except compares tuples
            // by value and yields distinct results. With OldItems A, B and no NewItems, both A and
            // B are removed, and a tuple listed twice is removed once.
            case NotifyCollectionChangedAction.Remove:
            {
                var collection = new Collection<Tuple<string, float, Color>>();
                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems.Cast<Tuple<string, float, Color>>())
                    {
                        collection.Add(item);
                    }
                }

                var list = new Collection<Tuple<string, float, Color>>();
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems.Cast<Tuple<string, float, Color>>())
                    {
                        list.Add(item);
                    }
                }

                foreach (var element in list.Except(collection))
                {
                    this.RemoveElement(element);
                }
                break;
            }
            case NotifyCollectionChangedAction.Reset:
                this.ClearChart();
                break;
            // Old and new items are paired by position, so OldItems[0] is swapped for NewItems[0],
            // and so on. Nothing happens unless both lists are present.
            case NotifyCollectionChangedAction.Replace:
                if (e.NewItems != null && e.OldItems != null)
                {
                    for (var i = 0; i < e.NewItems.Count; i++)
                    {
                        this.ReplaceElement((Tuple<string, float, Color>) e.OldItems[i],
                            (Tuple<string, float, Color>) e.NewItems[i]);
                    }
                }
                break;
        }
    }
    
    protected override Component BareComponent => this.BarChartComponent;
}
