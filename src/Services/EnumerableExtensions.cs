/*
 * LINQ helpers that give the zero-based positions of matching items and join nested sequences into
 * one, both evaluated lazily.
 */
namespace Solribex.Maquina.Cadastro.Mapas.Maui.Services;

public static class EnumerableExtensions
{
    /// <summary>The indexes of the items that match the predicate.</summary>
    public static IEnumerable<int> IndexesOf<T>(this IEnumerable<T> source, Func<T, bool> predicate) =>
        source.Select((item, index) => (item, index)).Where(x => predicate(x.item)).Select(x => x.index);

    /// <summary>
    /// Keeps the inner order, so [[1, 2], [3]] gives 1, 2, 3.
    /// </summary>
    public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source) => source.SelectMany(x => x);
}
