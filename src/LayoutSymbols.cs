namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Changes to the style of symbol frames. Each change returns true only when the frame's
    /// symbol actually changed, so unchanged frames get no undo entry.
    /// </summary>
    public static class LayoutSymbols
    {
        /// <summary>
        /// Gives the frame's symbol the angle in degrees.
        /// </summary>
        public static bool UpdateSymbolPropertiesAngle(ISymbolFrameControl frame, double angle)
        {
            var properties = frame?.Properties;
            if (properties == null || properties.Angle == angle)
                return false;

            var newProperties = (SymbolProperties)properties.Clone();
            newProperties.Angle = angle;
            frame.Properties = newProperties;
            return true;
        }

        /// <summary>
        /// Gives the frame's symbol the shape, colour and size chosen in the symbol picker.
        /// </summary>
        public static bool UpdateSymbolPatternInfo(ISymbolFrameControl frame, SymbolPatternInfo symbolPatternInfo)
        {
            var properties = frame?.Properties;
            if (properties == null || symbolPatternInfo == null)
                return false;

            var newProperties = (SymbolProperties)properties.Clone();
            newProperties.Code = symbolPatternInfo.Code;
            newProperties.Color = symbolPatternInfo.Color;
            newProperties.Size = symbolPatternInfo.Size;
            if (newProperties.Equals(properties))
                return false;

            frame.Properties = newProperties;
            return true;
        }
    }
}
