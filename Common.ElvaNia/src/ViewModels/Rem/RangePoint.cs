namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// The lower and upper level of a band at one frequency, e.g. a measured range or the speech
    /// range around a target.
    /// </summary>
    public struct RangePoint
    {
        public RangePoint(int frequency, double min, double max)
        {
            Frequency = frequency;
            Min = min;
            Max = max;
        }

        public int Frequency { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
    }
}
