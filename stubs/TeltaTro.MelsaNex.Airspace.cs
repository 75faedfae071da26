// Stand-in for the host program's airspace helpers (TeltaTro.MelsaNex.Airspace), not the real
// host: only the members the layout library uses.
using System.Windows.Controls;

namespace TeltaTro.MelsaNex.Airspace
{
    /// <summary>Scroll viewer over content that mixes WPF and window handles.</summary>
    public class AirspaceScrollViewer : ScrollViewer, System.IDisposable
    {
        public void Dispose() { Content = null; }
    }
}
