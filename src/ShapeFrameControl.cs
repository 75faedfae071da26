/*
 * Implements IFrame explicitly, forwarding the frame id, normal z-index and hosting designer item
 * to the BasicFrameControl base members.
 */
namespace TeltaTro.MelsaNex.Controls.Layout {
    using System.Windows;

    public partial class ShapeFrameControl {      
        /// <summary>
        /// IFrame exposes the id read-only.
        /// </summary>
        string IFrame.UniqueFrameId { get { return base.UniqueFrameId; } }

        int IFrame.NormalZIndex { 
            get {
                return base.NormalZIndex;
            }
            set {
                base.NormalZIndex = value;
            }
        }

        /// <summary>
        /// Resize and the style setters read the hosting designer item set here.
        /// </summary>
        DesignerItem IFrame.HostingDesignerItem { 
            get {
                return base.HostingDesignerItem;
            }
            set {
                base.HostingDesignerItem = value;
            }
        }
    }
}
