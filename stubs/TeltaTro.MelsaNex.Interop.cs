// Stand-in for the host program's interop types (TeltaTro.MelsaNex.Interop), not the real host:
// only the members the layout library uses, with plain bodies.
using System;

namespace TeltaTro.MelsaNex.Interop
{
    /// <summary>Handle of serialized layout frames held by the host.</summary>
    public class LayoutFramesBlobWrapper : ICloneable
    {
        public UIntPtr FHandle { get; set; }
        public void Free(UIntPtr handle) { if (handle == FHandle) FHandle = UIntPtr.Zero; }
        public object Clone() => MemberwiseClone();
    }
}
