using System;
using System.Configuration;

namespace TeltaTro.MelsaNex.Controls.Layout.UndoRedo
{
    /// <summary>
    /// Static class for determining if Undo/Redo is active or not in the Layout control.
    /// </summary>
    public static class UndoActivation
    {
        private const string LayoutUndoKey = "LayoutUndo";

        /// <summary>
        /// Static initializer for the class.
        /// </summary>
        static UndoActivation()
        {
            var activation = ConfigurationManager.AppSettings[LayoutUndoKey];

            // A missing key leaves undo on. Any value other than "true", in any letter case, turns
            // it off.
            IsActive = activation?.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) ?? true;
        }

        /// <summary>
        /// Gets or sets whether Undo/Redo is active or not.
        /// </summary>
        public static bool IsActive { get; set; }
    }
}
