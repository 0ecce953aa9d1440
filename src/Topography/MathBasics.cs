using System;

namespace LANNOLOR.Flooding.DataModule.Topography
{
    /// <summary>
    /// Small numeric helpers for the grid geometry.
    /// </summary>
    public static class MathBasics
    {
        /// <summary>
        /// A value within 1e-6 of a whole number becomes that whole number, so rounding noise such
        /// as 10.0000000001 is not taken for a part of one more cell.
        /// </summary>
        public static double TrimDouble(double value)
        {
            double whole = Math.Round(value);
            return Math.Abs(value - whole) < 1e-6 ? whole : value;
        }
    }
}
