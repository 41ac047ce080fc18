// Stand-in for the maker's drawing framework (Solribex.Drawing): a renderer that cannot be had here.
// Components keep what they are handed and draw nothing.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solribex.Drawing.Presentation
{
    public class Component : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Solribex.Drawing.Presentation.Maui
{
    public abstract class MauiComponent : Microsoft.Maui.Controls.BindableObject
    {
        protected MauiComponent(bool useOpenGl)
        {
            UseOpenGl = useOpenGl;
        }

        public bool UseOpenGl { get; }

        protected abstract Component BareComponent { get; }
    }
}

namespace Solribex.Drawing.Engine.SkiaSharp.Screens.SinglePrecision
{
    public class SkiaSinglePrecisionScreenFactory
    {
    }
}

namespace Solribex.Drawing.Engine.SkiaSharp
{
    public class SkiaImageFactory
    {
    }
}
