using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Solribex.Maquina.Mensagens;

/// <summary>Base of the messages that a view-model changes and the controls listen to.</summary>
public abstract class Notificavel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void Definir<T>(ref T campo, T valor, [CallerMemberName] string? propriedade = null)
    {
        if (EqualityComparer<T>.Default.Equals(campo, valor))
        {
            return;
        }
        campo = valor;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriedade));
    }
}
