namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for SrtCalcualtionMethod enum
    /// </summary>
    public static class SrtCalcualtionMethodExtensions
    {
        /// <summary>
        /// Is calculation method multi point calculated (Approximate or Norm curve)
        /// </summary>
        /// <param name="method">SrtCalculationMethod</param>
        /// <returns></returns>
        public static bool IsMultiPoint(this SrtCalculationMethod method) =>
            method == SrtCalculationMethod.Aproximate || method == SrtCalculationMethod.NormCurve;
    }
}
