// Stand-in for the host program's collection types (TeltaTro.Types), not the real host: only the
// members the layout library uses.
using System.Collections.ObjectModel;

namespace TeltaTro.Types
{
    /// <summary>Observable collection.</summary>
    public class FastObservableCollection<T> : ObservableCollection<T>
    {
    }
}
