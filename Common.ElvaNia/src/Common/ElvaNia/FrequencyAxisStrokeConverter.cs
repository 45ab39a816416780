namespace Common.ElvaNia
{
	public class FrequencyAxisStrokeConverter : BaseAxisStrokeConverter
	{
		protected override bool IsPrimary(int x)
		{
			// Primary at 125 times a power of two, e.g. 125, 250, 500, 1000. Values below 125 give
			// 0 and also pass.
			x /= 125;
			return (x & (x - 1)) == 0;  // Useful power of two check from http://en.wikipedia.org/wiki/Power_of_two
		}
	}
}
