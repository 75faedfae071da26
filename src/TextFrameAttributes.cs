/*
 * Holds a text frame's font, colours, alignment, line spacing and effect flags as public fields of
 * a value type, so each assignment copies all of them.
 */
using System.Windows.Media;

namespace TeltaTro.MelsaNex.Controls.Layout
{
    public struct TextFrameAttributes
    {
        public string FontFamily;
        public double Size;
        public bool Italic;
        public bool Bold;
        public Color ForegroundColor;
        public System.Windows.TextAlignment TextAlignment;
        public LineSpacing LineSpacing;
        public Color BackColor;
        public bool Underline;
        public bool AllCaps;
        public bool Expanded;
        public bool Halo;
        public bool Opaque;
        public bool Shadow;
    }
}
