namespace TeltaTro.MelsaNex.Controls.Layout
{
    /// <summary>
    /// Rendering line spacing enumuration
    /// </summary>
    public enum LineSpacing
    {
        /// <summary>
        /// Zero makes Single the default of any unset LineSpacing value.
        /// </summary>
        Single = 0,
        OnePointFive = 1,
        Double = 2
    }
}
