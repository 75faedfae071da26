// Stand-in for the host program's unit helpers (TeltaTro.MiPlan.Base), not the real host: paper
// units and their conversion, computed from their inputs.
namespace TeltaTro.MiPlan.Base
{
    /// <summary>Paper units, numbered as the core numbers them (and as GridSizeHelper.GridUnit does).</summary>
    public enum PaperUnits : short { MI_UNIT_INCHES = 0, MI_UNIT_CENTIMETERS = 1, MI_UNIT_MILLIMETERS = 2, MI_UNIT_POINTS = 3 }

    public static class OnScreenUnit
    {
        public static PaperUnits FindUnitTypeByCoreEnumValue(short value) => (PaperUnits)value;
    }

    public static class UnitConversion
    {
        private static double Inches(PaperUnits unit)
        {
            switch (unit)
            {
                case PaperUnits.MI_UNIT_CENTIMETERS: return 1 / 2.54;
                case PaperUnits.MI_UNIT_MILLIMETERS: return 1 / 25.4;
                case PaperUnits.MI_UNIT_POINTS: return 1 / 72.0;
                default: return 1;
            }
        }

        public static double ConvertUnits(double value, PaperUnits from, PaperUnits to) => value * Inches(from) / Inches(to);
    }
}
