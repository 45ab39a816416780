namespace Common.ElvaNia
{
    public class LevelAxisStrokeConverter : BaseAxisStrokeConverter
    {
        /// <summary>
        /// How many multiples of the levels should be considered primary. (Or another way to explain it is that every
        /// nth gridline is a primary gridline, where n = Divisor.)
        /// </summary>
        public double Divisor { get; set; } = 10;

		protected override bool IsPrimary(int x)
		{
            // With Divisor 10, the levels 0, 10 and -20 are primary and 15 is not.
            return x % Divisor == 0;
        }
    }
}
